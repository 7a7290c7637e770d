/*
 * Waits until exactly one device in a filtered DeviceCollection is selectable, then records it as
 * the device to upgrade. Three things can trigger a check: collection Update events, a one-shot
 * timer, and token cancellation. The timer and cancel callbacks only post to the UI context, so
 * the completion logic runs there too. Each path first checks that _Result is still InProgress, so
 * only the first completion counts. On success _Before, _BeforeVer and _After are filled in place.
 * On any completion the timer and the collection are disposed.
 */
using customizerLib;
using PelvaVio.GUI.Manager;
using static PelvaVio.GUI.Manager.DeviceView;
using PelvaVio.Main.Entity;
using ZenteVel;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using System.Threading;

namespace PelvaVio.Main.Tasks
{
    public class WaitForDevicesToAppearTask : TaskBase
    {
        private readonly DeviceCollectionFilter _Dcf;
        private DeviceCollection _AvailableDevices;
        /// <summary>
        /// Created empty in the constructor and changed in place, so references taken from the
        /// properties before completion see the final values.
        /// </summary>
        private readonly DeviceIdent _Before;
        private readonly CVersion _BeforeVer;
        private readonly DeviceIdent _After;
        private readonly bool _NeedsConfig;
        private Timer _TimeoutTimer;

        public WaitForDevicesToAppearTask(DeviceCollectionFilter Filter, string FirmwareDeviceKey, bool NeedsConfig)
        {
            _Dcf = Filter;
            _Before = new DeviceIdent();
            _BeforeVer = new CVersion();
            // A FirmwareDeviceKey of null means the detected device's own key is reused as the
            // after key.
            _After = new DeviceIdent()
            {
                Key = FirmwareDeviceKey
            };
            _NeedsConfig = NeedsConfig;
        }

        public DeviceIdent DeviceToUpgrade
        {
            get
            {
                return _Before;
            }
        }

        public CVersion DeviceToUgradeVersion
        {
            get
            {
                return _BeforeVer;
            }
        }

        public DeviceIdent DeviceAfterUpgrade
        {
            get
            {
                return _After;
            }
        }

        private void AvailableDevices_Update(object sender, DeviceViewUpdateEventArgs e)
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>_AvailableDevices_Update: Started.");
            // Passes TimedOut as false, so a count other than one just keeps waiting for more
            // events or the timer.
            Callback(false);
        }

        private void TimeOutTimer_Callback(object stateInfo)
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>TimeOutTimer_Callback: Started.");
            // System.Threading.Timer fires on a thread-pool thread, so the check is posted to the
            // UI context.
            UiContext.CurrentContext.Post(_ => Callback(true), null);
        }

        private void Callback(bool TimedOut)
        {
            if (_Result != TaskResult.InProgress)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>Callback: Task already complete. Exit.");
                return;
            }

            // Exactly one ready device counts as success. With two ready devices the task keeps
            // waiting, and at timeout it fails with MultipleCdsValid. With none, it fails with
            // NoValidCds.
            if (_AvailableDevices.GetNumOfReadyDevices() == 1)
            {
                DeviceIdent ready = _AvailableDevices.GetReadyDevices()[0];
                _Before.Key = ready.Key;
                _Before.SerialNumber = ready.SerialNumber;

                // The version is copied only when the entity reports one. Otherwise _BeforeVer
                // keeps its default value.
                CVersion readyVer = DeviceEntity.GetDeviceEntityInformation(_Before).DeviceFirmwareVersion;
                if (readyVer != null)
                {
                    _BeforeVer.Change(readyVer);
                }

                if (_After.Key == null)
                {
                    _After.Key = _Before.Key;
                }

                // The after serial always comes from the detected device. Only the key may differ,
                // through FirmwareDeviceKey.
                _After.SerialNumber = ready.SerialNumber;

                _Result = TaskResult.Finished;
                Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>Callback: One valid device detected.");
                OnUpdate(TaskUpdateType.Finished);
            }
            else if (TimedOut)
            {
                _Error = _AvailableDevices.GetNumOfReadyDevices() > 1 ? (int)DataReturnError.MultipleCdsValid : (int)DataReturnError.NoValidCds;

                _Result = TaskResult.Error;
                Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>Callback: Timeout.");
                OnUpdate(TaskUpdateType.Finished);
            }

            // Runs after either outcome, once listeners have been notified. A check with no result
            // leaves both resources alive.
            if(_Result != TaskResult.InProgress)
            {
                _TimeoutTimer.Dispose();
                _AvailableDevices.Dispose();
            }
        }

        private void Cancelled()
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>Cancelled: Started.");
            // A token registration callback runs on the thread that cancels, so the work is posted
            // to the UI context.
            UiContext.CurrentContext.Post(_ => CancelledCallback(), null);
        }

        private void CancelledCallback()
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>CancelledCallback: Started.");

            if (_Result != TaskResult.InProgress)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>CancelledCallback: Task already complete. Exit.");
                return;
            }

            _Result = TaskResult.Error;
            _Error = (int)DataReturnError.TaskCancelled;
            OnUpdate(TaskUpdateType.Finished);
            _TimeoutTimer.Dispose();
            _AvailableDevices.Dispose();
        }

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>Start: Started.");

            _Cancel = Token;

            if (_Cancel.IsCancellationRequested)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>Start: User Cancelled.");
                _Result = TaskResult.Error;
                _Error = (int)DataReturnError.TaskCancelled;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            Log.Logger.LogEvent(LogEventType.Trace, 0, "WaitForDevicesToAppearTask>Start: Begin.");

            // Registered before the collection and timer exist. The posted CancelledCallback
            // disposes both, and returns early if the task is no longer InProgress.
            _Cancel.Register(Cancelled);                                                    //We want to cancel.
            _AvailableDevices = new DeviceCollection(DeviceEntity.DeviceList, _Dcf);        //When a new device view is present.

            if (!_NeedsConfig)
            {
                // Without NeedsConfig, devices that have no configuration also count as
                // selectable.
                _AvailableDevices.DeviceSelAllowed = DeviceSelectionStates.Ready | DeviceSelectionStates.NoConfig;
            }
            else
            {
                _AvailableDevices.DeviceSelAllowed = DeviceSelectionStates.Ready;
            }

            _AvailableDevices.Update += AvailableDevices_Update;
            // Due in 10000 ms with an infinite period, so it fires once and forces the TimedOut
            // check.
            _TimeoutTimer = new Timer(TimeOutTimer_Callback, null, 10000, Timeout.Infinite);    //Or we hit our timeout.

            _Result = TaskResult.InProgress;
        }
    }
}
