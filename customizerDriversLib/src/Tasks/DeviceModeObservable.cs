namespace customizerDriversLib.Tasks
{
    using System;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Channels;

    /// <summary>
    /// Publishes the device mode: the initial mode first, then each mode passed to ChangeMode.
    /// </summary>
    public class DeviceModeObservable
    {
        private readonly DeviceMode _init;

        private readonly IObservable<DeviceMode> _deviceModeObservable;

        private readonly Channel<DeviceMode> _channel;

        public DeviceModeObservable(DeviceMode init)
        {
            this._init = init;
            this._channel = Channel.CreateUnbounded<DeviceMode>();
            // Replay(1) hands a new subscriber the latest mode at once, which the blocking
            // FirstAsync read in TaskWrapper relies on. AutoConnect keeps the one read loop running
            // after the first subscriber, so a mode changed while no one listens still reaches the
            // next reader.
            this._deviceModeObservable = Observable.Return(this._init)
                .Concat(Observable.Create<DeviceMode>(async (observer, cancellationToken) =>
                    {
                        while (!cancellationToken.IsCancellationRequested)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            var val = await this._channel.Reader
                                    .ReadAsync(CancellationToken.None)
                                    .ConfigureAwait(false);
                            observer.OnNext(val);
                        }

                        observer.OnCompleted();
                    }))
                .Replay(1)
                .AutoConnect();
        }

        public void ChangeMode(DeviceMode mode)
        {
            // The channel is unbounded and never completed, so this write succeeds without
            // blocking.
            this._channel.Writer.TryWrite(mode);
        }

        public IObservable<DeviceMode> Modes => this._deviceModeObservable;
    }
}
