namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Marks the assets that belong to level generation.
    /// </summary>
    public interface ILevelGenerator
    {
    }
}
