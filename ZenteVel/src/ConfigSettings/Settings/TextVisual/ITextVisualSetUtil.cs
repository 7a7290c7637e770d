namespace ZenteVel.ConfigSettings.Settings.TextVisual
{
    /// <summary>
    /// The source of a description item: the culture key of its text.
    /// </summary>
    public interface ITextVisualSetUtil : ISettingSourceCommon
    {
        string DescriptionKey();
    }
}
