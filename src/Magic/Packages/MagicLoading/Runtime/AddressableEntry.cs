using Magic.Packages.MagicLoading.Runtime.Loading;

namespace Magic.Packages.MagicLoading.Runtime
{
    /// <summary>
    /// An addressable asset with the label it is loaded under.
    /// </summary>
    public class AddressableEntry
    {
        public AddressableEntry(MagicAsset asset, string label)
        {
            Asset = asset;
            Label = label;
        }

        public MagicAsset Asset { get; }

        public string Label { get; }
    }
}
