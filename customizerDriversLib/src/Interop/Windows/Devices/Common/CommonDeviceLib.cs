using System;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses.Connections;

namespace customizerDriversLib.Interop.Windows.Devices.Common
{
    public static class CommonDeviceLib
    {
        /// <summary>
        /// The connection message for a device change, with the device's SetupAPI data: Attached
        /// (AttachedNew for a device not known yet) on arrival, Detached on removal of a known
        /// device, and null on removal of an unknown one.
        /// </summary>
        public static IConnectionResp GetInfo(bool alreadyKnown, DeviceChange evnt, int uniqueId, Guid deviceClassGuid)
        {
            if (evnt.Type == DeviceChangeType.Removed && !alreadyKnown)
            {
                return null;
            }

            var data = Win32DriverQuery.GetUsbDeviceInfo(evnt.DevicePath, deviceClassGuid);
            if (evnt.Type == DeviceChangeType.Removed)
            {
                return new Win32UsbComPortConnectionResp(ConnectionStatusType.Detached, new Win32DriverInfo(uniqueId, DeviceStatus.UnAvailable, data));
            }

            return new Win32UsbComPortConnectionResp(
                alreadyKnown ? ConnectionStatusType.Attached : ConnectionStatusType.AttachedNew,
                new Win32DriverInfo(uniqueId, alreadyKnown ? DeviceStatus.Available : DeviceStatus.New, data));
        }
    }
}
