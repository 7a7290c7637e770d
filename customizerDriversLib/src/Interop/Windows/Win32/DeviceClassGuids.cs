/*
 * Device setup class GUIDs, one per property, used when looking up connection info for a device.
 * Each property builds a new Guid on every read, and NoDriver is the empty GUID.
 */
using System;

namespace customizerDriversLib.Interop.Windows.Win32
{
    public static class DeviceClassGuids
    {
        public static Guid Ports => new Guid("4d36e978-e325-11ce-bfc1-08002be10318");

        public static Guid Hid => new Guid("745a17a0-74d3-11d0-b6fe-00a0c90f57da");

        public static Guid UsbControllers => new Guid("36fc9e60-c465-11cf-8056-444553540000");

        public static Guid UsbDevices => new Guid("88bae032-5a81-49f0-bc3d-a4ff138216d6");

        public static Guid NoDriver => Guid.Empty;
    }
}
