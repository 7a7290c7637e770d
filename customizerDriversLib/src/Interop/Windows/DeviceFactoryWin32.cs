/*
 * Turns Windows device arrival and removal notifications into device service objects. WinDetect
 * callbacks go into a raw channel. That channel is replayed as an observable, debounced per device
 * path, and handed to every registered hardware factory together with the shared ID generator,
 * config and output channel. Factories write the IDeviceServices they create into a second
 * channel, which DeviceObservable publishes once Start connects it. Factories must be added before
 * Start, because the class GUIDs that WinDetect watches are collected from them at that moment.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Devices.Common;
using customizerDriversLib.Entry.Devices.Services;
using customizerDriversLib.Interop.Windows.Devices;
using customizerDriversLib.Interop.Windows.Win32;

namespace customizerDriversLib.Interop.Windows
{
    public class DeviceFactoryWin32 : IDisposable
    {
        private readonly DeviceConfig _config;
        private readonly List<IHardwareFactory> _factories;
        private WinDetect? _winDet;
        private bool _disposed;
        private readonly Channel<DeviceChange> _rawDeviceChannel;
        private readonly Channel<IDeviceServices> _deviceChannel;
        private readonly IObservable<DeviceChange> _msg;
        private readonly IUniqueIdGenerator<int> _deviceIdGenerator;
        private readonly IConnectableObservable<IDeviceServices> _devObs;

        public DeviceFactoryWin32(DeviceConfig config)
        {
            _config = config;
            _rawDeviceChannel = Channel.CreateUnbounded<DeviceChange>();
            _deviceChannel = Channel.CreateUnbounded<IDeviceServices>();
            _msg = CreateObs();

            _factories = new List<IHardwareFactory>();
            _deviceIdGenerator = new DeviceIdGenerator();

            // Publish makes this hot. Nothing is read from the output channel until Connect in
            // Start, so earlier items wait in the unbounded channel. Subscribers that attach after
            // Connect miss items already emitted.
            _devObs = Observable.Create<IDeviceServices>(async (subject, cancelToken) =>
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    var data = await _deviceChannel.Reader.ReadAsync(cancelToken);
                    subject.OnNext(data);
                }
            }).Publish();
        }

        public IObservable<IDeviceServices> DeviceObservable => _devObs;

        public void AddDeviceFactory(IHardwareFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }
            _factories.Add(factory);
            // Every factory receives the same debounced observable, ID generator and output
            // channel, so IDs come from one shared sequence.
            factory.Init(_msg, _deviceIdGenerator, _config, _deviceChannel);
        }

        public void Start()
        {
            _winDet = new WinDetect(GetClassGuids(), DeviceAddedRemoved);
            _winDet.Run();

            // Connect runs after WinDetect starts, so device services can flow to subscribers from
            // then on.
            _devObs.Connect();
        }

        private List<Guid> GetClassGuids()
        {
            var guids = new List<Guid>();
            foreach (var fac in _factories)
            {
                // Duplicate GUIDs are removed only within one factory's filters. The same GUID
                // offered by two factories appears twice.
                guids.AddRange(fac.Filters()
                    .Select(a => a.ClassGuid.ToString())
                    .Distinct()
                    .Select(a => new Guid(a)));
            }
            return guids;
        }

        private void DeviceAddedRemoved(DeviceChange device)
        {
            Console.WriteLine("---------------------------");
            Console.WriteLine($"Device added is {device.Type == DeviceChangeType.Added} with device path {device.DevicePath}");
            // On an unbounded channel TryWrite does not block the detection callback. The
            // debounced pipeline consumes the event later.
            _rawDeviceChannel.Writer.TryWrite(device);
        }

        private IObservable<DeviceChange> CreateObs()
        {
            var raw = Observable.Create<DeviceChange>(async (subject, cancelToken) =>
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    var data = await _rawDeviceChannel.Reader.ReadAsync(cancelToken);
                    subject.OnNext(data);

                }
            }).Publish();

            // Debounces per device path. Each event is delayed 2 seconds, then paired with the
            // latest event for that path and the time it arrived. The pair passes only if that
            // latest event is more than 1 second old. Example: events at 0s and 1.5s make the tick
            // at 2.0s see an event 0.5s old, so it is dropped. The tick at 3.5s sees it 2.0s old
            // and emits it. Repeats carrying the same Id are suppressed.
            IObservable<DeviceChange> final = raw.AsObservable().GroupBy(x => x.DevicePath)
                .SelectMany(r =>
                {
                    return r.Delay(TimeSpan.FromSeconds(2))
                        .Select(_ => DateTimeOffset.Now)
                        .WithLatestFrom(r.Select(sel => new { data = sel, time = DateTimeOffset.Now }))
                        .Where(fin => fin.Item1 - fin.Item2.time > TimeSpan.FromSeconds(1))
                        .Select(last => last.Item2.data)
                        .DistinctUntilChanged(dist => dist.Id)
                        .Do(_ =>
                        {
                        });
                });
            // Reading from the raw channel starts here, at construction, so events queued before
            // Start are consumed as soon as they arrive.
            raw.Connect();
            return final;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only WinDetect is released. The flag makes repeated Dispose calls do nothing.
                _disposed = true;
                if (disposing)
                {
                    _winDet?.Dispose();
                }

            }
        }
    }
}
