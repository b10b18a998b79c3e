using System.Collections.Generic;

namespace Magic.Packages.MagicLoading.Runtime
{
    /// <summary>
    /// An asset that names the addressable assets to load with it.
    /// </summary>
    public interface IAddressableHolder
    {
        IEnumerable<AddressableEntry> GetAddressableAssets();
    }
}
