using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using customizerLib;
using ZenteVel.ConfigMng;

namespace ZenteVel.Setting
{
    /// <summary>
    /// The saved settings of a configuration: one dictionary per item key, under a header naming
    /// the configuration.
    /// </summary>
    public class Settings : ISettingsPopulate
    {
        private SettingsXmlInfo _Info;

        public Settings()
        {
            Data = new Dictionary<string, Dictionary<string, string>>();
        }

        public Dictionary<string, Dictionary<string, string>> Data { get; }

        public SettingsXmlInfo GetInfo
        {
            get { return _Info; }
        }

        public ConfigXmlInfo GetConfigInfo
        {
            get { return _Info; }
        }

        /// <summary>Never null: a missing key gives a SetInfo whose Dict is null.</summary>
        public SetInfo this[string Key]
        {
            get
            {
                Dictionary<string, string> dict;
                Data.TryGetValue(Key, out dict);
                return new SetInfo(dict);
            }
        }

        /// <summary>The extension of a plain settings file, without the dot.</summary>
        public static string GetExtension()
        {
            return "settings";
        }

        /// <summary>Stores the dictionary as given; a repeated key replaces the earlier one.</summary>
        public void AddSetting(string Key, Dictionary<string, string> Values)
        {
            Data[Key] = Values;
        }

        /// <summary>Sets or replaces the header.</summary>
        public void Add(SettingsXmlInfo Info)
        {
            _Info = Info;
        }

        /// <summary>
        /// Writes the settings as XML: the header's fields as attributes of the root, and one
        /// Setting element per key whose attributes are the dictionary's entries (null values and
        /// null dictionaries are left out, and read back as absent).
        /// </summary>
        public void Save(Stream Output)
        {
            XElement root = new XElement("Settings");
            if (_Info != null)
            {
                SetAttr(root, "Key", _Info.Key);
                SetAttr(root, "Version", _Info.Version?.ToString());
                SetAttr(root, "Rank", _Info.Rank.ToString(CultureInfo.InvariantCulture));
                SetAttr(root, "MemMapKey", _Info.MemoryMap);
                SetAttr(root, "MemMapVersions", _Info.MemMapVersions == null ? null : string.Join(",", CVersion.Create(_Info.MemMapVersions)));
                SetAttr(root, "DeviceKeys", _Info.DeviceKeys == null ? null : string.Join(",", _Info.DeviceKeys));
            }
            foreach (KeyValuePair<string, Dictionary<string, string>> setting in Data.Where(s => s.Value != null))
            {
                XElement element = new XElement("Setting", new XAttribute("Key", setting.Key));
                foreach (KeyValuePair<string, string> value in setting.Value.Where(v => v.Key != "Key"))
                {
                    SetAttr(element, value.Key, value.Value);
                }
                root.Add(element);
            }
            new XDocument(root).Save(Output);
        }

        /// <summary>
        /// Reads what Save writes; throws on text that is not such a file.
        /// </summary>
        internal static Settings Load(Stream Input)
        {
            XElement root = XDocument.Load(Input).Root;
            if (root == null || root.Name != "Settings")
            {
                throw new FormatException("The root element is not Settings.");
            }
            SettingsXmlInfo info = new SettingsXmlInfo();
            info.Key = (string)root.Attribute("Key");
            string version = (string)root.Attribute("Version");
            info.Version = version != null ? new CVersion(version) : null;
            info.Rank = Convert.ToInt32((string)root.Attribute("Rank"), CultureInfo.InvariantCulture);
            info.MemoryMap = (string)root.Attribute("MemMapKey");
            string memMapVersions = (string)root.Attribute("MemMapVersions");
            info.MemMapVersions = memMapVersions != null ? new List<CVersion>(CVersion.Create(memMapVersions.Split(',', StringSplitOptions.RemoveEmptyEntries))) : null;
            string deviceKeys = (string)root.Attribute("DeviceKeys");
            info.DeviceKeys = deviceKeys != null ? new List<string>(deviceKeys.Split(',', StringSplitOptions.RemoveEmptyEntries)) : null;

            Settings settings = new Settings();
            settings.Add(info);
            foreach (XElement element in root.Elements("Setting"))
            {
                settings.AddSetting((string)element.Attribute("Key"),
                    element.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));
            }
            return settings;
        }

        private static void SetAttr(XElement Element, string Name, string Value)
        {
            if (Value != null)
            {
                Element.SetAttributeValue(Name, Value);
            }
        }
    }
}
