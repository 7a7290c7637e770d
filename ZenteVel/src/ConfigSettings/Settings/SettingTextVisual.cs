using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings.TextVisual;

namespace ZenteVel.ConfigSettings.Settings
{
    /// <summary>Use on a configuration item that includes a visual description derived from a string key.</summary>
    /// <remarks>Uses a description key instead of the standard Text rule because the text must be dynamic</remarks>
    public class SettingTextVisual : ConfigUiItem, ISettingInit
    {
        /// <summary>
        ///     Gets the utilities.
        /// </summary>
        private ITextVisualSetUtil SetSrc
        {
            // Hard cast. A source without ITextVisualSetUtil throws InvalidCastException.
            get { return (ITextVisualSetUtil)this._SetSrc; }
        }

        /// <summary>
        ///     Gets the description.
        /// </summary>
        public string Description
        {
            get
            {
                // Looked up on every get through the current UI culture, so the text follows
                // culture changes. The key itself comes from the data source.
                return this._Host.UiCulture.CultureSource.GetUserName((this.SetSrc).DescriptionKey());
            }
        }

        /// <inheritdoc />
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon SettingsSource)
        {
            //Leave the base class to init the class
            base.Init(Host, Parent, SettingsSource);
        }
    }
}
