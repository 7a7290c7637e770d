namespace ZenteVel.ConfigSettings.Settings.Text
{
    /// <summary>
    /// The source of a text setting: its device length, width rule and default text.
    /// </summary>
    public interface ISettingTextUtil : ISettingSourceCommon
    {
        int GetMaxLength();
        ITextCharMaxWidth GetTextLen();
        string GetDefaultEnabledSel();
    }
}
