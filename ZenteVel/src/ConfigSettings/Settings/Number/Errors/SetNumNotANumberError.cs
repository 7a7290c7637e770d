/*
 * An error for an entry that cannot be read as a number. Its English fallback text offers the
 * suggested value in place of {0}.
 */
using ZenteVel.Culture;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public class SetNumNotANumberError : SetNumError
    {
        public SetNumNotANumberError(decimal SuggestedUserValue, ICultureSource CultureOrNull, string Format)
            : base(SuggestedUserValue, CultureOrNull, Format)
        {
        }

        protected override string EnglishText
        {
            get { return "The entry is not a number. Try {0}."; }
        }
    }
}
