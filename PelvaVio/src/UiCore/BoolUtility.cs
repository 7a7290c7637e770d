/*
 * Reads the display element of a boolean setting, chosen by Key and the current DisplayIndex, and
 * maps each of its two states to option attributes. The value false maps to the Option1 attributes
 * and true maps to the Option2 attributes, both for the option key and for the stored value. The
 * default selection comes from the EnabledDefaultValue attribute.
 */
using System.Xml.Linq;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Bool;
using PelvaVio.UiCore.ConfigMng;
using PelvaVio.UiCore.Settings;

namespace PelvaVio.UiCore
{
    public class BoolUtility : SettingsSource,IBoolUtility
    {
        public BoolUtility(string Key, ISettingDisplaySource DataSource) : base(Key, DataSource) { }

        public bool GetDefaultEnabledSel()
        {
            // Only the exact text "True" gives true; a missing display element, a missing
            // attribute or any other text such as "true" gives false.
            var result = false;
            var settingDisplay = base.Source.GetDisplayXml(base.Key, DisplayIndex);
            if (ConfigSource.GetAttribute(settingDisplay, "EnabledDefaultValue") == "True")
                result = true;

            return result;
        }

        public string GetOptionKey(bool option)
        {
            string OptionKey = null;
            XElement SettingDisplay = base.Source.GetDisplayXml(base.Key, DisplayIndex);
            if (SettingDisplay != null)
            {
                OptionKey = (!option) ? SettingDisplay.Attribute("Option1Key").Value : SettingDisplay.Attribute("Option2Key").Value;
            }
            return OptionKey;
        }

        public string GetBoolStoreValue(bool option)
        {
            string StoreVal = null;
            XElement element = base.Source.GetDisplayXml(base.Key, DisplayIndex);
            if (element != null)
            {
                // option false reads Option1Val and option true reads Option2Val.
                StoreVal = (!option) ? ConfigSource.GetAttribute(element, "Option1Val") : ConfigSource.GetAttribute(element, "Option2Val");
                if (StoreVal == null)
                {
                    // When the Option1Val or Option2Val attribute is missing, true falls back to
                    // "1" and false stays null.
                    StoreVal = option ? "1" : null;
                }
            }
            return StoreVal;
        }

        public new void UpdateDisplayIndex(string index)
        {
            base.UpdateDisplayIndex(index);
        }
    }
}
