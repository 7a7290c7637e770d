/*
 * Plain mutable record of one device's Windows driver entry, including its install state and USB
 * identity; every property is nullable and reads null until set.
 */
using customizerDriversLib.Interop.Windows.Win32;

namespace customizerDriversLib.Entry.Devices.Common
{
    public class Win32DriverInfoData
    {
        public string? DeviceInstanceId { get; set; }
        public string? DeviceInterfacePath { get; set; }
        public string? ManufactDesc { get; set; }
        public string? DeviceDesc { get; set; }
        public string? FriendlyName { get; set; }
        public SetupApi.DEVICE_INSTALL_STATE? InstallState { get; set; }
        public string? Location { get; set; }
        public int? UsbVid { get; set; }
        public int? UsbPid { get; set; }
        public string? UsbSerial { get; set; }
    }
}
