using UnityEngine;

namespace Magic.SceneManagement
{
    /// <summary>
    /// Asset describing one scene, tied to it by its scene reference.
    /// </summary>
    public abstract class SceneDescriptor : ScriptableObject
    {
        public SceneReference SceneReference;

        public string SceneGuid => SceneReference?.AssetGUID;

        protected abstract string GetDescriptorTypeName();
    }
}
