/*
 * Turns device-change events into serial-port buffers for devices that match registered USB
 * filters. AddFilter records a search id with a finder, and Init subscribes to the event stream.
 * Each event is checked against every filter in order, and each match goes to ProcessEvent.
 * ProcessEvent keys its state by device path: the first Added event for a path creates a
 * SerialPortBuffer, stores it with a generated id and announces it on the output channel. Later
 * events for the same path reuse the stored buffer and id, and any connection info produced is
 * handed to that buffer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Channels;
using customizerDriversLib.Interop.Windows.Devices.Common;
using customizerDriversLib.Interop.Windows.Win32;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Buffer;
using System.Linq;
using customizerDriversLib.Entry.Devices.Services;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Devices.Common;

namespace customizerDriversLib.Interop.Windows.Devices.ComPort
{
    public class ComPortBufferWin32 : IHardwareFactory
    {
        /// <summary>
        /// Search ids paired with the finders that decide whether a device path belongs to them;
        /// filters are matched in the order they were added.
        /// </summary>
        readonly List<(object id, IUsbDeviceFinderWin Device)> _filters;
        /// <summary>
        /// Buffers and their generated ids, keyed by device path. Nothing here removes entries, so
        /// a path that is removed and later added again gets its earlier buffer and id back.
        /// </summary>
        readonly Dictionary<string, (IBuffer buffer, int id)> _buffers;
        public ComPortBufferWin32()
        {
            _filters = new List<(object id, IUsbDeviceFinderWin Device)>();
            _buffers = new Dictionary<string, (IBuffer buffer, int id)>();
        }
        public void AddFilter(object id, int vid, int pid)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (vid < 0) throw new ArgumentOutOfRangeException(nameof(vid));
            if (pid < 0) throw new ArgumentOutOfRangeException(nameof(pid));
            _filters.Add((id, new ComPortUsbDeviceFinderWindows(vid, pid)));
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
                // Several filters may match one path; the first match creates the buffer, and
                // later matches find it in _buffers.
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
            IBuffer buffer = null;
            int uniqueId;
            if (_buffers.TryGetValue(evnt.DevicePath, out var known))
            {
                buffer = known.buffer;
                uniqueId = known.id;
            }
            else
                uniqueId = deviceIdGenerator.GenerateUniqueId();
            // The first argument tells GetInfo whether this path already has a buffer.
            var connInfo = CommonDeviceLib.GetInfo(buffer != null, evnt, uniqueId, DeviceClassGuids.Ports);
            if (buffer == null && evnt.Type == DeviceChangeType.Added)
            {
                // The device update is written before the buffer exists, and the buffer is stored
                // before its holder is written; the return value of TryWrite is not checked.
                output.TryWrite(new UsbDeviceUpdateHolder(searchId, evnt));
                // The port name comes from the device info metadata of the connection info built
                // just above.
                buffer = new SerialPortBuffer(
                   connInfo.MetadataProvider.GetMetadata<Entry.Metadata.IDeviceInfo>(null).ComPortName.Value,
                   115200,
                   config
                );
                _buffers.Add(evnt.DevicePath, (buffer, uniqueId));
                output.TryWrite(new ServiceIBufferHolder(searchId, buffer));
            }
            if (connInfo != null)
            {
                buffer.ConnectionUpdate(connInfo);
            }
        }

        /// <summary>
        /// Returns a new list holding only the finders, without their search ids.
        /// </summary>
        public IList<IUsbDeviceFinderWin> Filters()
        {
            return _filters.Select(a => a.Device).ToList();
        }

        public void Init(
           IObservable<DeviceChange> input,
           IUniqueIdGenerator<int> deviceIdGenerator,
           DeviceConfig config,
           ChannelWriter<IDeviceServices> output
        )
        {
            // Each event is handled on whatever thread the observable emits it on.
            input.Subscribe((evnt) =>
            {
                ProcessFilters(evnt, deviceIdGenerator, config, output);
            });
        }
    }
}
