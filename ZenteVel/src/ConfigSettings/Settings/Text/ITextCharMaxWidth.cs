namespace ZenteVel.ConfigSettings.Settings.Text
{
    /// <summary>
    /// Cuts a text to the width the device can show; null stays null.
    /// </summary>
    public interface ITextCharMaxWidth
    {
        string Truncate(string Text);
    }
}
