/*
 * Runs one command as a series of write-and-wait exchanges over a buffer. The work is wrapped as a
 * published observable, so it runs once, only when Start connects it, and every subscriber gets
 * the same single result. Each exchange waits for one reply or times out after the configured
 * interval. Each reply is handed back to the command, and the command's final result is emitted.
 */
namespace customizerDriversLib.Tasks
{
    using System;
    using Entry.Commands;
    using Protocol.Responses;
    using Protocol.Responses.Errors;
    using Responses;
    using Security;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Reactive.Threading.Tasks;
    using System.Threading;
    using System.Threading.Tasks;
    using Buffer;
    using Entry;

    public class DeviceTask : IDeviceTask
    {
        private readonly IBuffer _buffer;

        private readonly CancellationToken _cancelToken;

        private readonly IProgress<DeviceTaskProgress> _progress;

        private readonly IObservable<IResponse> _deviceResponseObservable;

        private readonly DeviceModeObservable _desiredDeviceMode;

        private readonly ICmd _cmd;

        private readonly IScheduler _scheduler;

        private readonly Func<bool> _isConnected;

        private readonly DeviceConfig _config;

        /// <summary>
        /// Built in the constructor so that GetObservable can be subscribed to before Start
        /// triggers the work.
        /// </summary>
        private IConnectableObservable<IResponse> _obs;

        public DeviceTask(
            ICmd command,
            IBuffer buffer,
            IProgress<DeviceTaskProgress> progress,
            IObservable<IResponse> deviceResponseObservable,
            DeviceModeObservable desiredDeviceMode,
            DeviceConfig config,
            IScheduler timeoutScheduler,
            Func<bool> isConnected,
            CancellationToken cancel)
        {
            this._cmd = command;
            this._buffer = buffer;
            this._progress = progress;
            this._deviceResponseObservable = deviceResponseObservable;
            this._desiredDeviceMode = desiredDeviceMode;
            this._config = config;
            this._scheduler = timeoutScheduler;
            this._isConnected = isConnected;
            this._cancelToken = cancel;
            this.CreateObs();
        }

        public IObservable<IResponse> GetObservable()
        {
            return this._obs;
        }

        public IObservable<IResponse> Start()
        {
            // Connecting is what runs the async body; subscribers attached earlier through
            // GetObservable receive its result.
            this._obs.Connect();
            return this._obs;
        }

        private void CreateObs()
        {
            this._obs = Observable
                .FromAsync(async () =>
                    {
                        this._progress?.Report(DeviceTaskProgress.Started);

                        // Cancellation and connection are checked only once, before any exchange;
                        // neither is looked at again between exchanges.
                        if (this._cancelToken.IsCancellationRequested)
                        {
                            return new UserCanceledErrResp();
                        }

                        if (!this._isConnected())
                        {
                            return new DeviceNotPresentErrorResp();
                        }

                        var exchanges = this._cmd.Execute(this._deviceResponseObservable);

                        foreach (var exchange in exchanges)
                        {
                            var buffer = exchange.cmdData;
                            // Buffer with count 1 closes the first window on the first reply or
                            // after ReplyTimeout milliseconds. An empty window becomes a
                            // TimeoutResp, so a silent device yields a timeout response and not an
                            // exception. The reply task is created before the write so that a fast
                            // reply is not missed.
                            var replyObservable = exchange.response
                                .Buffer(TimeSpan.FromMilliseconds(this._config.ReplyTimeout), 1, this._scheduler)
                                .Select(result =>
                                    {
                                        if (result.Count == 1)
                                        {
                                            return result[0];
                                        }

                                        return new TimeoutResp();
                                    })
                                .FirstOrDefaultAsync()
                                .ToTask(this._scheduler);

                            this._buffer.WriteAsync(buffer);
                            this._progress?.Report(DeviceTaskProgress.CommandSentToDevice);

                            var response = await replyObservable.ConfigureAwait(false);

                            // Each reply goes back to the command, which builds the value that
                            // GetResult returns after the loop.
                            this._cmd.SetResponse(response);
                            // Records the switch in the shared mode stream so that later tasks see
                            // the device as being in CBOR mode.
                            if (response is EnterCborModeResp)
                            {
                                this._desiredDeviceMode.ChangeMode(DeviceMode.CBOR);
                            }

                            this._progress?.Report(DeviceTaskProgress.DeviceResponseRecieved);
                        }

                        return this._cmd.GetResult();
                    }, this._scheduler)
                .Publish();
        }
    }
}
