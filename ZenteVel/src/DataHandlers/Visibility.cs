namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// Visibility of a setting, as the condition engine reads and writes it.
    /// </summary>
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}
