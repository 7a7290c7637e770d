/*
 * Bundles a culture source and a prompt service so that views need only one object; the
 * constructor stores both as given, without null checks.
 */
using ZenteVel.Culture;

namespace ZenteVel.GUI
{
    public class UiCulture
    {
        private ICultureSource _CultureSrc;
        private IUiPrompt _UiPrompt;

        public UiCulture(ICultureSource CultureSource, IUiPrompt UiPrompt)
        {
            _CultureSrc = CultureSource;
            _UiPrompt = UiPrompt;
        }

        public ICultureSource CultureSource
        {
            get { return this._CultureSrc; }
        }

        public IUiPrompt UiPromptSrc
        {
            get { return this._UiPrompt; }
        }
    }
}
