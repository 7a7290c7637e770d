using System;
using System.Xml.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.GUI;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// The two factories of one kind of config element: Setting makes the item from the element's
    /// name, key, element and host instance; Utility makes the source the item is initialised with.
    /// </summary>
    public class ConfigSet
    {
        public ConfigSet(Func<string, string, XElement, int, ConfigUiItem> Setting,
            Func<ConfigUiItem, ConfigXmlInfo, ISettingDisplaySource, ISettingKeySource, ISettingSenderTableSource, UiCulture, object> Utility)
        {
            this.Setting = Setting;
            this.Utility = Utility;
        }

        protected ConfigSet()
        {
        }

        public Func<string, string, XElement, int, ConfigUiItem> Setting { get; protected set; }

        public Func<ConfigUiItem, ConfigXmlInfo, ISettingDisplaySource, ISettingKeySource, ISettingSenderTableSource, UiCulture, object> Utility { get; protected set; }
    }
}
