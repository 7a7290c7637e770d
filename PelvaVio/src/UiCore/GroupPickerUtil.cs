/*
 * Reads the DisabledList from a setting's display XML once per instance and answers which setting
 * keys each setting group lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PelvaVio.UiCore.ConfigMng;
using PelvaVio.UiCore.Settings;

namespace PelvaVio.UiCore {
    public class GroupPickerUtil : SettingsSource {
        /// <summary>
        /// Key is SettingGroup, Value is a list of settings that will be disabled by the key
        /// </summary>
        Dictionary<string, List<string>> _DisabledList;

        public GroupPickerUtil(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource) { }

        /// <summary>
        /// Builds the cache from each DisabledGroup element: its SettingGroup attribute is the key,
        /// and its DisableSettings attribute is split on commas, so "A,B" gives ["A", "B"]. A
        /// repeated SettingGroup makes Dictionary.Add throw. The field is set only after the loop
        /// finishes, so a failure leaves it null for the next call to retry.
        /// </summary>
        void GetDisabledList() {
            if (_DisabledList == null) {
                var DisabledList = new Dictionary<string, List<string>>();
                foreach (var d in Source.GetDisplayXml(Key, DisplayIndex).Element("DisabledList").Elements("DisabledGroup")) {
                    DisabledList.Add(d.Attribute("SettingGroup").Value, new List<string>(d.Attribute("DisableSettings").Value.Split(',')));
                }
                _DisabledList = DisabledList;
            }
        }

        /// <summary>
        /// As an iterator, this loads the cache only when enumeration starts; an unknown group key
        /// yields nothing.
        /// </summary>
        public IEnumerable<string> GetDisableGroupSettings(string DisabledGroupKey) {
            GetDisabledList();

            List<string> Disables;
            if (!_DisabledList.TryGetValue(DisabledGroupKey, out Disables)) {
                Disables = new List<string>();
            }

            foreach (var key in Disables) {
                yield return key;
            }
        }
    }
}
