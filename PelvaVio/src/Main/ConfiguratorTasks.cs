using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using customizerDriversLib.Dfu;
using customizerDriversLib.Entry.Metadata;
using customizerLib;
using PelvaVio.GUI.Manager;
using PelvaVio.GUI.ViewModels.TaskGroupGui;
using PelvaVio.GUI.ViewModels.TaskNotification;
using PelvaVio.Library;
using PelvaVio.Library.IO;
using PelvaVio.Main.Entity;
using PelvaVio.Main.EventLog;
using PelvaVio.Main.Programmer;
using PelvaVio.Main.Tasks;
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.DFU;
using ZenteVel.Devices;
using ZenteVel.FileAccess;
using ZenteVel.GeneralUtilities;
using ZenteVel.IntelHex;
using ZenteVel.Main.Tasks;
using ZenteVel.Memory;
using ZenteVel.Package.Manifest;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using ZenteVel.Utility;

namespace PelvaVio.Main
{
    /// <summary>
    /// The task chains of the configurator, built from the device tasks. Each group stops at the
    /// first task that ends in error.
    /// </summary>
    public static class ConfiguratorTasks
    {
        private const int WAIT_DFU_DELAY = 120000;

        private static PasswordAuthenticator _Authenticator;

        /// <summary>
        /// One for all groups, so password prompts come one at a time; made on first use, on the
        /// UI thread the chains are built on.
        /// </summary>
        private static PasswordAuthenticator Authenticator
        {
            get { return _Authenticator ?? (_Authenticator = new PasswordAuthenticator()); }
        }

        /// <summary>
        /// The password check of Current; with an image, the firmware update (bootloader when
        /// needed, the user restarts the device in DFU mode, programming, wait until it is back);
        /// then each settings, made valid for a supported configuration, written as its memory
        /// image into Target; last the reset of Target. Returned unstarted.
        /// </summary>
        public static TaskGroup ProgramAndWriteSettings(DeviceIdent Current, CVersion CurrentFw, DeviceIdent Target, DfuImage ImageOrNull, List<Settings> AllSettings, RebootDeviceInDfuView Prompt)
        {
            TaskGroup group = new TaskGroup(new List<DeviceIdent> { Current });
            group.AddTask(new PasswordTask(Current, Authenticator), null);

            if (ImageOrNull != null)
            {
                ImageHandler images = new ImageHandler();
                images.AddAppImage(ImageOrNull);
                CVersion version = ImageOrNull.Metadata.GetMetadata<IDfuFileMetadata>(null).FirmwareVersion.Value;
                group.AddTask(new LoadBootloaderTask(Current, CurrentFw, Target, version, ConfigManifestMng.Get().FirmwareManager, images), null);
                group.AddTask(new WaitForDfuDeviceTask(Prompt), null);
                group.AddTask(new Dfu(images, new RawProgFactory()), null);
                group.AddTask(new LeaveDfuModeTask(Target), null);
            }

            foreach (Settings settings in AllSettings)
            {
                group.AddTask(new SettingsSourceTask(settings), null);
                group.AddTask(new InvalidConfigPromptTask(), null);
                group.AddTask(new ConfigUiHost.DefaultsTask(null), null);
                group.AddTask(DeviceEntity.CreateTask(Target, ITaskType.In, null), null);
            }

            group.AddTask(new ResetDeviceTask(Target), null);
            TasksNotification.Add(group);
            return group;
        }

