namespace ZenteVel.FileAccess
{
    /// <summary>
    /// Base folders that IFileAccess resolves relative paths against.
    /// </summary>
    public enum ViewType
    {
        Root,
        AppData,
        Addons,
        Localization,
        Extract
    }
}
