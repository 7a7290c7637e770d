namespace ZenteVel.ConfigSettings.Settings.Text
{
    /// <summary>
    /// No width limit: the text is returned unchanged.
    /// </summary>
    public class TextCharNoMaxWidth : ITextCharMaxWidth
    {
        public string Truncate(string Text)
        {
            return Text;
        }
    }
}
