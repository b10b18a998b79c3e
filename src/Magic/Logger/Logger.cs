namespace Magic.Logger
{
    /// <summary>
    /// The studio's logger; the generator's files only name it through an alias and log through
    /// MagicDebug.
    /// </summary>
    public static class Logger
    {
    }
}
