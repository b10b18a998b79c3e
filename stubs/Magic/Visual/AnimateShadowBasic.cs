// Stand-in for the studio renderer's shadow component: a scene singleton that keeps the shadow data it is given.
using UnityEngine;

namespace Magic.Visual
{
    public class AnimateShadowBasic : MonoBehaviour
    {
        public static AnimateShadowBasic singleton;

        public AnimateShadowData shadowData { get; private set; }

        private void Awake()
        {
            singleton = this;
        }

        public void SetShadow(AnimateShadowData data)
        {
            shadowData = data;
        }
    }
}
