/*
 * A task that waits for the UI context to be ready and then finishes on that context. Start
 * records the token and marks the task in progress, and a CheckTimer is given a condition on
 * UiContext.IsInit. The timer's continuation posts MethodToContinue to UiContext.CurrentContext,
 * which maps the outcome to a result and raises Finished.
 */
using ZenteVel.Tasks;
using System.Threading;
using ZenteVel.Utility;
using ZenteVel.Logging;
using ZenteVel.GeneralUtilities;

namespace ZenteVel.GUI.SyncContext
{
    public class WaitForUiContextInitTask : TaskBase
    {
        private void StartTask()
        {

            CheckTimer checkTimer = new CheckTimer(250, 10000, () => { return UiContext.IsInit; });
            // The continuation runs on the default scheduler, and the result handling is then
            // posted to the UI context rather than run inline.
            checkTimer.Start(_Cancel).ContinueWith((prevTask) =>
            {
                UiContext.CurrentContext.Post(delegate{
                    MethodToContinue(prevTask);
                }, null);
            }, System.Threading.Tasks.TaskScheduler.Default);
        }

        private void MethodToContinue(System.Threading.Tasks.Task<bool> PrevTask)
        {
            // Cancellation maps to UserCancelled, a true result maps to Finished, and false maps
            // to error 100.
            if (PrevTask.IsCanceled)
            {
                this._Result = TaskResult.Error;
                this._Error = KnownError.UserCancelled;
                Log.Logger.LogEvent(LogEventType.Information, 0, "WaitForUiContextInitTask>StartTask: User canceled.");
            }
            else if (PrevTask.Result)
            {
                this._Result = TaskResult.Finished;
                Log.Logger.LogEvent(LogEventType.Information, 0, "WaitForUiContextInitTask>StartTask: Sync obtained.");
            }
            else
            {
                this._Result = TaskResult.Error;
                this._Error = 100;
                Log.Logger.LogEvent(LogEventType.Error, 0, "WaitForUiContextInitTask>StartTask: Sync not obtained.");
            }

            OnUpdate(Tasks.TaskUpdateType.Finished);
        }

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, "WaitForUiContextInitTask>Start: Start.");

            this._Cancel = Token;
            this._Result = TaskResult.InProgress;
            StartTask();
        }
    }
}
