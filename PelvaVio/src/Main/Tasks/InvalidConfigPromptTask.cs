/*
 * Makes sure the settings from the previous task map to a configuration type that has a UI host,
 * and asks the user to pick one when they don't. Start needs a source that is both ITaskData and
 * ITaskSource. When the source's config key resolves to both a config and a UI host, its settings
 * pass through unchanged. Otherwise a conversion dialog returns a config type key, and the
 * settings are rebuilt through that type's ConfigUiHost. The result is exposed only as settings,
 * for the next task to read: this task has no data segment output.
 */
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using System.Threading;

namespace PelvaVio.Main.Tasks
{
    public class InvalidConfigPromptTask : TaskBase, ITaskData, ITaskSource
    {
        /// <summary>
        /// Stays null until Start succeeds. IsSettingsAvailable reports that state, and
        /// GetConfigInfo dereferences it, so it needs a successful Start first.
        /// </summary>
        private Settings _Settings;

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "InvalidConfigPromptTask>Start: Entered.");

            if (Token.IsCancellationRequested)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "InvalidConfigPromptTask>Canceled.");
                _Result = TaskResult.Error;
                _Error = (int)DataReturnError.TaskCancelled;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            ITaskData dataSrc = Source as ITaskData;
            ITaskSource settingsSrc = Source as ITaskSource;

            // Both interfaces are read from the same source object. If either is missing, the task
            // ends with the raw error code 3200 and no dialog is shown.
            if (dataSrc == null || settingsSrc == null)
            {
                _Result = TaskResult.Error;
                _Error = 3200;
                Log.Logger.LogEvent(LogEventType.Error, 0, "InvalidConfigPromptTask>Start: Error: {0}.", _Error);
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Passthrough needs both lookups on the source key to return non-null. A config with
            // no UI host still goes to the conversion dialog.
            if (ConfigSource.GetConfig(settingsSrc.GetConfigInfo().Key) != null
                && ConfigUiHostFactory.Create(settingsSrc.GetConfigInfo().Key) != null)
            {
                _Settings = dataSrc.GetSettings();
                _Result = TaskResult.Finished;
                Log.Logger.LogEvent(LogEventType.Trace, 0, "InvalidConfigPromptTask>Start: Passthrough.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // The dialog gets the settings' device keys, memory map and first memory map version,
            // so MemMapVersions must have at least one entry.
            GUI.ViewModels.StartMenu.Open_Menu.ConvertUnsupportedSettingsFile openDialog =
                new GUI.ViewModels.StartMenu.Open_Menu.ConvertUnsupportedSettingsFile();

            string configTypeKey = openDialog.Open(dataSrc.GetSettings().GetInfo.DeviceKeys,
                dataSrc.GetSettings().GetInfo.MemoryMap,
                dataSrc.GetSettings().GetInfo.MemMapVersions[0]);

            // A null key from the dialog is treated as the user cancelling, and no settings are
            // stored.
            if (configTypeKey == null)
            {
                _Result = TaskResult.Error;
                _Error = (int)DataReturnError.TaskCancelled;
                Log.Logger.LogEvent(LogEventType.Trace, 0, "InvalidConfigPromptTask>Start: User clicked cancel in GUI.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Update must be given the original settings before GetSettings is called, because
            // GetSettings returns the converted result that this task then exposes.
            ConfigUiHost configHost = ConfigUiHostFactory.Create(configTypeKey);
            configHost.Update(dataSrc.GetSettings());

            _Settings = configHost.GetSettings();

            Log.Logger.LogEvent(LogEventType.Trace, 0, "InvalidConfigPromptTask>Start: Success.");
            _Result = TaskResult.Finished;
            OnUpdate(TaskUpdateType.Finished);
        }

        /// <summary>
        /// These two members always report no memory data: this task passes on settings only.
        /// </summary>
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
            if (_Settings == null) { return false; }

            return true;
        }

        public Settings GetSettings()
        {
            return _Settings;
        }

        /// <summary>
        /// Throws if it is called before Start has stored settings, because _Settings is
        /// dereferenced without a check.
        /// </summary>
        public ConfigXmlInfo GetConfigInfo()
        {
            return _Settings.GetConfigInfo;
        }
    }
}
