/*
 * Start skips devices whose config source exposes no password key. For the others it starts a
 * device task over one data segment at offset 184 of length 36 and listens to its Update event.
 * The handler takes the hash and try limit from that segment, then passes them to the shared
 * PasswordAuthenticator. The authenticator's result callback either finishes the task or starts a
 * hidden TaskGroup for the reset. The group's Finished event then ends the task. This task reports
 * Finished to its own listeners only from those completion points.
 */
using PelvaVio.Main.Entity;
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using RapidCoreDriverLib.Main;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;

namespace PelvaVio.Main.Tasks
{
    /// <summary>
    /// Reads the password hash and try limit from the device and asks the user to authenticate. A
    /// failed authentication resets a device with a configuration to its default settings, and
    /// ends in error.
    /// </summary>
    public class PasswordTask : TaskBase
    {
        /// <summary>
        /// Shared between tasks, so prompts for several devices are serialized by the
        /// authenticator.
        /// </summary>
        private PasswordAuthenticator _Authentication;
        private DeviceIdent _DeviceId;
        private ITask _ReadTask;

        public PasswordTask(DeviceIdent DeviceId, PasswordAuthenticator Authentication)
        {
            _DeviceId = DeviceId;
            _Authentication = Authentication;
        }

        private void PasswordTaskGroupFinished(object sender, TaskUpdateEventArgs e)
        {
            // Progress updates from the device task are ignored. Only its Finished update drives
            // the next step.
            if (e.Reason != TaskUpdateType.Finished) { return; }

            Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>PasswordTaskGroupFinished. Read from device finished.");

            if (((ITask)sender).TaskStatus() == TaskResult.Error)
            {
                _Error = (int)DataReturnError.PasswordReadFromDeviceError;
                _Result = TaskResult.Error;
                Log.Logger.LogEvent(LogEventType.Error, 0, "PasswordTask>PasswordTaskGroupFinished. Could not read info from device.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            Mem temp = ((ITaskData)sender).GetOutputDs();
            // The segment covers offsets 184 to 219. Bytes 184 to 218 are the 35-byte hash, and
            // offset 219, the last byte, holds the try limit.
            byte[] hash = DataSegment.GetBytes(temp.GetSectionData(), 184, 35);
            byte triesTemp = DataSegment.GetBytes(temp.GetSectionData(), 219, 1)[0];

            // A try byte of 255 marks the password as disabled, so the task succeeds without
            // prompting.
            if (triesTemp == 255)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>PasswordTaskGroupFinished. Password is disabled.");
                _Result = TaskResult.Finished;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Values from 11 to 254 are replaced by 3. Values from 0 to 10 are kept, and 0 makes
            // the first wrong entry fail outright.
            if (triesTemp > 10) { triesTemp = 3; }

            Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>PasswordTaskGroupFinished. Authenticate Password.");

            // The device type name and serial number are passed as the prompt's labels.
            // PasswordAuthenticationFinished is the callback for the result.
            _Authentication.Authenticate(DeviceEntity.GetDeviceTypeUserName(_DeviceId.DeviceId), 
                _DeviceId.SerialNumber.ToString(), hash, triesTemp, this.PasswordAuthenticationFinished);
        }

        private void PasswordAuthenticationFinished(AuthenticationResult Result)
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>PasswordAuthenticationFinished. Start.");

            if (Result == AuthenticationResult.Authenticated)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>PasswordAuthenticationFinished. Authenticated OK.");
                _Result = TaskResult.Finished;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // A cancel ends the task without touching the device settings.
            if (Result == AuthenticationResult.UserCanceled)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>PasswordAuthenticationFinished. User Canceled.");
                _Result = TaskResult.Error;
                _Error = (int)DataReturnError.TaskCancelled;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Any other result, such as ExceededGuesses, falls through to the reset path.
            Log.Logger.LogEvent(LogEventType.Trace,
                0,
                "PasswordTask>PasswordAuthenticationFinished. Authentication failed. Reset settings.");

            // Without a configuration there are no defaults to write, so the task ends in error
            // with the settings left as they are.
            ConfigXmlInfo info = DeviceEntity.GetDeviceEntityInformation(_DeviceId)?.ConfigSrc?.ConfigInfo;
            if (info == null)
            {
                _Result = TaskResult.Error;
                _Error = (int)DataReturnError.ResetDeviceError;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // The group is built with a null device list and Hidden set to true.
            TaskGroup group = new TaskGroup((List<DeviceIdent>)null)
            {
                Hidden = true
            };

            // Three tasks are added: a read using the device's config info, a default-settings
            // task for that config key, and a device task of type In with no data.
            group.AddTask(DeviceEntity.CreateReadTask(_DeviceId, info), null);
            group.AddTask(ConfigUiHost.CreateDefaultTask(info.Key), null);
            group.AddTask(DeviceEntity.CreateTask(_DeviceId, ITaskType.In, null), null);
            // The handler never checks the group's outcome, so the task ends with
            // ConfigFileChangedPasswordReset whether or not the reset tasks succeeded.
            group.Finished += ResetDeviceTaskGroupFinished;
            group.Start();
        }

        private void ResetDeviceTaskGroupFinished(object sender, EventArgs e)
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>ResetDeviceTaskGroupFinished. Start.");
            _Result = TaskResult.Error;
            _Error = (int)DataReturnError.ConfigFileChangedPasswordReset;
            OnUpdate(TaskUpdateType.Finished);
        }

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>Start. Start.");
            _Cancel = Token;

            if (_Cancel.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = (int)DataReturnError.TaskCancelled;
                Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>Start: cancelled.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Unlike the reset path, the entity lookup here is not null-conditional. A null
            // ConfigSrc does not skip the check and falls through to reading the password.
            ConfigSource src = DeviceEntity.GetDeviceEntityInformation(_DeviceId).ConfigSrc;

            // Skips only when a config source exists and reports no password key.
            if (src != null && src.GetSettingMenuHooks().GetPasswordKey() == null)
            {
                // No Password support for this device type.
                Log.Logger.LogEvent(LogEventType.Trace, 
                    0, 
                    "PasswordTask>Start. No password support. Skip.");
                _Result = TaskResult.Finished;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // This segment matches the offsets read in PasswordTaskGroupFinished: start 184 and
            // length 36, so it ends at 219.
            _ReadTask = DeviceEntity.CreateTask(_DeviceId, ITaskType.Out, new Mem(new DataSegment(184, 36, null)));
            _ReadTask.Update += new TaskUpdateEventHandler(this.PasswordTaskGroupFinished);

            Log.Logger.LogEvent(LogEventType.Trace, 0, "PasswordTask>Start. Get password information from device.");
            _ReadTask.Start(null, _Cancel);
            _Result = TaskResult.InProgress;
        }
    }
}
