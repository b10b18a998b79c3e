/*
 * A singleton settings asset that holds the level art's background blur renderer and its default
 * particle camera settings.
 */
using Magic.Generator;
using Magic.Generator.Art;
using Sirenix.OdinInspector;
using UnityEngine;

public class BaseArtLevelSetting : SingletonSerializedScriptableObject<BaseArtLevelSetting>
{
    public BlurRenderer backgroundRendererData;
    
    public LevelArtDescriptor.ParticuleCam particuleCamDefault;
}
