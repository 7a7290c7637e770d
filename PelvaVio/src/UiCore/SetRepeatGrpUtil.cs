/*
 * Reads a repeat group's display XML, found by Key and DisplayIndex, to supply what a repeated
 * group of config UI items needs: a host factory over its Configuration element, item limits, the
 * setting keys of one group, a sub-type handler and a fill strategy. Each XML-reading method
 * fetches the display XML on every call, so a DisplayIndex change applies from the next call.
 * Numeric attributes are parsed with the invariant culture and report -1 when absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Repeat;
using ZenteVel.GUI;

namespace PelvaVio.UiCore
{
    public class SetRepeatGrpUtil : Settings.SettingsSource, IRepeatGrpUtil
    {
        ConfigXmlInfo _configInfo;
        private readonly UiCulture _UiSrc;

        public SetRepeatGrpUtil(string Key, ConfigXmlInfo configInfo, ISettingDisplaySource DataSource, UiCulture UiSrc)
            : base(Key, DataSource)
        {
            _configInfo = configInfo;
            _UiSrc = UiSrc;
        }

        public ICfgUiHostCons CreateHost(IFindControl IFindCtrl,int HostIndex)
        {
            // Each call wraps the same Configuration element in a new ConfigSource and builds a
            // host for the given index.
            return ConfigUiHostFactory.Create(new ConfigSource(GetConfigurationsElement(), _configInfo, false),_UiSrc,IFindCtrl,HostIndex);
        }

        public bool ChangeNotification(ICfgUiHostCons child)
        {
            bool changed = false;
            // Only ConfigUiHost children are forwarded, with their own Settings; any other host
            // type reports no change.
            ConfigUiHost host = child as ConfigUiHost;
            if (host != null)
            {

                changed = host.ChangeNotification(host.Settings);
            }
            return changed;
        }

        public int MaxNumberOfItems()
        {
            string MaxItemsVal = ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "MaxItems");
            // Returns -1 when the attribute is missing, and MaxItems="8" gives 8; a non-numeric
            // value makes Convert.ToInt32 throw FormatException.
            return (MaxItemsVal != null) ? Convert.ToInt32(MaxItemsVal, System.Globalization.CultureInfo.InvariantCulture) : -1;
        }

        public int ItemDataSize()
        {
            string attrStr = ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "ItemDataSize");
            // Same rule as MaxNumberOfItems: an absent attribute gives -1.
            return (attrStr != null) ? Convert.ToInt32(attrStr, System.Globalization.CultureInfo.InvariantCulture) : -1;
        }

        public string GetCompatibilityShimId()
        {
            // Null when the display has no CompatibilityShim attribute.
            return ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "CompatibilityShim");
        }

        /// <summary>
        /// Returns null when Configuration, Groups or its first SettingGroupUiItem is missing.
        /// Returns an empty list when they exist but carry no Key. Descendants collects keys from
        /// every nesting depth.
        /// </summary>
        public List<string> GetBaseSettingsKeys()
        {
            XElement configElement = GetConfigurationsElement();
            XElement groupListUiItemConfig = configElement?.Element("Groups");
            if (groupListUiItemConfig == null)
            {
                return null;
            }

            XElement groupItemsUiItemConfig = groupListUiItemConfig.Element("SettingGroupUiItem");
            if (groupItemsUiItemConfig == null)
            {
                return null;
            }
            List<String> keyList = new List<string>();
            // Descendants excludes the SettingGroupUiItem element itself, so a Key placed on it is
            // not collected.
            foreach (XElement element in groupItemsUiItemConfig.Descendants())
            {
                String key = ConfigSource.GetAttribute(element, "Key");

                if (key != null)
                {
                    keyList.Add(key);
                }
            }
            return keyList;
        }

        public IRepeatTypeHandler GetSubTypeHandler()
        {
            IRepeatTypeHandler subTypeHandler = null;
            XAttribute subType = Source.GetDisplayXml(Key, DisplayIndex).Attribute("SubType");
            if (subType != null)
            {
                // The match is exact and case-sensitive; a missing attribute or any other value
                // yields NonPositionalSubType.
                if (subType.Value == "Positional")
                {
                    subTypeHandler = new PositionalSubType();
                }
            }
            return (subTypeHandler != null) ? subTypeHandler : new NonPositionalSubType();
        }

        public IRepeatGrpFill GetFill(IFindControl ParentSource)
        {
            if(ParentSource == null)
            {
                // Checked before any XML is read, even when the chosen fill would not use
                // ParentSource.
                throw new ArgumentNullException("ParentSource");
            }
            IRepeatGrpFill GrpFill;
            XElement FillCfgElement = Source.GetDisplayXml(Key, DisplayIndex).Element("Fill");
            if (FillCfgElement != null && FillCfgElement.HasElements)
            {                
                // Only the first child of Fill decides; later children are ignored.
                XElement curElement = FillCfgElement.Elements().First();
                switch (curElement.Name.LocalName)
                {
                    case "StaticFill":
                        GrpFill = new StaticRepeatGroupFill(0xff);
                        break;
                    case "DefaultsFill":
                        // A DefaultsFill with a StaticFill child gets the same 0xff static fill as
                        // an extra argument; otherwise it is built from this utility and
                        // ParentSource alone.
                        if (curElement.HasElements && curElement.Element("StaticFill") != null)
                        {
                            GrpFill = new DefaultsRepeatGroupFill(this, ParentSource, new StaticRepeatGroupFill(0xff));
                        }
                        else
                        {
                            GrpFill = new DefaultsRepeatGroupFill(this, ParentSource);
                        }
                        break;
                    default:
                        // Unknown fill names, an empty Fill element and a missing one all fall
                        // back to the static fill.
                        GrpFill = new StaticRepeatGroupFill(0xff);
                        break;
                }
            }
            else
            {
                GrpFill = new StaticRepeatGroupFill(0xff);
            }

            return GrpFill;
        }

        private XElement GetConfigurationsElement()
        {
            return Source.GetDisplayXml(Key, DisplayIndex).Element("Configuration");
        }
    }
}
