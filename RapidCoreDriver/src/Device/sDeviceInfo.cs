using customizerLib;

namespace RapidCoreDriver.Device
{
    /// <summary>
    /// What the driver knows of one unit. The versions and serial come from its identity block
    /// and are null until read (or when the unit's block is blank).
    /// </summary>
    public class sDeviceInfo
    {
        /// <summary>
        /// Detected: opened, or present at start. FileOpenFail: the open failed, or reconnecting
        /// after an I/O error. Ready: identity read. NoComms: the identity read failed.
        /// Removed: unplugged.
        /// </summary>
        public enum DeviceStateEnum { Detected, Removed, FileOpenFail, Ready, NoComms }

        public int DeviceId { get; set; }

        /// <summary>
        /// The device interface path, as Windows reports it on arrival and removal.
        /// </summary>
        public string DevicePath { get; set; }

        public DeviceStateEnum DeviceState { get; set; }

        /// <summary>
        /// The D2XX serial number the buffer opens the unit by; null while no listed unit has it.
        /// </summary>
        public string DeviceSpecificInfo { get; set; }

        public CVersion DeviceFirmwareVersion { get; set; }

        public CVersion HidFirmwareVersion { get; set; }

        public string DeviceHardwareVersion { get; set; }

        public string DeviceSerialNumber { get; set; }
    }
}