        /// <summary>
        /// Opens the settings of a package or settings file in a tab, converted first when their
        /// configuration is not supported.
        /// </summary>
        public static void OpenAndDisplay(string Path)
        {
            Settings settings = new SettingsPackageIo(Path).GetMainSettings();
            if (settings == null)
            {
                MessageBox.Show("Not a valid settings file.", "Open Settings", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            InvalidConfigPromptTask valid = new InvalidConfigPromptTask();
            TaskGroup group = new TaskGroup(null);
            group.AddTask(new SettingsSourceTask(settings), null);
            group.AddTask(valid, null);
            group.Finished += (s, e) =>
            {
                if (valid.TaskStatus() == TaskResult.Finished)
                {
                    EntityView.Open(valid.GetConfigInfo().Key, valid.GetSettings(), System.IO.Path.GetFileName(Path));
                }
            };
            group.Start();
        }

        /// <summary>
        /// After the password check, writes the configuration's defaults over the device's
        /// configuration memory.
        /// </summary>
        public static void LoadFactoryDefaults(ConfigXmlInfo Info, DeviceIdent Device)
        {
            TaskGroup group = new TaskGroup(new List<DeviceIdent> { Device });
            group.AddTask(new PasswordTask(Device, Authenticator), null);
            group.AddTask(DeviceEntity.CreateReadTask(Device, Info), null);
            group.AddTask(ConfigUiHost.CreateDefaultTask(Info.Key), null);
            group.AddTask(DeviceEntity.CreateTask(Device, ITaskType.In, null), null);
            TasksNotification.Add(group);
            group.Start();
        }

        /// <summary>
        /// Saves the host's settings into an image file at Path, with their memory image as the
        /// data dump. Returned unstarted.
        /// </summary>
        public static TaskGroup SaveImage(ConfigUiHost Host, string Path)
        {
            Settings settings = Host.GetSettings();
            MemoryStream xml = new MemoryStream();
            settings.Save(xml);
            xml.Position = 0;
            SettingsPackageIo package = new SettingsPackageIo();
            package.AddMainSettings(xml);

            TaskGroup group = new TaskGroup(null);
            group.AddTask(new SettingsSourceTask(settings), null);
            group.AddTask(new ConfigUiHost.DefaultsTask(null), null);
            group.AddTask(new CreateDumpFileTask(new FileIO(Path), package), null);
            return group;
        }

        /// <summary>
        /// After the password check, reads the device's configuration memory into the host; a
        /// failed read leaves the host as it was. Returned unstarted.
        /// </summary>
        public static TaskGroup ReadIntoHost(ConfigUiHost Host, DeviceIdent Device)
        {
            TaskGroup group = ReadAfterPassword(Device, DeviceEntity.CreateReadTask(Device, Host.ConfigInfo), Host.Update);
            TasksNotification.Add(group);
            return group;
        }

        /// <summary>
        /// After the password check, reads the device's event log as the configuration lays it out
        /// and opens it in a tab.
        /// </summary>
        public static void ViewEventLog(ConfigSource Config, DeviceIdent Device)
        {
            TaskGroup group = ReadEventLog(Config, Device, Handler => EventLogView.ViewTask.Create(Handler, Device).Start(null, CancellationToken.None));
            TasksNotification.Add(group);
            group.Start();
        }

        /// <summary>
        /// The password check, then the read of the memory that holds the event log; Read gets the
        /// records once read. Returned unstarted.
        /// </summary>
        internal static TaskGroup ReadEventLog(ConfigSource Config, DeviceIdent Device, Action<EventLogHandler> Read)
        {
            return ReadAfterPassword(Device, DeviceEntity.CreateTask(Device, ITaskType.Out, EventLogHandler.Records(Config)), Memory => Read(EventLogHandler.Read(Config, Memory)));
        }

        /// <summary>
        /// The password check of Device, then Read; Done gets the memory read once the group ends,
        /// only when Read has finished. Returned unstarted.
        /// </summary>
        private static TaskGroup ReadAfterPassword(DeviceIdent Device, ITask Read, Action<Mem> Done)
        {
            TaskGroup group = new TaskGroup(new List<DeviceIdent> { Device });
            group.AddTask(new PasswordTask(Device, Authenticator), null);
            group.AddTask(Read, null);
            group.Finished += (s, e) =>
            {
                if (Read.TaskStatus() == TaskResult.Finished)
                {
                    Done(((ITaskData)Read).GetOutputDs());
                }
            };
            return group;
        }

        /// <summary>
        /// Hands its settings to the next task, as a read of a settings file does.
        /// </summary>
        private class SettingsSourceTask : TaskBase, ITaskData, ITaskSource
        {
            private readonly Settings _Settings;

            public SettingsSourceTask(Settings Settings)
            {
                _Settings = Settings;
            }

            public override void Start(ITask Source, CancellationToken Token)
            {
                _Result = Token.IsCancellationRequested ? TaskResult.Error : TaskResult.Finished;
                _Error = Token.IsCancellationRequested ? (int)DataReturnError.TaskCancelled : -1;
                OnUpdate(TaskUpdateType.Finished);
            }

            public bool IsDsAvailable()
            {
                return false;
            }

            public Mem GetOutputDs()
            {
                return null;
            }

            public bool IsSettingsAvailable()
            {
                return true;
            }

            public Settings GetSettings()
            {
                return _Settings;
            }

            public ConfigXmlInfo GetConfigInfo()
            {
                return _Settings.GetConfigInfo;
            }
        }

        /// <summary>
        /// Shows the prompt in the active view until exactly one device is in DFU mode, checked
        /// every second for up to two minutes; DeviceNotFound when none comes.
        /// </summary>
        private class WaitForDfuDeviceTask : TaskBase
        {
            private readonly RebootDeviceInDfuView _Prompt;

            public WaitForDfuDeviceTask(RebootDeviceInDfuView Prompt)
            {
                _Prompt = Prompt;
            }

            public override void Start(ITask Source, CancellationToken Token)
            {
                _Result = TaskResult.InProgress;
                GuiMng.Get.AddPopup(_Prompt);

                CheckTimer check = new CheckTimer(1000, WAIT_DFU_DELAY, () => DfuUtil.NumOfDevicesInDfuMode() == 1);
                check.Start(Token).ContinueWith(prev =>
                {
                    GuiMng.Get.RemovePopup();
                    _Result = !prev.IsCanceled && prev.Result ? TaskResult.Finished : TaskResult.Error;
                    _Error = prev.IsCanceled ? (int)DataReturnError.TaskCancelled : prev.Result ? -1 : KnownError.DeviceNotFound;
                    OnUpdate(TaskUpdateType.Finished);
                }, UiContext.CurrentSch);
            }
        }
    }
}
