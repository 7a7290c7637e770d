using System.Xml.Linq;

namespace PelvaVio.UiCore.ConfigMng.Abilities
{
    /// <summary>
    /// The SettingMenuHooks element of a configuration, null when it has none:
    /// &lt;SettingMenuHooks&gt;&lt;Password Key="..."/&gt;&lt;/SettingMenuHooks&gt;
    /// </summary>
    public class SettingMenuHooks
    {
        private readonly XElement _Element;

        public SettingMenuHooks(XElement Element)
        {
            _Element = Element;
        }

        /// <summary>
        /// The key of the password setting, or null when the configuration has no password.
        /// </summary>
        public string GetPasswordKey()
        {
            return ConfigSource.GetAttribute(_Element?.Element("Password"), "Key");
        }
    }
}
