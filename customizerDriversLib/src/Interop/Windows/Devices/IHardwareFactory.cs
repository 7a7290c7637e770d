using System;
using System.Collections.Generic;
using System.Threading.Channels;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Devices.Common;
using customizerDriversLib.Entry.Devices.Services;

namespace customizerDriversLib.Interop.Windows.Devices
{
    /// <summary>
    /// Turns the device changes its filters match into device services.
    /// </summary>
    public interface IHardwareFactory
    {
        IList<IUsbDeviceFinderWin> Filters();

        void Init(IObservable<DeviceChange> input, IUniqueIdGenerator<int> deviceIdGenerator, DeviceConfig config, ChannelWriter<IDeviceServices> output);
    }
}
