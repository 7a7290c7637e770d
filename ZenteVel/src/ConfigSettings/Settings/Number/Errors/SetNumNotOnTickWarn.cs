/*
 * A warning for an entry that falls between allowed steps. Its English fallback text puts the
 * suggested value in place of {0} as the next allowed value.
 */
using ZenteVel.Culture;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public class SetNumNotOnTickWarn : SetNumError
    {
        public SetNumNotOnTickWarn(decimal SuggestedUserValue, ICultureSource CultureOrNull, string Format)
            : base(SuggestedUserValue, CultureOrNull, Format)
        {
        }

        protected override string EnglishText
        {
            get { return "The entry is not an allowed step. The next allowed value is {0}."; }
        }
    }
}
