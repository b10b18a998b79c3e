// Stand-in for the studio renderer's fog data asset: the fog and lighting gradients along depth.
using UnityEngine;

namespace Magic.Visual
{
    public class GlobalFogData : ScriptableObject
    {
        public Gradient fogZ;
        public Gradient lightingZ;
    }
}
