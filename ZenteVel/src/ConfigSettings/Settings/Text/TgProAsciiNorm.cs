namespace ZenteVel.ConfigSettings.Settings.Text
{
    /// <summary>
    /// Each character takes CharWidthMult units, with CharSpacing units between characters; the
    /// longest prefix whose width fits in MaxLength is kept.
    /// </summary>
    public class TgProAsciiNorm : ITextCharMaxWidth
    {
        private readonly int _CharWidthMult;
        private readonly int _CharSpacing;
        private readonly int _MaxLength;

        public TgProAsciiNorm(int CharWidthMult, int CharSpacing, int MaxLength)
        {
            _CharWidthMult = CharWidthMult;
            _CharSpacing = CharSpacing;
            _MaxLength = MaxLength;
        }

        public string Truncate(string Text)
        {
            if (Text == null)
            {
                return null;
            }
            int count = 0;
            while (count < Text.Length && (count + 1) * _CharWidthMult + count * _CharSpacing <= _MaxLength)
            {
                count++;
            }
            return Text.Substring(0, count);
        }
    }
}
