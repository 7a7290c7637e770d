/*
 * Discovers USB devices through a Win32 device factory and keeps two replayed snapshot lists: one
 * of devices that have an IBuffer and a configured product id, and one of DFU devices. Each
 * buffered device gets a CBorProt protocol stack and a Device when it appears, and its event
 * stream is queued in a channel that feeds DeviceStatusObs. Commands, links, metadata and
 * termination look devices up by id in the latest snapshot. One StCubeProgHi instance serves both
 * DfuReader and every DeviceProgrammer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using customizerDriversLib.Buffer;
using customizerDriversLib.Dfu;
using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Entry.Devices.Dfu;
using customizerDriversLib.Entry.Devices.Services;
using customizerDriversLib.Entry.DeviceConnect;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Interop.Stm32CubeProgrammer;
using customizerDriversLib.Interop.Windows;
using customizerDriversLib.Interop.Windows.Devices.ComPort;
using customizerDriversLib.Interop.Windows.Devices.Dfu;
using customizerDriversLib.Protocol;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Responses;
using customizerDriversLib.Tasks;

namespace customizerDriversLib.Entry
{
    public class DriverMain: IDisposable
    {
        private readonly DeviceConfig _deviceConfig;
        private readonly DeviceFactoryWin32 _factory;
        private readonly IObservable<ICollection<Device>> _devObs;
        private readonly IObservable<ICollection<DfuDevice>> _dfuObs;
        /// <summary>
        /// Unbounded, so TryWrite in DeviceUpdate has no capacity limit to hit, and streams written
        /// before anyone subscribes to DeviceStatusObs wait here.
        /// </summary>
        private readonly Channel<IObservable<DeviceEvent>> _channel;
        private readonly StCubeProgHi _stCubeProg;

        private bool _disposed;

        /// <summary>
        /// Replay keeps every stream read from the channel, so a late subscriber still merges the
        /// streams of devices found before it. AutoConnect starts the reading loop at the first
        /// subscription.
        /// </summary>
        private readonly IObservable<IObservable<DeviceEvent>> _devicesEventObservable;

        public DriverMain(DeviceConfig config)
        {
            _deviceConfig = config ?? throw new ArgumentNullException(nameof(config));
            _factory = new DeviceFactoryWin32(config);

            var comPortFactory = new ComPortBufferWin32();

            foreach (var productId in config.ProductIds)
            {
                // Each configured id is passed twice, and _devObs later keeps only devices whose
                // SearchId is among these ids.
                comPortFactory.AddFilter(productId, 9877, productId);
            }
            _factory.AddDeviceFactory(comPortFactory);

            var dfuFactory = new DfuDeviceHwFactory();

            dfuFactory.AddFilter("dfu1", 1155, 57105);
            dfuFactory.AddFilter("dfu2", 9877, 57105);

            _factory.AddDeviceFactory(dfuFactory);

            // Each accepted device gets its protocol stack built at once, but its buffer is
            // connected only 200 ms later on the delay's scheduler. Each new device gives a new
            // list, so a list handed out is never changed under its reader; Prepend plus Replay(1)
            // means a list, empty at first, is always available to GetDevices.
            _devObs = _factory.DeviceObservable
                .Where(r => r.IsSupported(typeof(IBuffer)) && _deviceConfig.ProductIds.Contains((int)r.SearchId))
                .Select(r => DeviceUpdate(r))
                .Delay(TimeSpan.FromMilliseconds(200))
                .Do(r => r.inBuf.Connect())
                .Select(r => r.Device)
                .Scan(new List<Device>(), (acc, dev) =>
                {
                    acc = new List<Device>(acc);
                    acc.Add(dev);
                    return acc;
                })
                .Prepend(new List<Device>())
                .Replay(1);

            ((IConnectableObservable<ICollection<Device>>)_devObs).Connect();

            // There is no delay or connect step here, so a DfuDevice enters the list as soon as
            // the factory reports it.
            _dfuObs = _factory.DeviceObservable
                .Where(r => r.IsSupported(typeof(DfuDevice)))
                .Select(r => r.GetService<DfuDevice>())
                .Scan(new List<DfuDevice>(), (acc, dev) =>
                {
                    acc = new List<DfuDevice>(acc);
                    acc.Add(dev);
                    return acc;
                })
                .Prepend(new List<DfuDevice>())
                .Replay(1);

            ((IConnectableObservable<ICollection<DfuDevice>>)_dfuObs).Connect();

            // Called after both pipelines are connected, so they are subscribed before any device
            // is reported.
            _factory.Start();

            _stCubeProg = new StCubeProgHi(new StCubeProg());
            
            _channel = Channel.CreateUnbounded<IObservable<DeviceEvent>>();

            _devicesEventObservable = Observable.Create<IObservable<DeviceEvent>>(async (subject, token) =>
            {
                while (true)
                {
                    var obs = await _channel.Reader.ReadAsync(token);
                    subject.OnNext(obs);
                }
            }).Replay().AutoConnect();
        }

        public IObservable<DeviceEvent> DeviceStatusObs => Observable.Merge(_devicesEventObservable);

        /// <summary>
        /// Lazily enumerated, so the snapshot is read when enumeration starts, not when this method
        /// is called.
        /// </summary>
        public IEnumerable<IDeviceInfo> GetAllInfoForDevices()
        {
            foreach (var d in GetDevices())
            {
                yield return d.GetDeviceInfo();
            }
        }

        /// <summary>
        /// Returns null when no device in the snapshot has that id; if several share it, the first
        /// one discovered wins.
        /// </summary>
        public IMetadataProvider? GetDeviceMetadata(int deviceId)
        {
            IMetadataProvider? res = null;
            var dev = GetDevices().Where(r => r.GetDeviceInfo().DeviceId == deviceId).FirstOrDefault();

            if (dev != null)
            {
                res = dev.GetMetadata();
            }

            return res;
        }

        /// <summary>
        /// Runs before the 200 ms delay, so the protocol stack and the event stream exist before
        /// the buffer is connected. The DeviceModeObservable starts in ASCII mode and is shared by
        /// the CBorProt and the Device.
        /// </summary>
        private (IBuffer inBuf, Device Device) DeviceUpdate(IDeviceServices deviceChange)
        {
            var inBuf = deviceChange.GetService<IBuffer>();
            var conInput = new DeviceModeObservable(DeviceMode.ASCII);
            var cborProt = new CBorProt(conInput.Modes, Scheduler.Default);
            var respObs = cborProt.Start(inBuf);
            var device = new Device(inBuf, respObs, conInput, _deviceConfig, Scheduler.Default);

            _channel.Writer.TryWrite(device.EventObservable);
            return (inBuf, device);
        }


        public IDeviceLink GetLink(int deviceId, int? accessLevel, int password)
        {
            return new DeviceLink(deviceId, accessLevel, password, this);
        }

        /// <summary>
        /// Same as the full overload, with no access level and password 0.
        /// </summary>
        public IDeviceLink GetLink(int deviceId)
        {
            return new DeviceLink(deviceId, null, 0, this);
        }

        /// <summary>
        /// Errors come back as completed tasks holding an error response, not as exceptions. An
        /// already cancelled token gives UserCanceledErrResp and is checked before the lookup; an
        /// unknown id gives DeviceDoesNotExistErrorResp.
        /// </summary>
        public Task<IResponse> ExecuteCommand(int deviceId, int? accessLevel, int password,
            ICmd command, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
                return Observable.Return(new UserCanceledErrResp() as IResponse).ToTask(Scheduler.Default);
            
            var dev = GetDevices().Where(r => r.GetDeviceInfo().DeviceId == deviceId).FirstOrDefault();

            if (dev == null)
                return Observable.Return(new DeviceDoesNotExistErrorResp() as IResponse).ToTask(Scheduler.Default);

            return dev.ExecuteCommand(accessLevel, password, command, cancelToken);
        }

        /// <summary>
        /// Affects only devices in the current snapshot; devices that appear later are not told.
        /// </summary>
        public void Terminate()
        {
            var devices = GetDevices();

            foreach (var d in devices)
            {
                d.ConnectionUpdate(new TerminatedConnectionResp());
            }
        }


        public DeviceProgrammer GetProgrammer(IDeviceLink deviceLink)
        {
            return new DeviceProgrammer(deviceLink, _stCubeProg, Scheduler.Default);
        }

        public IDfuHexReader DfuReader => _stCubeProg;


        /// <summary>
        /// Replay(1) hands FirstAsync the newest list, and Prepend makes one exist from
        /// construction. If none arrives within 10 ms the method returns an empty list rather than
        /// blocking longer, so callers see no devices.
        /// </summary>
        private ICollection<Device> GetDevices()
        {
            var task = _devObs.FirstAsync().ToTask();

            if (!task.Wait(10))
            {
                return new List<Device>();
            }

            return task.Result;
        }

        /// <summary>
        /// Same bounded 10 ms read as GetDevices, done on the DFU snapshot.
        /// </summary>
        public ICollection<DfuDevice> GetDfuDevices()
        {
            var task = _dfuObs.FirstAsync().ToTask();

            if (!task.Wait(10))
            {
                return new List<DfuDevice>();
            }

            return task.Result;
        }
        
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the device factory; _disposed makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                if (disposing)
                {
                    _factory.Dispose();
                }
                
            }
        }
    }
}
