using System;
using UnityEngine.AddressableAssets;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// An asset loaded through its addressable reference.
    /// </summary>
    [Serializable]
    public class MagicAsset
    {
        public AssetReference asset;
    }
}
