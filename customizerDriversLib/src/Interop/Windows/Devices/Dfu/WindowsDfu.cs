/*
 * Detects DFU-mode USB devices by vendor and product id and turns device-change events into
 * DfuDevice objects. DfuCubeUsbDeviceFinderWindows matches a device path by looking for hex VID_
 * and PID_ tokens in it, and it reports the interface GUID such devices are enumerated under.
 * DfuDeviceHwFactory follows the same flow as the serial-port factory: filters are tried on each
 * event, and the first Added event for a path creates and announces a DfuDevice under a generated
 * id. Later events for that path reuse the stored device and id, and connection info is passed to
 * that device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Channels;
using customizerDriversLib.Buffer;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Devices.Common;
using customizerDriversLib.Entry.Devices.Dfu;
using customizerDriversLib.Entry.Devices.Services;
using customizerDriversLib.Interop.Windows.Devices.Common;
using customizerDriversLib.Interop.Windows.Win32;
using customizerDriversLib.Protocol.Responses.Connections;

namespace customizerDriversLib.Interop.Windows.Devices.Dfu
{
    public class DfuCubeUsbDeviceFinderWindows : IUsbDeviceFinderWin
    {
        readonly int _vid;
        readonly int? _pid;
        /// <summary>
        /// The interface class reported through ClassGuid; it is the same for every instance.
        /// </summary>
        readonly Guid _guid = DeviceInterfaceGuids.DfuCubeProg;
        public DfuCubeUsbDeviceFinderWindows(int vid, int? pid)
        {
            _vid = vid;
            _pid = pid;
        }
        public Guid ClassGuid => _guid;
        /// <summary>
        /// Case-insensitive substring test. For example, vid 4660 becomes the token VID_1234 and
        /// pid 255 becomes PID_00FF, and both must appear somewhere in the path. A null pid accepts
        /// any product, and a null path never matches.
        /// </summary>
        public bool Match(string info)
        {
            bool match = false;
            if (info != null)
            {
                if (info.ToUpperInvariant().Contains("VID_" + _vid.ToString("X4", CultureInfo.InvariantCulture).ToUpperInvariant()))
                {
                    if (_pid == null || info.ToUpperInvariant().Contains("PID_" + _pid.Value.ToString("X4", CultureInfo.InvariantCulture).ToUpperInvariant()))
                        match = true;
                }
            }
            return match;
        }
    }

    public class DfuDeviceHwFactory : IHardwareFactory
    {
        readonly List<(object id, IUsbDeviceFinderWin Device)> _filters;
        /// <summary>
        /// Devices and their generated ids, keyed by device path. Entries are never removed here,
        /// so a returning path reuses its earlier device and id.
        /// </summary>
        readonly Dictionary<string, (DfuDevice device, int id)> _devices;
        public DfuDeviceHwFactory()
        {
            _filters = new List<(object id, IUsbDeviceFinderWin Device)>();
            _devices = new Dictionary<string, (DfuDevice device, int id)>();
        }
        public void AddFilter(object id, int vid, int pid)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (vid < 0) throw new ArgumentOutOfRangeException(nameof(vid));
            if (pid < 0) throw new ArgumentOutOfRangeException(nameof(pid));
            // The int pid is never null here, so filters added this way require both the VID and
            // PID tokens.
            _filters.Add((id, new DfuCubeUsbDeviceFinderWindows(vid, pid)));
        }

        private void ProcessFilters(
           DeviceChange evnt,
           IUniqueIdGenerator<int> deviceIdGenerator,
           DeviceConfig config,
           ChannelWriter<IDeviceServices> output
        )
        {
            foreach (var filter in _filters)
            {
                var deviceSearchId = filter.id;
                // Every filter is tried; when more than one matches, only the first creates a
                // device.
                if (filter.Device.Match(evnt.DevicePath))
                    ProcessEvent(deviceSearchId, evnt, deviceIdGenerator, config, output);
            }
        }

        private void ProcessEvent(
           object searchId,
           DeviceChange evnt,
           IUniqueIdGenerator<int> deviceIdGenerator,
           DeviceConfig config,
           ChannelWriter<IDeviceServices> output
        )
        {
            DfuDevice device = null;
            int uniqueId;
            if (_devices.TryGetValue(evnt.DevicePath, out var known))
            {
                device = known.device;
                uniqueId = known.id;
            }
            else
                uniqueId = deviceIdGenerator.GenerateUniqueId();
            // Unlike the serial factory, this factory looks up connection info under the USB
            // device class.
            var connInfo = CommonDeviceLib.GetInfo(device != null, evnt, uniqueId, DeviceClassGuids.UsbDevices);
            if (device == null && evnt.Type == DeviceChangeType.Added)
            {
                // The USB update goes out before the device exists, and the device is stored
                // before its holder is written.
                output.TryWrite(new UsbDeviceUpdateHolder(searchId, evnt));
                device = new DfuDevice();
                _devices.Add(evnt.DevicePath, (device, uniqueId));
                output.TryWrite(new DfuDeviceUpdateHolder(searchId, device));
            }
            if (connInfo != null)
            {
                device.ConnectionUpdate(connInfo);
            }
        }

        public IList<IUsbDeviceFinderWin> Filters()
        {
            // Returns a new list of the finders, without their search ids.
            return _filters.Select(a => a.Device).ToList();
        }

        public void Init(
           IObservable<DeviceChange> input,
           IUniqueIdGenerator<int> deviceIdGenerator,
           DeviceConfig config,
           ChannelWriter<IDeviceServices> output
        )
        {
            input.Subscribe((evnt) =>
            {
                ProcessFilters(evnt, deviceIdGenerator, config, output);
            });
        }
    }
}
