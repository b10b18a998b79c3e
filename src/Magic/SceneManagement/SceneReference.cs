using System;
using UnityEngine.AddressableAssets;

namespace Magic.SceneManagement
{
    /// <summary>
    /// Addressable reference to a scene.
    /// </summary>
    [Serializable]
    public class SceneReference : AssetReference
    {
        public SceneReference()
        {
        }

        public SceneReference(string guid) : base(guid)
        {
        }
    }
}
