namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// How a group of settings is framed on screen.
    /// </summary>
    public enum SettingsGroupDisplay
    {
        None,
        HasExpander,
        VerticalFramed
    }
}
