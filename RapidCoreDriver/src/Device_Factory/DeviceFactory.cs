using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using customizerDriversLib.Interop.Windows.Win32;
using RapidCoreDriver.AddRemove_Detection;
using RapidCoreDriver.Device;
using RapidCoreDriver.Device.Dfu;
using RapidCoreDriver.Device.FtdiUsb;
using RapidCoreDriver.Main.Entry_Point;
using RapidCoreDriver.Main.Logging;
using ZenteVel.Logging;

namespace RapidCoreDriver.Device_Factory
{
    /// <summary>
    /// Keeps the list of units: those present at Start, then arrivals and removals. It is the one
    /// creator of the devices (a GSC400 for a D2XX interface path, a DfuUsbDevice for a DFU one)
    /// and of UsbDetection, which runs on Windows only. Each device is known by its DeviceId;
    /// requests go to the device their Device names. The devices' added/updated/removed events
    /// and the requests' results and progress go on to the subscriber.
    /// </summary>
    public class DeviceFactory : IDeviceHasUpdate
    {
        readonly IDeviceHasUpdate _Subscriber;
        readonly Dictionary<int, UsbDevice> _Devices = new Dictionary<int, UsbDevice>();
        readonly object _Lock = new object();
        int _LastId;
        UsbDetection _Detection;

        public DeviceFactory(IDeviceHasUpdate Subscriber)
        {
            _Subscriber = Subscriber;
        }

        /// <summary>
        /// Starts the arrival and removal watch (on Windows), then adds the units FTDI's D2XX
        /// library lists now.
        /// </summary>
        public void Start()
        {
            if (OperatingSystem.IsWindows())
            {
                _Detection = new UsbDetection(new[] { DeviceInterfaceGuids.FtdiD2xx, DeviceInterfaceGuids.DFU, DeviceInterfaceGuids.DfuCubeProg }, OnDeviceDetect);
            }

            foreach (string path in FtdiD2xxQuery.DevicePaths())
            {
                UsbDevice device = Create(path);
                if (device != null)
                {
                    device.UsbAddedExisted();
                }
            }
        }

        /// <summary>
        /// Ends the watch and terminates every device.
        /// </summary>
        public void Stop()
        {
            if (_Detection != null)
            {
                _Detection.Stop();
            }
            _Detection = null;

            List<UsbDevice> devices;
            lock (_Lock)
            {
                devices = _Devices.Values.ToList();
                _Devices.Clear();
            }
            foreach (UsbDevice device in devices)
            {
                device.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.Removed;
                device.Terminate();
            }
        }

        /// <summary>
        /// A device interface arrived or was removed: the handler UsbDetection calls. An arrival
        /// of a path already known, or of another interface, is ignored.
        /// </summary>
        public void OnDeviceDetect(bool DeviceArrived, string DevicePath)
        {
            if (DeviceArrived)
            {
                UsbDevice device = Create(DevicePath);
                if (device != null)
                {
                    device.UsbAdded();
                }
                return;
            }

            UsbDevice removed;
            lock (_Lock)
            {
                removed = _Devices.Values.FirstOrDefault(d => IsPath(d.DeviceInfo.DevicePath, DevicePath));
                if (removed != null)
                {
                    _Devices.Remove(removed.DeviceId);
                }
            }
            if (removed != null)
            {
                removed.UsbRemoved();
                removed.Terminate();
            }
        }

        /// <summary>
        /// Queues the request on the GSC400 its Device names; false when there is none. The
        /// result comes through the subscriber's MessageUpdate.
        /// </summary>
        public bool SendMsg(DataRequest Request, CancellationToken CancelToken)
        {
            GSC400FtdiUsbDevice device;
            lock (_Lock)
            {
                UsbDevice found;
                _Devices.TryGetValue(Request.Device, out found);
                device = found as GSC400FtdiUsbDevice;
            }
            if (device == null)
            {
                return false;
            }

            device.SendMsg(Request, CancelToken);
            return true;
        }


        /// <summary>
        /// Null when no device has this id (never had, or removed).
        /// </summary>
        public sDeviceInfo GetDeviceInfo(int DeviceId)
        {
            lock (_Lock)
            {
                UsbDevice device;
                return _Devices.TryGetValue(DeviceId, out device) ? device.DeviceInfo : null;
            }
        }

        void IDeviceHasUpdate.MessageUpdate(int DeviceId, DataRequest Request, MessageUpdateType UpdateType)
        {
            _Subscriber.MessageUpdate(DeviceId, Request, UpdateType);
        }

        void IDeviceHasUpdate.ProgressUpdate(int DeviceId, DataRequest Request, int Progress)
        {
            _Subscriber.ProgressUpdate(DeviceId, Request, Progress);
        }

        void IDeviceHasUpdate.DeviceInfoUpdate(int DeviceId, DevEvtStatus Status)
        {
            RcDLog.Logger.LogEvent(LogEventType.Verbose, 0, "DeviceFactory>DeviceInfoUpdate: Device {0} {1}.", DeviceId, Status);
            _Subscriber.DeviceInfoUpdate(DeviceId, Status);
        }

        UsbDevice Create(string DevicePath)
        {
            lock (_Lock)
            {
                if (_Devices.Values.Any(d => IsPath(d.DeviceInfo.DevicePath, DevicePath)))
                {
                    return null;
                }

                sDeviceInfo info = new sDeviceInfo();
                info.DeviceId = ++_LastId;
                info.DevicePath = DevicePath;

                UsbDevice device;
                if (IsInterface(DevicePath, DeviceInterfaceGuids.FtdiD2xx))
                {
                    device = new GSC400FtdiUsbDevice(info, this);
                }
                else if (IsInterface(DevicePath, DeviceInterfaceGuids.DFU) || IsInterface(DevicePath, DeviceInterfaceGuids.DfuCubeProg))
                {
                    device = new DfuUsbDevice(info);
                }
                else
                {
                    return null;
                }

                _Devices.Add(info.DeviceId, device);
                return device;
            }
        }

        static bool IsInterface(string DevicePath, Guid InterfaceGuid)
        {
            return DevicePath.EndsWith(InterfaceGuid.ToString("B"), StringComparison.OrdinalIgnoreCase);
        }

        static bool IsPath(string A, string B)
        {
            return string.Equals(A, B, StringComparison.OrdinalIgnoreCase);
        }
    }
}
