// Stand-in for the studio renderer's post-process component: a scene singleton holding the global volume.
using UnityEngine;
using UnityEngine.Rendering;

namespace Magic.Visual
{
    public class GlobalPostprocess : MonoBehaviour
    {
        public static GlobalPostprocess singleton;

        public Volume globalVolume;

        private void Awake()
        {
            singleton = this;
        }
    }
}
