using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using PelvaVio.UiCore.Evaluation;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Memory.Setting;
using ZenteVel.Setting;
using ZenteVel.Tasks;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// Holds the tree of setting items built from one configuration and joins it to a device
    /// memory image and to saved settings. Items find each other through it (a child host of a
    /// repeat group falls back to its parent), and it applies the configuration's triggers after
    /// every change. Made by ConfigUiHostFactory.
    /// </summary>
    public class ConfigUiHost : IConfigUiHost, ICfgUiHostCons, IFindControl, IConfigUiHostH
    {
        /// <summary>An action a met trigger names: [Property][=][value].</summary>
        private static readonly Regex ActionPattern = new Regex(@"^\[(\w+)\]\[=\]\[(.*)\]$");

        private readonly ConfigSource _Source;
        private readonly IFindControl _Parent;
        private readonly List<ConfigUiItem> _Items = new List<ConfigUiItem>();
        private readonly Dictionary<string, ConfigUiItem> _Index = new Dictionary<string, ConfigUiItem>();
        private readonly UiCulture _UiCulture;
        private bool _IsBuilt;

        /// <summary>
        /// Builds the tree: the selection lists first (list items look them up in Init), then the
        /// items, then the password item the setting menu names, which no element makes. Items
        /// that notify while the tree is built start no evaluation; the post-init events run once
        /// it is complete.
        /// </summary>
        internal ConfigUiHost(ConfigSource Source, UiCulture Ui, IFindControl Parent, int HostInstance)
        {
            _Source = Source;
            _UiCulture = Ui;
            _Parent = Parent;
            ConfigInfo = Source.ConfigInfo;

            Source.Visit(new ListTypesVisitor(this), ConfigSource.CfgSrcStore.ListGroup);
            var builder = new ConfigTreeBuilder(this, HostInstance, Ui);
            Source.Visit(builder, ConfigSource.CfgSrcStore.SettingTree);
            Settings = builder.Tree;
            AddToIndex(Settings);
            string passwordKey = Source.GetSettingMenuHooks().GetPasswordKey();
            if (passwordKey != null)
            {
                Password = new SettingPassword(passwordKey, this, Settings, Source);
                AddToIndex(Password);
            }
            Settings.SetUsabilityExpand();

            _IsBuilt = true;
            Evaluate(Source.GetPostInitEventRegisters());
        }

        public ConfigXmlInfo ConfigInfo { get; }

        /// <summary>The root of the tree.</summary>
        public SettingGroupUiItem Settings { get; }

        /// <summary>The password item, shown beside the tree; null when the configuration has none.</summary>
        public SettingPassword Password { get; }

        #region IConfigUiHost
        public UiCulture UiCulture
        {
            get { return _UiCulture; }
        }

        public bool IsAdvancedModeActive
        {
            get { return false; }
        }

        public ICollection<int> ActivePermissionCodes
        {
            get { return new List<int>(); }
        }

        public string ThemeId
        {
            get { return null; }
        }

        public IFindControl GetIFindControl()
        {
            return this;
        }

        /// <summary>
        /// Applies the triggers of the keys the item's Events register, then the IndexIfCond
        /// conditions, and lets the repeat groups re-evaluate their items. True when anything
        /// changed.
        /// </summary>
        public bool ChangeNotification(ConfigUiItem Item)
        {
            return _IsBuilt && Evaluate(Item.Key == null ? new List<string>() : _Source.GetEventRegisters(Item.Key));
        }
        #endregion

        /// <summary>
        /// This host's item for the key, else the parent host's, else null.
        /// </summary>
        public ConfigUiItem FindControl(string Key)
        {
            ConfigUiItem item;
            if (Key != null && _Index.TryGetValue(Key, out item))
            {
                return item;
            }
            return _Parent?.FindControl(Key);
        }

        #region ICfgUiHostCons
        /// <summary>
        /// Writes every writable item at its memory map into BaseData (or a new image), then fills
        /// the checksums of those maps and of the checksum generators.
        /// </summary>
        public Mem GetInfoForWrite(Mem BaseData)
        {
            Mem data = BaseData ?? new Mem();
            foreach (ConfigUiItem item in _Items.Where(i => i.Key != null))
            {
                ISettingsGetData writer = item as ISettingsGetData;
                List<sMem> mems = _Source.GetMemoryMap(item.Key).GetSettingMems();
                if (writer != null && mems.Count > 0 && writer.CanWrite(false))
                {
                    data.UpdateMemToWrite(writer.GetLowLevelData(data), mems);
                }
            }
            foreach (ConfigUiItem item in _Items.Where(i => i.Key != null))
            {
                ISettingMemMapSource map = _Source.GetMemoryMap(item.Key);
                IMemChecksum checksum = map.GetChecksum();
                if (checksum.HasChecksum)
                {
                    MemChecksumHelper.GetChecksumMemData(checksum, data, checksum.GetDataLocation() ?? map.GetSettingMems());
                }
                ChecksumGenerator generator = item as ChecksumGenerator;
                if (generator != null)
                {
                    checksum = generator.SetSrc.GetChecksumInfo();
                    MemChecksumHelper.GetChecksumMemData(checksum, data, checksum.GetDataLocation());
                }
            }
            return data;
        }

        /// <summary>
        /// Each item that takes device data gets the bytes at its memory map, where Data holds
        /// them all.
        /// </summary>
        public void Update(Mem Data)
        {
            foreach (ConfigUiItem item in _Items.Where(i => i.Key != null))
            {
                ISettingsUpdate reader = item as ISettingsUpdate;
                List<sMem> mems = _Source.GetMemoryMap(item.Key).GetSettingMems();
                byte[] bytes;
                if (reader != null && reader.CanDoDeviceUpdate() && mems.Count > 0 && Data.GetByteArrayForRead(mems, out bytes))
                {
                    reader.Update(bytes);
                }
            }
        }

        /// <summary>
        /// The saved form of every item, with this configuration's description.
        /// </summary>
        public ZenteVel.Setting.Settings GetSettings()
        {
            var settings = new ZenteVel.Setting.Settings();
            settings.Add(new SettingsXmlInfo
            {
                Key = ConfigInfo.Key,
                Version = ConfigInfo.Version,
                Rank = ConfigInfo.Rank,
                MemoryMap = ConfigInfo.MemoryMap,
                MemMapVersions = ConfigInfo.MemMapVersions,
                DeviceKeys = ConfigInfo.DeviceKeys
            });
            foreach (ISettingsGetDictionary item in _Items.OfType<ISettingsGetDictionary>())
            {
                item.GetSettingsDictionary(settings);
            }
            return settings;
        }

        /// <summary>
        /// Gives every item its saved entry. Settings saved from another configuration are
        /// converted (a stored unit is converted rather than required to match).
        /// </summary>
        public void Update(ZenteVel.Setting.Settings Data)
        {
            var mode = new UpdateMode(Data.GetInfo != null && Data.GetInfo.Key == ConfigInfo.Key);
            foreach (ConfigUiItem item in _Items.Where(i => i.Key != null))
            {
                (item as ISettingsUpdate)?.Update(Data[item.Key], Data, mode);
            }
        }

        /// <summary>
        /// Walks the tree depth first: groups between GroupStarted and GroupEnded, leaves by Visit.
        /// </summary>
        public void Visit(IVisitConfigHost Visitor)
        {
            Visitor.VistedStarted(this, ConfigInfo);
            Visit(Settings, Visitor);
            Visitor.VisitEnded();
        }
        #endregion

        #region IConfigUiHostH
        public IConfigUiHostH GetHostH(IConfigUiHost Host)
        {
            return Host as IConfigUiHostH;
        }

        /// <summary>Each host is a scope of its own.</summary>
        public bool IsMatch(IConfigUiHostH Other)
        {
            return ReferenceEquals(this, Other);
        }

        public IConfigUiHostH GetParent()
        {
            return _Parent as IConfigUiHostH;
        }
        #endregion

        /// <summary>
        /// A task that takes the device image of the task before it and writes the defaults of
        /// the configuration over it; its output image is for the task that writes the device.
        /// </summary>
        public static ITask CreateDefaultTask(string ConfigKey)
        {
            return new DefaultsTask(ConfigKey);
        }

        private void AddToIndex(ConfigUiItem Item)
        {
            _Items.Add(Item);
            if (Item.Key != null && !_Index.ContainsKey(Item.Key))
            {
                _Index.Add(Item.Key, Item);
            }
            ISettingsChildren group = Item as ISettingsChildren;
            if (group != null)
            {
                foreach (ConfigUiItem child in group.GetChildren())
                {
                    AddToIndex(child);
                }
            }
        }

        private bool Evaluate(IEnumerable<string> Keys)
        {
            bool changed = false;
            foreach (string key in Keys)
            {
                ISetVal target = FindControl(key) as ISetVal;
                foreach (XElement group in target == null ? new List<XElement>() : _Source.GetAllTriggerGroups(key))
                {
                    foreach (string action in TriggerGroups.ProcessTriggerGroup(this, group))
                    {
                        changed |= Apply(target, action);
                    }
                }
            }
            foreach (IndexIfCond.Condition condition in _Items.OfType<IndexIfCond.Condition>())
            {
                changed |= condition.Apply(this);
            }
            foreach (SettingRepeatGroup group in _Items.OfType<SettingRepeatGroup>())
            {
                changed |= group.SetVal(PropertyId.Command_Standard_Notify, null);
            }
            return changed;
        }

        /// <summary>
        /// Sets the property an action names. The selection and the modify list of a list take
        /// keys, a number's cached value takes its text, other properties the parsed value.
        /// </summary>
        private static bool Apply(ISetVal Target, string Action)
        {
            Match match = ActionPattern.Match(Action ?? "");
            PropertyId property;
            if (!match.Success || !TriggerGroups.TryGetProperty(match.Groups[1].Value, out property))
            {
                return false;
            }
            string text = match.Groups[2].Value;
            switch (property)
            {
                case PropertyId.SettingsListCollectionValue:
                    return Target.SetVal(property, new KeyVal(new List<string>(text.Split(','))));
                case PropertyId.SettingsListModify:
                    return Target.SetVal(property, new ModifySetListVal(text));
                case PropertyId.VisibilityCheckboxCheckedCacheValue:
                    return Target.SetVal(property, new StringVal(text));
                default:
                    return Target.SetVal(property, Eval.ParseAttribute(text));
            }
        }

        private static void Visit(ConfigUiItem Item, IVisitConfigHost Visitor)
        {
            ISettingsChildren group = Item as ISettingsChildren;
            if (group == null)
            {
                Visitor.Visit(Item);
                return;
            }
            Visitor.GroupStarted(Item);
            foreach (ConfigUiItem child in group.GetChildren())
            {
                Visit(child, Visitor);
            }
            Visitor.GroupEnded(Item);
        }

        /// <summary>
        /// With a key, writes that configuration's defaults over the source's image, which it needs.
        /// With ConfigKey null, the source's settings (which it needs) give the configuration and are
        /// applied, and the image starts empty.
        /// </summary>
        internal class DefaultsTask : TaskBase, ITaskData
        {
            private readonly string _ConfigKey;
            private Mem _Output;

            public DefaultsTask(string ConfigKey)
            {
                _ConfigKey = ConfigKey;
            }

            public override void Start(ITask Source, CancellationToken Token)
            {
                _Cancel = Token;
                ITaskData source = Source as ITaskData;
                ZenteVel.Setting.Settings settings = _ConfigKey == null ? source?.GetSettings() : null;
                Mem image = _ConfigKey == null ? null : source?.GetOutputDs();
                ConfigUiHost host = Token.IsCancellationRequested || (_ConfigKey == null && settings == null) ? null : ConfigUiHostFactory.Create(_ConfigKey ?? settings.GetInfo.Key);
                if (host == null || (_ConfigKey != null && image == null))
                {
                    _Result = TaskResult.Error;
                    _Error = (int)(Token.IsCancellationRequested ? DataReturnError.TaskCancelled : DataReturnError.NoValidCds);
                }
                else
                {
                    if (settings != null)
                    {
                        host.Update(settings);
                    }
                    _Output = host.GetInfoForWrite(image);
                    _Result = TaskResult.Finished;
                }
                OnUpdate(TaskUpdateType.Finished);
            }

            public bool IsDsAvailable()
            {
                return _Output != null;
            }

            public Mem GetOutputDs()
            {
                return _Output;
            }

            public bool IsSettingsAvailable()
            {
                return false;
            }

            public ZenteVel.Setting.Settings GetSettings()
            {
                return null;
            }
        }
    }
}
