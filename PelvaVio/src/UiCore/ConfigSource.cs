/*
 * Wraps one loaded configuration XML document and answers queries about it: the Key element of
 * each setting with its displays, memory maps, events and trigger groups, plus config-wide
 * cultures, list types, sender tables and header attributes. The constructor saves the XML into an
 * in-memory stream and re-reads it with an XmlReader to index every Key element by its Key
 * attribute. Later per-key lookups go through GetKeyXml and that index instead of walking the
 * tree. Each instance built with the default flag registers itself in a static list of weak
 * references, which GetConfig searches before it loads a config through the manifest. Visit walks
 * either the setting tree or the list types and reports groups and leaves to a visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.Package.Manifest;
using customizerLib;
using System.IO;
using System.Globalization;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Culture;
using PelvaVio.UiCore.Culture;
using ZenteVel.Memory;
using PelvaVio.UiCore.ConfigMng;
using PelvaVio.UiCore.ConfigMng.Abilities;
using PelvaVio.UiCore.Settings;

namespace PelvaVio.UiCore
{
    public class ConfigSource : ZenteVel.ConfigMng.IConfigSource,
       ISettingKeySource, ISettingDisplaySource,
       ISettingTriggerGroupSource, ISettingSenderTableSource
    {
        #region Public

        #region IConfigSource Methods
        public ZenteVel.ConfigMng.ConfigXmlInfo ConfigInfo { get { return _ConfigInfo; } }

        public SettingMenuHooks GetSettingMenuHooks()
        {
            return new SettingMenuHooks(_ConfigXml.Element("SettingMenuHooks"));
        }

        public XElement GetSettingObjectTreeXml()
        {
            // Descendants runs in document order, so the first child element of Groups becomes the
            // tree root.
            return _ConfigXml.Element("Groups").Descendants().First();
        }

        public XElement GetDisplayXml(string Key, string Index)
        {
            // GetKeyXml resolves the key, including instance substitution; a missing Key or
            // Displays element returns null.
            var KeyXml = GetKeyXml(Key);
            if (KeyXml == null)
                return null;

            var DisplaysElement = KeyXml.Element("Displays");
            if (DisplaysElement == null)
                return null;
            // Index is compared ordinally, so "01" does not match "1". When several displays share
            // an index, the first in document order is returned.
            var queryDisplay = DisplaysElement.Elements().Where(display => display.Attribute("Index").Value.Equals(Index, StringComparison.Ordinal)).ToList();
            if (queryDisplay.Count() > 0)
            {
                return queryDisplay.First();
            }
            else
                return null;
        }

        public XElement GetListTypesXml()
        {
            // When no ListTypes element exists in Config XML
            if (_ConfigXml.Element("ListTypes") == null)
                return null;

            // Uses the same rule as the setting tree: the first child element of ListTypes is
            // returned.
            return _ConfigXml.Element("ListTypes").Descendants().First();
        }

        public ZenteVel.ConfigMng.ConfigXmlInfo GetConfigInfo()
        {
            return GetConfigInfo(_ConfigXml);
        }

        public string GetConfigNameCultureKey()
        {
            return GetAttribute(_ConfigXml, "NameCultureKey");
        }

        public string GetConfigVersionCultureKey()
        {
            return GetAttribute(_ConfigXml, "VersionCultureKey");
        }

        public string GetMemMapCultureKey()
        {
            return GetAttribute(_ConfigXml, "MemMapCultureKey");
        }

        public List<String> GetMemMapVersionCultureKeys()
        {
            // Returns an empty list, never null, when the attribute is absent or empty. Values are
            // split on commas without trimming, so "a, b" gives "a" and " b".
            var memMapVersions = new List<String>();
            string memMapVersionCultureKeys = GetAttribute(_ConfigXml, "MemMapVersionCultureKeys");
            if (!String.IsNullOrEmpty(memMapVersionCultureKeys))
            {
                memMapVersions = new List<string>(memMapVersionCultureKeys.Split(','));
            }

            return memMapVersions;
        }
        public ICultureSource GetCultureSrc(string CultureId)
        {
            var CulturesElement = _ConfigXml.Element("Cultures");
            if (CulturesElement == null)
                return null;

            var Cultures = new List<XElement>(CulturesElement.Elements("Culture"));
            if (Cultures.Count == 0)
                return null;

            XElement Culture = null;
            // The loop does not stop on a match, so if several Culture elements share the Type,
            // the last one is used.
            foreach (var CultureElement in Cultures)
            {
                if (ConfigSource.GetAttribute(CultureElement, "Type") == CultureId)
                    Culture = CultureElement;
            }
            if (Culture != null)
            {
                var cfgInfo = GetConfigInfo();
                // The culture source receives this config's memory map key and the version text
                // taken from the header attributes.
                return new ConfigCultureSource(cfgInfo.MemoryMap, cfgInfo.Version.ToString(), Culture);
            }
            else
                return null;
        }
        public XElement GetEventLogXml()
        {
            var EventLogXml = _ConfigXml.Element("EventLog");
            if (EventLogXml == null)
                return null;

            return EventLogXml;
        }

        // Abilities
        /// <summary>
        /// Sender 的所有元件
        /// </summary>
        /// <returns></returns>
        public List<XElement> GetAllSenderElements()
        {
            var senderTables = _ConfigXml.Element("SenderTables");
            if (senderTables == null)
                return new List<XElement>();

            // Only direct Sender children are returned; a missing SenderTables element gives an
            // empty list.
            return new List<XElement>(senderTables.Elements("Sender"));
        }

        #endregion IConfigSource Methods
        #endregion Public

        #region Private
        private XElement _ConfigXml;
        private ConfigXmlInfo _ConfigInfo;
        /// <summary>
        /// Holds a serialized copy of the XML that PopulateKeyDictionary reads; the key index is
        /// built from this copy, not from _ConfigXml itself.
        /// </summary>
        private Stream _ConfigStream = new MemoryStream();
        /// <summary>
        /// Maps each Key attribute value to its Key element; it is built once in the constructor.
        /// </summary>
        private Dictionary<string, XElement> _KeysDictionary = new Dictionary<string, XElement>();
        /// <summary>
        /// Weak references let cached configs be garbage-collected when nothing else holds them;
        /// dead entries are pruned during FindConfigInBuffer.
        /// </summary>
        private static List<WeakReference> _PreLoadedConfigs = new List<WeakReference>();

        #region Static Methods

        /// <param name="ConfigKey">
        /// Please use Config Key instead of Config Name
        /// </param>
        public static ConfigSource GetConfig(string ConfigKey)
        {
            if (ConfigKey == null)
                return null;
            // First, find it in cache
            ConfigSource ConfigSource = FindConfigInBuffer(ConfigKey);
            if (ConfigSource != null)
                return ConfigSource;

            // Second, find it in the manifest
            var ConfigIo = ConfigManifestMng.Get().GetConfigIo(ConfigKey);
            if (ConfigIo == null)
                return null;


            var ConfigXml = XElement.Load(ConfigIo);
            if (ConfigXml == null)
                return null;
            // The new instance registers itself in the buffer, so the next call for the same key
            // is answered by FindConfigInBuffer while the instance stays alive.
            return new ConfigSource(ConfigXml);
        }

        public static ConfigSource FindConfigInBuffer(string ConfigKey)
        {
            if (_PreLoadedConfigs.Count() == 0)
                return null;

            var RefToRemoveList = new List<WeakReference>();
            ConfigSource RetrieveSrc = null;
            // Every entry is scanned; if several live configs share the key, the last one in the
            // list wins.
            foreach (WeakReference WeakRef in _PreLoadedConfigs)
            {
                if (WeakRef.IsAlive == false)
                {
                    RefToRemoveList.Add(WeakRef);
                    continue;
                }
                var CfgSrc = WeakRef.Target as ConfigSource;
                if (CfgSrc != null)
                {
                    if (CfgSrc.ConfigInfo.Key == ConfigKey)
                        RetrieveSrc = CfgSrc;
                }
            }
            // Dead references are collected first and removed after the loop, because a List
            // cannot be modified while foreach is enumerating it.
            foreach (WeakReference RemoveRef in RefToRemoveList)
            {
                _PreLoadedConfigs.Remove(RemoveRef);
            }
            return RetrieveSrc;
        }

        public static List<XElement> DevicesInConfigXml(XElement ConfigXml)
        {
            var DevicesElement = ConfigXml.Element("Devices");
            if (DevicesElement != null && DevicesElement.HasElements)
            {
                // Returns null rather than an empty list when Devices is missing or has no
                // children.
                return new List<XElement>(DevicesElement.Elements("Device"));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Static方法： 給Config Manifest使用
        /// </summary>
        /// <param name="ConfigXml"></param>
        /// <returns></returns>
        public static ConfigXmlInfo GetConfigInfo(XElement ConfigXml)
        {
            ZenteVel.ConfigMng.ConfigXmlInfo ConfigInfo = new ZenteVel.ConfigMng.ConfigXmlInfo();

            ConfigInfo.MemoryMap = GetAttribute(ConfigXml, "MemMapKey");
            var MemMapVersionList = GetAttribute(ConfigXml, "MemMapVersions");
            // Comma-separated attributes become lists, and a missing attribute leaves the list
            // null. For example, "1.0,1.1" is split into two strings for CVersion.Create.
            ConfigInfo.MemMapVersions = (MemMapVersionList != null) ? new List<CVersion>(CVersion.Create(new List<string>(MemMapVersionList.Split(',')))) : null;
            ConfigInfo.Key = GetAttribute(ConfigXml, "Key");
            var Ver = GetAttribute(ConfigXml, "Version");
            ConfigInfo.Version = (Ver != null) ? new CVersion(Ver) : null;
            // Convert.ToInt32 returns 0 for a null string, so a config without a Rank attribute
            // gets rank 0.
            ConfigInfo.Rank = Convert.ToInt32(GetAttribute(ConfigXml, "Rank"), new CultureInfo(string.Empty));
            ConfigInfo.DeviceKeys = (GetAttribute(ConfigXml, "DeviceKeys") != null) ? new List<String>(GetAttribute(ConfigXml, "DeviceKeys").Split(',')) : null;
            ConfigInfo.ConfigNameCultureKey = GetAttribute(ConfigXml, "NameCultureKey");
            ConfigInfo.ConfigVersionCultureKey = GetAttribute(ConfigXml, "VersionCultureKey");
            ConfigInfo.MemMapCultureKey = GetAttribute(ConfigXml, "MemMapCultureKey");

            var MemMapVersionCultureKeys = GetAttribute(ConfigXml, "MemMapVersionCultureKeys");
            ConfigInfo.MemMapVersionCultureKeys = MemMapVersionCultureKeys != null ?
                new List<String>(MemMapVersionCultureKeys.Split(',')) : null;
            return ConfigInfo;
        }
        public static bool StringToBool(string BoolStr)
        {
            // Only these six spellings are accepted; anything else, including null, reaches the
            // default branch and throws ArgumentException.
            switch (BoolStr)
            {
                case "False":
                case "false":
                case "0":
                    return false;
                case "True":
                case "true":
                case "1":
                    return true;
                default:
                    throw new ArgumentException("ConfigXML > StringToBool: argument invalid.");
            }
        }
        #endregion
        #endregion Private

        #region Constructor
        public ConfigSource(XElement ConfigXml)
            : this(ConfigXml, GetConfigInfo(ConfigXml))
        {
        }

        public ConfigSource(XElement ConfigXml, ZenteVel.ConfigMng.ConfigXmlInfo ConfigInfo, bool AddToBuffer = true)
        {
            _ConfigXml = ConfigXml;
            _ConfigInfo = ConfigInfo;
            // The XML must be saved and the stream rewound before PopulateKeyDictionary runs,
            // because that method reads from the current stream position.
            _ConfigXml.Save(_ConfigStream);
            _ConfigStream.Position = 0;
            PopulateKeyDictionary();
            // Pass AddToBuffer as false to keep an instance out of the cache that GetConfig
            // searches.
            if (AddToBuffer)
                _PreLoadedConfigs.Add(new WeakReference(this));
        }
        #endregion Constructor

        #region Configuration Visitor
        public void Visit(IVistConfigSource Visitor, CfgSrcStore Section)
        {
            if (Visitor == null)
                throw new ArgumentNullException("Visitor");
            // This instance is passed as three of the arguments, one for each source interface the
            // visitor may query.
            Visitor.VisitStarted(ConfigInfo, this, this, this);
            if (Section == CfgSrcStore.SettingTree)
            {
                VisitHelper(GetSettingObjectTreeXml(), Visitor);
            }
            else
            {
                // Any value other than SettingTree visits the list types; when ListTypes is
                // absent, only VisitStarted and VisitEnded are reported.
                VisitHelper(GetListTypesXml(), Visitor);
            }
            Visitor.VisitEnded();
        }

        public enum CfgSrcStore
        {
            SettingTree = 1, ListGroup = 2
        }

        private void VisitHelper(XElement Item, IVistConfigSource Visitor)
        {
            if (Item == null)
                return;
            string Key = null;
            var KeyAttribute = Item.Attribute("Key");
            if (KeyAttribute != null)
                Key = KeyAttribute.Value;
            // Elements with children are reported as groups and childless ones as leaves; Key is
            // null when the element has no Key attribute.
            if (Item.HasElements)
            {
                if (Visitor.GroupStarted(Item.Name.LocalName, Key, Item))
                {
                    foreach (var Child in Item.Elements())
                    {
                        VisitHelper(Child, Visitor);
                    }
                }
                // GroupEnded is reported even when GroupStarted returned false and the children
                // were skipped, and it receives null instead of the element.
                Visitor.GroupEnded(Item.Name.LocalName, Key, null);
            }
            else
                Visitor.Visit(Item.Name.LocalName, Key, Item);
        }
        #endregion Configuration Visitor

        #region Key cache
        private void PopulateKeyDictionary()
        {
            var reader = XmlReader.Create(_ConfigStream);
            var KeyElems = ElementsNamed(reader, "Key");

            foreach (XElement KeyElement in KeyElems)
            {
                var Key = GetAttribute(KeyElement, "Key");
                // A Key element without a Key attribute is skipped; the later ones are still cached.
                if (Key == null)
                    continue;
                // A duplicate key makes Add throw; the exception is swallowed, so the first
                // element with a given key stays in the index.
                try { _KeysDictionary.Add(Key, KeyElement); }
                catch { }
            }

        }
        /// <summary>
        /// Yields each element with the given name as a standalone XElement while streaming.
        /// XNode.ReadFrom consumes the whole subtree and leaves the reader after it, so same-named
        /// elements nested inside a yielded one are not returned separately.
        /// </summary>
        public static IEnumerable<XElement> ElementsNamed(XmlReader reader, string elementName)
        {
            // Move past the root element before scanning its descendants.
            reader.MoveToContent();
            reader.Read();

            while (!reader.EOF && reader.ReadState.Equals(ReadState.Interactive))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals(elementName))
                    {
                        var element = XNode.ReadFrom(reader) as XElement;

                        if (element != null)
                            yield return element;
                    }
                    else
                    {
                        // Entering a non-matching element only steps one node, so its descendants
                        // are still scanned.
                        reader.Read();
                    }
                }
                else
                {
                    // the XmlReader is positioned on something other than an element; 
                    // (i.e. attribute, processing-instruction, etc), so move along.
                    reader.Read();
                }
            }
        }
        #endregion

        #region Public interfaces
        public static string GetAttribute(XElement Element, string AttributeName)
        {
            // Returns null for a missing element, a null or empty name, or a missing attribute,
            // which lets callers chain it onto Element() results without null checks.
            if (Element == null || AttributeName == null || AttributeName == "")
                return null;
            var AttributeValue = Element.Attribute(AttributeName);
            if (AttributeValue == null)
                return null;
            return AttributeValue.Value;
        }

        public ISettingMemMapSource GetMemoryMap(string Key)
        {
            var keyXml = GetKeyXml(Key);
            if (keyXml == null)
                return new EmptyMemMapSource();

            try
            {
                var mapsEle = keyXml.Element("MemoryMaps");
                if (mapsEle == null)
                    return new EmptyMemMapSource();

                // Only the MemoryMap with Index "0" is used. A MemoryMap without an Index
                // attribute throws NullReferenceException, which the catch below turns into an
                // empty source.
                var query = mapsEle.Descendants("MemoryMap").Where(map => { return map.Attribute("Index").Value.Equals("0", StringComparison.Ordinal); }).ToList();
                if (query.Count() == 0)
                    return new EmptyMemMapSource();

                return new MemMapXmlSource(query.First());
            }
            catch (System.NullReferenceException)
            {
                return new EmptyMemMapSource();
            }
        }

        public List<String> GetEventRegisters(string Key)
        {
            var keyXml = GetKeyXml(Key);
            if (keyXml == null)
                return new List<String>();

            // A missing Events element is handled by GetAttribute returning null, which gives an
            // empty list.
            var registerStr = GetAttribute(keyXml.Element("Events"), "Register");
            if (registerStr == null)
                return new List<String>();
            return new List<String>(registerStr.Split(','));
        }

        public IList<string> GetPostInitEventRegisters()
        {

            var result = new List<string>();
            var postInitEventElem = _ConfigXml.Element("PostInitEvents");
            if (postInitEventElem != null)
            {
                var regStr = GetAttribute(postInitEventElem, "Register");
                // A value that is only whitespace also gives an empty list.
                if (!String.IsNullOrWhiteSpace(regStr))
                    result = regStr.Split(',').ToList();
            }
            return result;
        }

        public List<XElement> GetAllTriggerGroups(string Key)
        {
            var keyXml = GetKeyXml(Key);
            if (keyXml == null)
                return new List<XElement>();

            var triggerListElement = keyXml.Element("Triggers");
            if (triggerListElement == null)
                return new List<XElement>();

            // Descendants also picks up TriggerGroup elements nested at any depth under Triggers.
            return triggerListElement.Descendants("TriggerGroup").Select(trigger => trigger).ToList();
        }

        public XElement GetKeyXml(string Key)
        {
            XElement KeyXml;
            var BaseKey = Variables.InstanceXml.GetBaseKey(Key);
            // The index is keyed by base key, so instance keys share the element stored for their
            // base key.
            if (!_KeysDictionary.TryGetValue(BaseKey, out KeyXml))
                return null;

            // Replace text for instance, does nothing for non-instance
            return Variables.InstanceXml.ReplaceText(Variables.InstanceXml.GetInstanceIdOfKey(Key), KeyXml);
        }
        #endregion Public interfaces
    }
}
