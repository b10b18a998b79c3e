using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.SceneManagement;

namespace Magic.Generator
{
    /// <summary>
    /// Descriptor of a room scene listing the spawners it may load.
    /// </summary>
    public class LevelDescriptor : SceneDescriptor
    {
        public List<DynamicReferenceInstance> toLoadDynamic = new List<DynamicReferenceInstance>();

        protected override string GetDescriptorTypeName()
        {
            return GetType().Name;
        }
    }
}
