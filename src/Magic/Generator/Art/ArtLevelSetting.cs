/*
 * A menu-creatable asset that groups one level's lighting look: a post-processing volume profile,
 * fog data, animated shadow data and two light values, `lightSize` and `lighPos`.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.Rendering;
using Magic.Visual;

namespace Magic.Generator.Art
{
    [CreateAssetMenu(menuName = "Magic/Art/Procedural/Lighting Setting", order = 1000)]
    public class ArtLevelSetting : ScriptableObject, ILevelGenerator
    {
        [Header("Ambient")]
        public VolumeProfile postprocessProfil;
        
        [Header("Fog")]
        public GlobalFogData globalFogData;

        [Header("Shadow")]
        public AnimateShadowData animateShadowData;

        [Header("Light")]
        public float lightSize = 1.6f;
        public float lighPos = -0.1f;
    }
}
