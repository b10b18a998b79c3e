using System;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// A spawner placed in a room scene, loaded only when the level chooses it.
    /// </summary>
    [Serializable]
    public class DynamicReferenceInstance
    {
        public int ID;
        [SpawnerCategories] public int Category;
    }
}
