/*
 * Reads a list setting's display attributes from the display XML for its key. When the element or
 * attribute is absent it falls back to fixed defaults: type 1, at most 0 items, block size 1 and
 * list constant -1. Numeric attributes go through Convert.ToInt32, so non-numeric text throws
 * FormatException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PelvaVio.UiCore.ConfigMng;
using PelvaVio.UiCore.Settings;
using PelvaVio.UiCore.Settings.List;
using PelvaVio.UiCore.Settings.List.Errors;
using ZenteVel.DataHandlers;
using System.Globalization;


namespace PelvaVio.UiCore {
    public class ListUtility : SettingsSource {
        ISettingKeySource _KeySource;

        public ListUtility(string Key, ISettingDisplaySource DataSource, ISettingKeySource KeySource) : base(Key, DataSource) {
            _KeySource = KeySource;
        }

        /// <summary>
        /// Passes through the disabled value string from the base class.
        /// </summary>
        public string GetDisabledListItem() {
            return GetDisabledValStr();
        }
        public ModifySetListVal GetModifyList() {
            return new ModifySetListVal(ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "ModifyList"));
        }

        /// <summary>
        /// Splits EnabledDefaultSelection on commas, so "x,y" gives ["x", "y"]. A missing element,
        /// a missing attribute or an empty value gives an empty list.
        /// </summary>
        public List<string> GetEnabledDefaultSel() {
            var EnabledDefaultSel = new List<string>();
            var Root = Source.GetDisplayXml(Key, DisplayIndex);
            if (Root == null) {
                return EnabledDefaultSel;
            }
            var EnabledDefaultAtt = Root.Attribute("EnabledDefaultSelection");
            if (EnabledDefaultAtt == null) {
                return EnabledDefaultSel;
            }
            if (string.IsNullOrEmpty(EnabledDefaultAtt.Value)) {
                return EnabledDefaultSel;
            }
            EnabledDefaultSel.AddRange(EnabledDefaultAtt.Value.Split(','));
            return EnabledDefaultSel;
        }

        /// <summary>
        /// Returns null only when the display element is absent.
        /// </summary>
        public string GetSelectionListKey() {
            var Root = Source.GetDisplayXml(Key, DisplayIndex);
            if (Root == null) {
                return null;
            }
            return Root.Attribute("SelectionListKey").Value;
        }

        public int GetListType() {
            XElement ListRoot = Source.GetDisplayXml(Key, DisplayIndex);
            if (ListRoot == null) {
                return 1;
            }
            string Value = ConfigSource.GetAttribute(ListRoot, "Type");
            if (Value == null) {
                return 1;
            }
            // A CultureInfo with an empty name is the invariant culture, so parsing does not
            // depend on the machine's regional settings.
            return Convert.ToInt32(Value, new CultureInfo(string.Empty));
        }

        /// <summary>
        /// MaxItems defaults to 0 both when the display element is absent and when the attribute
        /// is.
        /// </summary>
        public int GetMaxItems() {
            XElement ListRoot = Source.GetDisplayXml(Key, DisplayIndex);
            if (ListRoot == null) {
                return 0;
            }
            string Value = ConfigSource.GetAttribute(ListRoot, "MaxItems");
            if (Value == null) {
                return 0;
            }
            return Convert.ToInt32(Value, new CultureInfo(string.Empty));
        }

        public int GetBlockSize() {
            XElement ListRoot= Source.GetDisplayXml(Key, DisplayIndex);
            if (ListRoot == null) {
                return 1;
            }
            string Value = ConfigSource.GetAttribute(ListRoot, "BlockSize");
            if (Value == null) {
                return 1;
            }
            return Convert.ToInt32(Value, new CultureInfo(""));
        }

        /// <summary>
        /// Unlike the readers above, this parses with the current culture, and it returns -1 when
        /// GetAttribute gives null.
        /// </summary>
        public int GetListConst() {
            string Value = ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "ListConst");
            if (Value == null) {
                return -1;
            }
            return Convert.ToInt32(Value);
        }
    }
}
