using Magic.Visual;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;

namespace Example
{
    /// <summary>
    /// The scene objects the level art looks up: a main camera with a particle effect child, the
    /// renderer's singletons, and the project's background renderer settings.
    /// </summary>
    public static class SampleScene
    {
        public static void Build()
        {
            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            GameObject particles = new GameObject("CameraParticles");
            particles.transform.SetParent(camera.transform, false);
            particles.AddComponent<VisualEffect>().enabled = false;

            GameObject renderer = new GameObject("Renderer");
            renderer.AddComponent<GlobalFogSetting>();
            renderer.AddComponent<AnimateShadowBasic>();
            renderer.AddComponent<RenderTargetManager>();
            renderer.AddComponent<GlobalPostprocess>().globalVolume = renderer.AddComponent<Volume>();

            BaseArtLevelSetting.Instance.backgroundRendererData = ScriptableObject.CreateInstance<BlurRenderer>();
        }
    }
}
