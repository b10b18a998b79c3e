// Stand-in for the studio renderer's render target manager: a scene singleton keeping the light scale and bias.
using UnityEngine;

namespace Magic.Visual
{
    public class RenderTargetManager : MonoBehaviour
    {
        public static RenderTargetManager singleton;

        public float mul;
        public float bias;

        private void Awake()
        {
            singleton = this;
        }
    }
}
