/*
 * Declares the fields the operating system's driver reports for a device, as one metadata page on
 * top of IMetadata's page listing. Text fields are RefParam of string; install state and USB ids
 * are nullable.
 */
using customizerDriversLib.Utility;

namespace customizerDriversLib.Entry.Metadata
{
    /// <summary>
    /// What the operating system's driver reports about the device.
    /// </summary>
    public interface IOsDriverMetadata : IMetadata
    {
        RefParam<string> OsDriverDeviceInstanceId { get; }
        RefParam<string> OsDriverDeviceInterfacePath { get; }
        RefParam<string> OsDriverManufacturerDescription { get; }
        RefParam<string> OsDriverDeviceDescription { get; }
        RefParam<string> OsDriverFriendlyName { get; }
        DeviceInstallState? OsDriverInstallState { get; }
        RefParam<string> OsDriverLocation { get; }
        RefParam<string> OsDriverComPort { get; }
        /// <summary>
        /// Plain nullable ints, read separately from the text fields.
        /// </summary>
        int? OsDriverUsbVid { get; }
        int? OsDriverUsbPid { get; }
        RefParam<string> OsDriverUsbSerial { get; }
    }
}
