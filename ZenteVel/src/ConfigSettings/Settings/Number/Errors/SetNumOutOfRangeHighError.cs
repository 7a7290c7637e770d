/*
 * An error for an entry above the allowed range. Its English fallback text puts the suggested
 * value in place of {0} as the maximum.
 */
using ZenteVel.Culture;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public class SetNumOutOfRangeHighError : SetNumError
    {
        public SetNumOutOfRangeHighError(decimal SuggestedUserValue, ICultureSource CultureOrNull, string Format)
            : base(SuggestedUserValue, CultureOrNull, Format)
        {
        }

        protected override string EnglishText
        {
            get { return "The entry is above the maximum of {0}."; }
        }
    }
}
