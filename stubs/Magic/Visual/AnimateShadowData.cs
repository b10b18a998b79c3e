// Stand-in for the studio renderer's shadow animation data asset.
using UnityEngine;

namespace Magic.Visual
{
    public class AnimateShadowData : ScriptableObject
    {
    }
}
