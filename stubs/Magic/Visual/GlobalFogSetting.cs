// Stand-in for the studio renderer's fog component: a scene singleton that keeps the fog data it is given.
using UnityEngine;

namespace Magic.Visual
{
    public class GlobalFogSetting : MonoBehaviour
    {
        public static GlobalFogSetting singleton;

        public GlobalFogData fogData { get; private set; }

        private void Awake()
        {
            singleton = this;
        }

        public void Initialize(GlobalFogData data)
        {
            fogData = data;
        }
    }
}
