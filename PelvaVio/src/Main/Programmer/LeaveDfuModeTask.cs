/*
 * Waits for a device to report Ready or NoConfig after it leaves DFU mode, and maps the outcome to
 * a task result. Start hands CheckTimer a status predicate, the values 1000 and WAIT_DFU_DELAY,
 * and the cancellation token. A continuation on the UI scheduler then maps the Task<bool> it
 * returns: cancelled gives TaskCancelled, true gives Finished, and false gives DeviceInConfigMode.
 * Listeners are told that the task finished through a post to the UI context, not by a direct
 * call.
 */
using PelvaVio.Main.Entity;
using ZenteVel.Logging;
using ZenteVel.Utility;
using ZenteVel.Tasks;
using System.Threading;
using ZenteVel.Devices;
using System.Threading.Tasks;
using ZenteVel;

namespace PelvaVio.Main.Programmer
{
    public class LeaveDfuModeTask : TaskBase
    {
        /// <summary>
        /// Passed to CheckTimer as its second argument, next to the 1000 that is passed first.
        /// </summary>
        private const int WAIT_DFU_DELAY = 120000;
        private DeviceIdent _DeviceId;

        public LeaveDfuModeTask(DeviceIdent DeviceId)
        {
            _DeviceId = DeviceId;
        }

        /// <summary>
        /// This kicks off the checking for DFU mode to exit.
        /// </summary>
        /// <param name="Token"></param>
        public override void Start(ITask Source, CancellationToken Token)
        {
            // A token that is already cancelled ends the task here, before any timer is made, and
            // Finished is raised at once on the calling thread rather than posted.
            if (Token.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = (int)DataReturnError.TaskCancelled;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            //Start State Machine. IE Call Check Timer, wait for callback.
            _Result = TaskResult.InProgress;
            // The device counts as having left DFU mode in either the Ready or the NoConfig state.
            // The status is read once for each comparison.
            ZenteVel.Utility.CheckTimer tmrCheck = new ZenteVel.Utility.CheckTimer(1000,
                WAIT_DFU_DELAY,
                () => (DeviceEntity.GetStatus(_DeviceId) == DeviceStatus.Ready || DeviceEntity.GetStatus(_DeviceId) == DeviceStatus.NoConfig));

            // The continuation runs on UiContext.CurrentSch, so _Result and _Error are set on the
            // UI scheduler before the Finished update is posted.
            tmrCheck.Start(Token).ContinueWith((Task<bool> prevTask) =>
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "LeaveDfuModeTask>Start: CheckTimer task finished.");
                // Using tmrCheck here keeps the timer object reachable until its task completes,
                // because Start has already returned and holds no reference to it.
                System.GC.KeepAlive(tmrCheck);

                // IsCanceled must be checked before prevTask.Result, because reading Result on a
                // cancelled task throws.
                if (prevTask.IsCanceled) //User Cancelled.
                {
                    _Result = TaskResult.Error;
                    _Error = (int)DataReturnError.TaskCancelled;
                    Log.Logger.LogEvent(LogEventType.Trace, 0, "LeaveDfuModeTask>Start: Task has been cancelled.");
                }
                else if (prevTask.Result) //Success.
                {
                    _Result = TaskResult.Finished;
                    Log.Logger.LogEvent(LogEventType.Trace, 0, "LeaveDfuModeTask>Start: Device is now in HID mode.");
                }
                else //Failure.
                {
                    // A false result means the predicate never became true during the check. It is
                    // reported as DeviceInConfigMode, not as a timeout code.
                    _Result = TaskResult.Error;
                    _Error = (int)DataReturnError.DeviceInConfigMode;
                    Log.Logger.LogEvent(LogEventType.Error, 0, "LeaveDfuModeTask>Start: Device did not go back into HID mode.");
                }

                Log.Logger.LogEvent(LogEventType.Trace, 0, "LeaveDfuModeTask>Start: Notify TaskGroup. Exit.");
                // Posting defers the Finished notification, so listeners run after this
                // continuation has returned.
                UiContext.CurrentContext.Post(_ => OnUpdate(TaskUpdateType.Finished), null);
            }, UiContext.CurrentSch);
        }
    }
}
