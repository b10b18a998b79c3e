namespace Magic.Packages.Serialization
{
    /// <summary>
    /// An asset that updates its data when the project's data is migrated.
    /// </summary>
    public interface IRefactorizationCallback
    {
        void OnRefactorization();
    }
}
