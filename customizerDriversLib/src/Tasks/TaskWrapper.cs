/*
 * Prepares and sends one command, first bringing the device into the mode the command needs. An
 * ASCII command sent while in CBOR mode is preceded by an IDN command, and a CBOR command sent
 * while in ASCII mode is preceded by a switch into CBOR mode. A CBOR command that takes a security
 * token also runs an access step first. If any of these steps fails, its error response is
 * returned and the command is not sent. The work is published and runs once, when Start connects
 * it.
 */
namespace customizerDriversLib.Tasks
{
    using Entry;
    using System;
    using Entry.Commands;
    using Entry.Commands.Ascii;
    using Protocol.Responses;
    using Protocol.Responses.Errors;
    using Responses;
    using Entry.DeviceConnect;
    using Security;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Reactive.Threading.Tasks;
    using System.Threading;

    public class TaskWrapper : IDeviceTask
    {
        private readonly ICmd _command;

        private readonly IProgress<DeviceTaskProgress> _progress;

        private readonly IDeviceLink _deviceLink;

        private readonly DeviceAccess _security;

        private readonly DeviceModeObservable _desiredDeviceMode;

        private readonly IScheduler _scheduler;

        /// <summary>
        /// Null skips the security access step.
        /// </summary>
        private readonly int? _accessLevel;

        private readonly int _password;

        /// <summary>
        /// Checked once at the start and passed to every call on the device link.
        /// </summary>
        private CancellationToken _cancel;

        private IConnectableObservable<IResponse> _obs;

        public TaskWrapper(
                    IDeviceLink deviceLink,
                    ICmd command,
                    int? accessLevel,
                    int password,
                    IProgress<DeviceTaskProgress> progress,
                    DeviceModeObservable desiredDeviceMode,
                    DeviceAccess security,
                    IScheduler scheduler,
                    CancellationToken cancel)
        {
            this._deviceLink = deviceLink;
            this._command = command;
            this._accessLevel = accessLevel;
            this._password = password;
            this._progress = progress;
            this._desiredDeviceMode = desiredDeviceMode;
            this._security = security;
            this._scheduler = scheduler;
            this._cancel = cancel;
            this.CreateObs();
        }

        private void CreateObs()
        {
            this._obs = Observable
                .FromAsync(async () =>
                    {
                        IResponse response = null;
                        if (this._cancel.IsCancellationRequested)
                        {
                            response = new UserCanceledErrResp();
                        }
                        else
                        {
                            var sendCommand = true;
                            // Modes replays the latest mode, or the initial one, so this blocking
                            // read returns at once.
                            var currentDeviceMode = this._desiredDeviceMode.Modes.FirstAsync().Wait();
                            if (this._command.Mode == DeviceMode.ASCII && currentDeviceMode == DeviceMode.CBOR)
                            {
                                // The new mode is recorded before the IDN command goes out, so it
                                // stands even if that command fails.
                                this._desiredDeviceMode.ChangeMode(DeviceMode.ASCII);

                                // We need to make sure we start a buffer of data
                                if (!(this._command is IdnAsciiCmd))
                                {
                                    // An IDN command is sent to confirm the device is present,
                                    // unless the command is itself IDN.
                                    response = await this._deviceLink.ExecuteCommand(new IdnAsciiCmd(), this._cancel);
                                    if (response.Error != ResponseError.NoError)
                                    {  // Did not send IDN, cannot ensure device is present, throw error
                                        sendCommand = false;
                                    }
                                }
                            }
                            else if (this._command.Mode == DeviceMode.CBOR && currentDeviceMode == DeviceMode.ASCII)
                            {
                                // A failed switch into CBOR mode leaves the recorded mode as CBOR
                                // and returns that failure response.
                                this._desiredDeviceMode.ChangeMode(DeviceMode.CBOR);

                                response = await this._deviceLink.ExecuteCommand(new EnterCborAsciiCmd(), this._cancel);
                                if (response.Error != ResponseError.NoError)
                                {  // Did not send to CBOR mode, cannot ensure device is in CBOR mode, throw error
                                    sendCommand = false;
                                }
                            }
                            else
                            {
                                // The modes already match here; the mode is still written, so the
                                // shared stream emits again. Any command whose Mode is not ASCII
                                // records CBOR.
                                if (this._command.Mode == DeviceMode.ASCII)
                                {
                                    this._desiredDeviceMode.ChangeMode(DeviceMode.ASCII);
                                }
                                else
                                {
                                    this._desiredDeviceMode.ChangeMode(DeviceMode.CBOR);
                                }
                            }

                            // Runs only if the earlier steps succeeded, an access level was given
                            // and the command is CBOR.
                            if (sendCommand && this._accessLevel.HasValue && this._command.Mode == DeviceMode.CBOR)
                            {
                                if (this._command is ISecurityTokenReceiver sectok)
                                {
                                    // Starts the access task and awaits its single response before
                                    // the command may go out.
                                    response = await this._security.AccessTask(this._password, this._accessLevel, null, this._deviceLink, this._cancel).Start().ToTask();
                                    if (response.Error != ResponseError.NoError)
                                    {  // Did not send Right Access level, cannot allow command to go through, throw error
                                        sendCommand = false;
                                    }
                                    else
                                    {
                                        // Only after the access step succeeds does the command get
                                        // the security object.
                                        sectok.UpdateSecurity(this._security);
                                    }
                                }
                            }

                            if (sendCommand)
                            {
                                // On success the returned response is the command's own; otherwise
                                // it is the failed step's response.
                                response = await this._deviceLink.ExecuteCommand(this._command, this._cancel);
                            }
                        }

                        return response;
                    }, this._scheduler)
    .Publish();
        }

        public IObservable<IResponse> GetObservable()
        {
            return this._obs;
        }

        public IObservable<IResponse> Start()
        {
            this._obs.Connect();
            return this._obs;
        }
    }
}
