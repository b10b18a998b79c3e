/*
 * Applies an ArtLevelSetting to scene-wide singletons: background colour, global fog, animated
 * shadow, the global post-process volume and the render-target lighting parameters. AddComponents
 * creates a GameObject carrying this component, and its Start applies the setting; with
 * ExecuteInEditMode, Start also runs in the editor. Exceptions are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using Magic.Visual;
using UnityEngine;

namespace Magic.Generator.Art
{
    /// <summary>
    /// Start visual management in preview.
    /// </summary>
    [ExecuteInEditMode]
    public class StartLightingSetting : MonoBehaviour
    {
        #region Public methods
        public ArtLevelSetting artLevelSetting;

        public void Start()
        {
            StartArtLevelSetting(artLevelSetting);
        }

        /// <summary>
        /// Each part is applied only when its data is set and, for post-processing and render
        /// targets, only when the singleton exists. A null setting ends in the logged exception.
        /// </summary>
        public static void StartArtLevelSetting(ArtLevelSetting artLevelSetting)
        {
            try
            {
                SetBackgroundColor(artLevelSetting);

                if (artLevelSetting.globalFogData)
                    GlobalFogSetting.singleton.Initialize(artLevelSetting.globalFogData);

                if (artLevelSetting.animateShadowData)
                    AnimateShadowBasic.singleton.SetShadow(artLevelSetting.animateShadowData);

                if (GlobalPostprocess.singleton != null && artLevelSetting.postprocessProfil != null)
                {
                    // Marking the volume global makes the profile apply everywhere, not only
                    // inside a collider.
                    GlobalPostprocess.singleton.globalVolume.isGlobal = true;
                    GlobalPostprocess.singleton.globalVolume.profile = artLevelSetting.postprocessProfil;
                }

                if (RenderTargetManager.singleton != null)
                {
                    RenderTargetManager.singleton.mul = artLevelSetting.lightSize;
                    RenderTargetManager.singleton.bias = artLevelSetting.lighPos;
                }
            }
            catch (Exception e)
            {
                Helpers.MagicDebug.DebugLogException(e);
            }
        }

        public static void SetBackgroundColor(ArtLevelSetting artLevelSetting)
        {
            try
            {
                if (BaseArtLevelSetting.Instance != null && BaseArtLevelSetting.Instance.backgroundRendererData != null && artLevelSetting != null)
                {
                    // Both colours are evaluated at 1 and mixed by the fogZ colour's alpha: alpha
                    // 0 gives the lightingZ colour, alpha 1 the fogZ colour, and 0.5 an even
                    // blend.
                    Color targetLight = artLevelSetting.globalFogData.fogZ.Evaluate(1);
                    Color sourceFog = artLevelSetting.globalFogData.lightingZ.Evaluate(1);
                    BaseArtLevelSetting.Instance.backgroundRendererData.settings.backgroundColor = Color.Lerp(sourceFog, targetLight, targetLight.a);
                }
            }
            catch (Exception e)
            {
                Helpers.MagicDebug.DebugLogException(e);
            }
        }

        public static List<UnityEngine.Object> AddComponents(ArtLevelSetting artLevelSetting, Rect levelRect)
        {
            // Returns a list holding the single created object so the caller can destroy it with
            // its other temporary objects.
            List<UnityEngine.Object> objectsToDestroy = new List<UnityEngine.Object>();

            GameObject _artLevelSetting = new GameObject("ArtLevelSetting");
            objectsToDestroy.Add(_artLevelSetting);
            _artLevelSetting.AddComponent<StartLightingSetting>().artLevelSetting = artLevelSetting;
            
            return objectsToDestroy;
        }

        #endregion
    }
}
