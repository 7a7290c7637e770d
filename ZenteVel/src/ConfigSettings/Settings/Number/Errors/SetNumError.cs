using System.Globalization;
using ZenteVel.Culture;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    /// <summary>
    /// The message of a number input error: the culture's text under the error's key, or the
    /// English text, with the suggested value put in as {0}.
    /// </summary>
    public abstract class SetNumError : ISettingError
    {
        private readonly decimal _Suggested;
        private readonly ICultureSource _Culture;
        private readonly string _Format;

        protected SetNumError(decimal SuggestedUserValue, ICultureSource CultureOrNull, string Format)
        {
            _Suggested = SuggestedUserValue;
            _Culture = CultureOrNull;
            _Format = Format;
        }

        public string Message
        {
            get
            {
                string text = _Culture?.GetUserName(GetType().Name) ?? EnglishText;
                return string.Format(CultureInfo.CurrentCulture, text, _Suggested.ToString(_Format, CultureInfo.CurrentCulture));
            }
        }

        protected abstract string EnglishText { get; }
    }
}
