namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// Whether a setting is a device value and whether it may be written.
    /// </summary>
    public enum RWType
    {
        None,
        READONLY,
        WRITEABLE
    }
}
