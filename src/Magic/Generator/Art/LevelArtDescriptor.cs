/*
 * A menu-creatable asset that describes a level's art: a z position, a lighting setting asset, a
 * loadable background and camera particle settings. The particle settings can be reset from the
 * defaults held by `BaseArtLevelSetting.Instance`, so that instance and its `particuleCamDefault`
 * must be available when a reset runs.
 */
using System;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

namespace Magic.Generator.Art
{
    [CreateAssetMenu(menuName = "Magic/Art/Procedural/Level Art Descriptor", order = 1000)]
    public class LevelArtDescriptor : ScriptableObject, ILevelGenerator
    {
        [Serializable] public class ParticuleCam
        {
            public bool enable;

            public Texture2D particuleTex;
            public Vector2 minMaxLifeTime;
            public Vector2 minMaxSize;
            public Gradient colorOverLifeTime;
            public Vector2 forceBias;
            public float noiseAmplitude;
            
            /// <summary>
            /// Turns the effect off and copies every default value, so a reset level starts from
            /// the shared defaults.
            /// </summary>
            public void SetDefaultParticuleCam()
            {
                enable = false;
                
                // The texture is a Unity object, so this stores a reference to the same asset as
                // the default and does not copy it.
                particuleTex = BaseArtLevelSetting.Instance.particuleCamDefault.particuleTex;
                minMaxLifeTime = BaseArtLevelSetting.Instance.particuleCamDefault.minMaxLifeTime;
                minMaxSize = BaseArtLevelSetting.Instance.particuleCamDefault.minMaxSize;

                // A fresh gradient is created and only its keys are copied, so later edits here
                // leave the default's gradient unchanged.
                colorOverLifeTime = new Gradient();
                colorOverLifeTime.SetKeys(BaseArtLevelSetting.Instance.particuleCamDefault.colorOverLifeTime.colorKeys, BaseArtLevelSetting.Instance.particuleCamDefault.colorOverLifeTime.alphaKeys);
                
                forceBias = BaseArtLevelSetting.Instance.particuleCamDefault.forceBias;
                noiseAmplitude = BaseArtLevelSetting.Instance.particuleCamDefault.noiseAmplitude;

            }
        }
        
        public float zPos = 0;
        
        [Header("Lighting")]
        public ArtLevelSetting artLevelSetting;
        
        [Header("Background Generation")]
        public MagicAsset backgroundPrefab;
        public ParticuleCam particuleCam;

        /// <summary>
        /// Forwards to the nested settings object, so `particuleCam` must already exist.
        /// </summary>
        public void SetDefaultParticuleCam()
        {
            particuleCam.SetDefaultParticuleCam();
        }
    }
}
