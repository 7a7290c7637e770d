namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    /// <summary>
    /// An input error of a number setting, shown to the user with a suggested value.
    /// </summary>
    public interface ISettingError
    {
        string Message { get; }
    }
}
