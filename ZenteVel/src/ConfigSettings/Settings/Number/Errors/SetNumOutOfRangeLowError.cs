/*
 * An error for an entry below the allowed range. Its English fallback text puts the suggested
 * value in place of {0} as the minimum.
 */
using ZenteVel.Culture;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public class SetNumOutOfRangeLowError : SetNumError
    {
        public SetNumOutOfRangeLowError(decimal SuggestedUserValue, ICultureSource CultureOrNull, string Format)
            : base(SuggestedUserValue, CultureOrNull, Format)
        {
        }

        protected override string EnglishText
        {
            get { return "The entry is below the minimum of {0}."; }
        }
    }
}
