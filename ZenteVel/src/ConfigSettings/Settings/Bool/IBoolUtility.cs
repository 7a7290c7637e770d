namespace ZenteVel.ConfigSettings.Settings.Bool
{
    /// <summary>
    /// The source of a two-option setting: its default and stored values.
    /// </summary>
    public interface IBoolUtility : ISettingSourceCommon
    {
        bool GetDefaultEnabledSel();
        string GetBoolStoreValue(bool Option);
    }
}
