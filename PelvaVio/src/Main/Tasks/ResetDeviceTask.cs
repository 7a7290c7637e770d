/*
 * Sends a reset command to one device through a device task, and takes that task's outcome as its
 * own. Start checks the token, creates a Reset task for the stored device, subscribes
 * ResetDeviceFinished to its updates and starts it. The handler then sets this task's result and
 * raises its own Finished update. If the token is already cancelled, the task ends at once with
 * TaskCancelled and no device task is created.
 */
using PelvaVio.Main.Entity;
using ZenteVel;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using System.Threading;

namespace PelvaVio.Main.Tasks
{
    /// <summary>
    /// Sends a reset command to one device and reports Finished, or ResetDeviceError, when the device
    /// task finishes.
    /// </summary>
    class ResetDeviceTask : TaskBase
    {
        private DeviceIdent _DeviceId;
        /// <summary>
        /// Holds the device task whose Update event completes this task. It is set only by Start.
        /// </summary>
        private ITask _DeviceEntityTask;

        public ResetDeviceTask(DeviceIdent DeviceId)
        {
            _DeviceId = DeviceId;
        }

        private void ResetDeviceFinished(object sender, TaskUpdateEventArgs e)
        {
            // Progress updates from the device task are logged and ignored; only Finished
            // completes this task.
            if (e.Reason != TaskUpdateType.Finished)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "ResetDeviceTask>ResetDeviceFinished: Not finished.");
                return;
            }

            // Any device task status other than Error counts as success. Any error the device task
            // reports is replaced here by ResetDeviceError.
            if (((ITask)sender).TaskStatus() == TaskResult.Error)
            {
                _Error = (int)DataReturnError.ResetDeviceError;
                Log.Logger.LogEvent(LogEventType.Trace, 0, "ResetDeviceTask>ResetDeviceFinished: Error: {0}.", _Error);
                _Result = TaskResult.Error;
            }
            else
            {
                _Result = TaskResult.Finished;
                Log.Logger.LogEvent(LogEventType.Trace, 0, "ResetDeviceTask>ResetDeviceFinished: Success.");
            }

            // Raised for both outcomes, after _Result and _Error are set, so both are final when
            // listeners are notified.
            OnUpdate(TaskUpdateType.Finished);
        }

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "ResetDeviceTask>Start: Entered.");

            _Cancel = Token;

            if (_Cancel.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = (int)DataReturnError.TaskCancelled;
                Log.Logger.LogEvent(LogEventType.Trace, 0, "ResetDeviceTask>Start: Canceled.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            Log.Logger.LogEvent(LogEventType.Trace, 0, "ResetDeviceTask>Start: Send command to reset device.");
            // The result stays InProgress until ResetDeviceFinished handles the device task's Finished
            // update.
            _DeviceEntityTask = DeviceEntity.CreateTask(_DeviceId, ITaskType.Reset, null);
            _DeviceEntityTask.Update += new TaskUpdateEventHandler(this.ResetDeviceFinished);
            // The caller's token is passed on to the device task, and the source is null.
            _DeviceEntityTask.Start(null, _Cancel);
            _Result = TaskResult.InProgress;
        }
    }
}
