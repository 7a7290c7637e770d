using System;
using System.Collections.Generic;
using PelvaVio.Main;
using PelvaVio.Main.Entity;
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.Culture;
using ZenteVel.Devices;
using ZenteVel.GUI;
using ZenteVel.Setting;

namespace PelvaVio.GUI.Manager
{
    /// <summary>
    /// The tab of one open settings document. It is linked to a ready device of its
    /// configuration while one is connected, the first found, kept while it stays ready.
    /// </summary>
    public class EntityView : ViewBase, GuiMng.IGuiTab
    {
        private readonly DeviceCollection _Devices;
        private readonly string _Name;

        private EntityView(ConfigUiHost Host, string Name)
        {
            this.Host = Host;
            _Name = Name;
            CClose = new Command(Close);
            CDataLogging = new Command(() => DataLoggingView.Create(LinkedDeviceId), false);
            CSave = new Command(Save);
            CWrite = new Command(() => ConfiguratorTasks.ProgramAndWriteSettings(LinkedDeviceId, null, LinkedDeviceId, null, new List<Settings> { Host.GetSettings() }, null).Start(), false);
            CRead = new Command(() => ConfiguratorTasks.ReadIntoHost(Host, LinkedDeviceId).Start(), false);
            CEventLog = new Command(() => ConfiguratorTasks.ViewEventLog(ConfigSource.GetConfig(Host.ConfigInfo.Key), LinkedDeviceId), false);

            _Devices = new DeviceCollection(DeviceEntity.DeviceList, new DeviceCollectionFilter(Host.ConfigInfo.DeviceKeys));
            _Devices.DeviceSelAllowed = DeviceSelectionStates.Ready;
            _Devices.Update += DevicesUpdate;
            DevicesUpdate(null, null);
            FactoryDefaults = new LoadFactoryDefaults(this, Host.Settings);
        }

        /// <summary>
        /// Opens a tab for the configuration, showing the settings when given (else its
        /// defaults), named Name or, without one, by the configuration.
        /// </summary>
        internal static EntityView Open(string ConfigKey, Settings SettingsOrNull, string Name)
        {
            ConfigSource source = ConfigSource.GetConfig(ConfigKey);
            CultureFactory cultures = CultureMng.Get().Factory();
            ICultureSource culture = cultures.GetCulture(source.ConfigInfo.MemoryMap, source.GetCultureSrc(cultures.CultureType));
            ConfigUiHost host = (ConfigUiHost)ConfigUiHostFactory.Create(source, new UiCulture(culture, GuiMng.Get), null, -1);

            if (SettingsOrNull != null)
            {
                host.Update(SettingsOrNull);
            }

            EntityView view = new EntityView(host, Name ?? culture.GetUserName(source.GetConfigNameCultureKey()));
            GuiMng.CreateTabView(view, true);
            return view;
        }

        public ConfigUiHost Host { get; }

        /// <summary>
        /// The linked device; null when none.
        /// </summary>
        public DeviceIdent LinkedDeviceId { get; private set; }

        public bool IsDeviceAvailable
        {
            get { return LinkedDeviceId != null; }
        }

        public Command CClose { get; }

        /// <summary>
        /// Opens the linked device's live data in a tab; enabled while linked.
        /// </summary>
        public Command CDataLogging { get; }

        /// <summary>
        /// Writes the configuration's defaults to the linked device.
        /// </summary>
        public LoadFactoryDefaults FactoryDefaults { get; }

        /// <summary>
        /// Saves the settings into an image file the user picks.
        /// </summary>
        public Command CSave { get; }

        /// <summary>
        /// Writes the settings into the linked device, as quick programming does; enabled while
        /// linked.
        /// </summary>
        public Command CWrite { get; }

        /// <summary>
        /// Reads the linked device's configuration memory into the settings; enabled while linked.
        /// </summary>
        public Command CRead { get; }

        /// <summary>
        /// Opens the linked device's event history in a tab; enabled while linked when the
        /// configuration has an event log.
        /// </summary>
        public Command CEventLog { get; }

        /// <summary>
        /// Raised when a link is made where there was none, or lost.
        /// </summary>
        public event EventHandler<LinkAvailabilityEventArgs> LinkAvailability;

        public string GetTabName()
        {
            return _Name;
        }

        private void DevicesUpdate(object sender, DeviceView.DeviceViewUpdateEventArgs e)
        {
            List<DeviceIdent> ready = _Devices.GetReadyDevices();
            DeviceIdent link = ready.Find(d => LinkedDeviceId != null && d.IsMatch(LinkedDeviceId)) ?? (ready.Count > 0 ? ready[0] : null);
            bool changed = (link == null) != (LinkedDeviceId == null);

            LinkedDeviceId = link;
            if (changed)
            {
                NotifyPropertyChanged("IsDeviceAvailable");
                CDataLogging.CanExecute = link != null;
                CWrite.CanExecute = link != null;
                CRead.CanExecute = link != null;
                CEventLog.CanExecute = link != null && ConfigSource.GetConfig(Host.ConfigInfo.Key).GetEventLogXml() != null;
                LinkAvailability?.Invoke(this, new LinkAvailabilityEventArgs(link != null));
            }
        }

        private void Save()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = _Name;
            dlg.DefaultExt = ".image";
            dlg.Filter = "Image files|*.image";
            if (dlg.ShowDialog() == true)
            {
                ConfiguratorTasks.SaveImage(Host, dlg.FileName).Start();
            }
        }

        private void Close()
        {
            _Devices.Update -= DevicesUpdate;
            _Devices.Dispose();
            GuiMng.RemoveTabFromList(this);
        }

        public class LinkAvailabilityEventArgs : EventArgs
        {
            public LinkAvailabilityEventArgs(bool IsLinkAvailable)
            {
                this.IsLinkAvailable = IsLinkAvailable;
            }

            public bool IsLinkAvailable { get; }
        }
    }
}
