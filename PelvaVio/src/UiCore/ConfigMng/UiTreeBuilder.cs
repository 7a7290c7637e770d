/*
 * Turns a visited configuration XML description into a tree of UI setting items. ConfigSetDic maps
 * each setting name to a pair of factories: one builds the ConfigUiItem with its key, and the
 * other builds the helper object that backs it from the display, key and sender-table sources.
 * ConfigTreeBuilder receives VisitStarted, then GroupStarted, Visit and GroupEnded calls, looks
 * each name up in that map, initialises the new item against its parent and adds it to that
 * parent's children. A stack of open groups carries the current parent between calls, and its
 * bottom entry, the first group pushed, is kept as the root exposed by Tree.
 */
using PelvaVio.UiCore.Settings;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Constant;
using ZenteVel.ConfigSettings.Settings.Geolocation;
using ZenteVel.ConfigSettings.Settings.Scheduler;
using ZenteVel.ConfigSettings.Settings.TimeZone;
using ZenteVel.GUI;
using ZenteVel.Memory.Setting;
using ZenteVel.Units;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PelvaVio.UiCore.ConfigMng {
    /// <summary>
    /// Maps each setting name to its ConfigSet, which holds the two methods (the Setting and Utility)
    /// </summary>
    public static class ConfigSetDic {

        /// <summary>
        /// Uses the dictionary indexer, so a name with no entry throws KeyNotFoundException rather
        /// than returning null. The builder passes element names straight through, so every setting
        /// name that can appear must be registered below.
        /// </summary>
        public static ConfigSet GetConfSetInitMethods(string SettingName) {
            return setDict[SettingName];
        }

        /// <summary>
        /// Keys come from nameof of the item type, so renaming a type renames its key too. Each
        /// Setting lambda ignores its name, element and instance arguments and only copies the key.
        /// Each Utility lambda receives the freshly built item and reads its Key. The IndexIfCond
        /// entry alone is an IndexIfCond instance used directly as the ConfigSet rather than a pair
        /// of lambdas.
        /// </summary>
        private static readonly Dictionary<string, ConfigSet> setDict = new Dictionary<string, ConfigSet> {
                {
                    nameof(SettingGroupUiItem),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingGroupUiItem() { Key = Key }, 
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new SettingsSource(UiItem.Key,IDisplay))
                }, {
                    nameof(SettingNumber),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingNumber() { Key = Key }, 
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new SetNumUtility(UiItem.Key, IDisplay)) 
                }, {
                    nameof(SettingBool),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingBool() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new BoolUtility(UiItem.Key, IDisplay))
                }, {
                    nameof(SettingList),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingList() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new ListUtility(UiItem.Key, IDisplay, IKey))
                }, {
                    nameof(SettingText),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingText() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => TextUtility.Create(UiItem.Key, IDisplay))
                }, {
                    nameof(SettingSender),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingSender() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new SenderConfigXml(UiItem.Key, IDisplay, IKey, ISendTbl))
                }, {
                    nameof(SettingRepeatGroup),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingRepeatGroup() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl, Ui) => new SetRepeatGrpUtil(UiItem.Key, configInfo, IDisplay,Ui))
                }, {
                    nameof(UnitCoordinator),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new UnitCoordinator() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new UnitCoordinatorUtil(UiItem.Key, IDisplay))
                }, {
                    nameof(ChecksumGenerator),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new ChecksumGenerator() { Key = Key }, 
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl, Ui) => new ChecksumGeneratorUtil(UiItem.Key, IDisplay)) 
                }, {
                    nameof(VerifyChecksum),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new VerifyChecksum() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new VerifyChecksumUtil(UiItem.Key,IDisplay))
                }, {
                    nameof(SettingHourMeter),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingHourMeter() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new SettingHourMeterUtility(UiItem.Key, IDisplay))
                }, {
                    nameof(GroupPickerUiItem),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new GroupPickerUiItem() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new GroupPickerUtil(UiItem.Key, IDisplay))
                }, {
                    nameof(ConstantSetting),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new ConstantSetting() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) => new ConstantSetUtil(UiItem.Key, IDisplay))
                }, {
                    nameof(SettingTextVisual),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingTextVisual() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) =>  new SettingTextUtility(UiItem.Key, IDisplay))
                }, {
                    nameof(SettingScheduler),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingScheduler() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) =>  new SchedulerXmlUtil(UiItem.Key, IDisplay))
                }, {
                    nameof(IndexIfCond),
                    new IndexIfCond()
                },{
                    nameof(SettingTimeZone),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingTimeZone() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) =>  new SetTimeZoneUtil(UiItem.Key, IDisplay,Ui))
                },
                {
                    nameof(SettingLocation),
                    new ConfigSet(
                        Setting : (Name,Key,Element,InstId) => new SettingLocation() { Key = Key },
                        Utility : (UiItem,configInfo,IDisplay, IKey, ISendTbl,Ui) =>  new SettingsSource(UiItem.Key, IDisplay))
                }
            };
    }

    /// <summary>
    /// Builds tree for configurator.
    /// </summary>
    public class ConfigTreeBuilder : IVistConfigSource {

        #region Private Variables

        /// <summary>
        /// Set by VisitStarted and passed unchanged into every Utility factory; these stay null
        /// until VisitStarted runs.
        /// </summary>
        private ConfigXmlInfo _configInfo;
        private ISettingDisplaySource _DisplaySource;
        private ISettingKeySource _KeySource;
        private ISettingSenderTableSource _SenderTableSource;
        private IConfigUiHost _Host;
        /// <summary>
        /// Only the three-argument constructor sets this. With the other constructor it stays null
        /// and is passed as null to the factories that take it, such as the repeat-group and
        /// time-zone utilities.
        /// </summary>
        private UiCulture _Ui;

        /// <summary>
        /// Handed to every Setting factory as its instance argument, though the factories in
        /// ConfigSetDic do not read it.
        /// </summary>
        private int _HostIdInstance = -1;
        /// <summary>
        /// The top entry is the parent for the next item. Capacity 3 only sizes the first
        /// allocation, and deeper nesting grows the stack. GroupEnded never pops the last entry, so
        /// the root survives the walk.
        /// </summary>
        private Stack _SetGrpHierarchy = new Stack(3);

        #endregion Private Variables

        #region constructors

        public ConfigTreeBuilder(IConfigUiHost Host, int HostInstance) {
            _Host = Host;
            _HostIdInstance = HostInstance;
        }

        public ConfigTreeBuilder(IConfigUiHost Host, int HostInstance, UiCulture Ui) {
            _Host = Host;
            _HostIdInstance = HostInstance;
            _Ui = Ui;
        }

        #endregion constructors

        #region Runtime Accessors

        /// <summary>
        /// Returns the root only when exactly one group remains, that is, after every nested group
        /// has ended. Before the first group, or while a nested group is open, it returns null.
        /// Example: root pushed, then child pushed (count 2) gives null; once the child ends (count
        /// 1) it gives the root.
        /// </summary>
        public SettingGroupUiItem Tree {
            get {
                return (_SetGrpHierarchy.Count == 1) ? (SettingGroupUiItem)_SetGrpHierarchy.Peek() : null;
            }
        }

        #endregion Runtime Accessors

        #region IVistConfigSource Methods

        /// <summary>
        /// Must run before the first GroupStarted or Visit, because both pass these fields to the
        /// Utility factories.
        /// </summary>
        public void VisitStarted(ConfigXmlInfo ConfigInfo, ISettingDisplaySource DisplaySource, ISettingKeySource KeySource, ISettingSenderTableSource SenderTableSource) {
            _configInfo = ConfigInfo;
            _DisplaySource = DisplaySource;
            _KeySource = KeySource;
            _SenderTableSource = SenderTableSource;
        }

        /// <summary>
        /// The order matters here. Init needs the parent before the item is pushed, so the parent
        /// is read from the stack top first. The item is then added to that parent's children and
        /// finally pushed, so it becomes the parent of what follows.
        /// </summary>
        public bool GroupStarted(string Name, string Key, XElement Element) {
            ConfigSet set = ConfigSetDic.GetConfSetInitMethods(Name);
            ConfigUiItem Item = set.Setting(Name, Key, Element, _HostIdInstance);

            if (Item != null) {

                object utility = set.Utility(Item, _configInfo, _DisplaySource, _KeySource, _SenderTableSource, _Ui);

                // The utility is cast to ISettingSourceCommon, so a factory returning anything
                // else for an ISettingInit item throws InvalidCastException. For the very first
                // group the stack is empty and the parent passed is null.
                if (Item is ISettingInit) {
                    ConfigUiItem parentItem = (_SetGrpHierarchy.Count > 0) ? (ConfigUiItem)_SetGrpHierarchy.Peek() : null;
                    ((ISettingInit)Item).Init(_Host, parentItem, (ISettingSourceCommon)utility);
                }

                // The first group pushed has no parent and is added to no children list; it
                // becomes the root.
                if (_SetGrpHierarchy.Count > 0) {
                    ((ISettingsChildren)_SetGrpHierarchy.Peek()).GetChildren().Add(Item);
                }

                // IndexIfCond is added as a child but never pushed, so it never becomes a parent,
                // and later items attach to the enclosing group.
                if (Name != nameof(IndexIfCond)) {
                    _SetGrpHierarchy.Push(Item);
                }
            }

            // Returns false only for IndexIfCond. Every other name returns true, even when the
            // Setting factory returned null and nothing was pushed.
            return Name != nameof(IndexIfCond) ? true : false;
        }

        /// <summary>
        /// Handles a leaf and needs at least one open group, since Peek on an empty stack throws
        /// InvalidOperationException. The utility is built only when the item needs Init. The top
        /// is cast to SettingGroupUiItem, so an ISettingInit leaf directly under another pushed
        /// type throws InvalidCastException.
        /// </summary>
        public void Visit(string Name, string Key, XElement Element) {
            ConfigSet set = ConfigSetDic.GetConfSetInitMethods(Name);
            ConfigUiItem Item = set.Setting(Name, Key, Element, _HostIdInstance);

            if (Item != null) {
                if (Item is ISettingInit) {
                    object utility = set.Utility(Item, _configInfo, _DisplaySource, _KeySource, _SenderTableSource, _Ui);
                    ((ISettingInit)Item).Init(_Host, (SettingGroupUiItem)_SetGrpHierarchy.Peek(), (ISettingSourceCommon)utility);
                }
                ((ISettingsChildren)_SetGrpHierarchy.Peek()).GetChildren().Add(Item);
            }
        }

        public void GroupEnded(string Name, string Key, XElement Element) {
            // The guard keeps the root on the stack so Tree can return it. A GroupEnded for the
            // root, or an extra one, leaves the count at 1.
            if (_SetGrpHierarchy.Count > 1) {
                _SetGrpHierarchy.Pop();
            }
        }

        /// <summary>
        /// Nothing is left to do here, because the finished tree already sits on the stack and is
        /// read through Tree.
        /// </summary>
        public void VisitEnded() {
        }

        #endregion IVistConfigSource Methods
    }
}
