namespace ZenteVel.ConfigSettings.Settings.Bool
{
    /// <summary>
    /// The source of a two-option setting: its default, option labels and stored values.
    /// </summary>
    public interface IBoolUtility : ISettingSourceCommon
    {
        bool GetDefaultEnabledSel();
        string GetOptionKey(bool Option);
        string GetBoolStoreValue(bool Option);
    }
}
