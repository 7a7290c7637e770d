/*
 * Declares the combined device fields of one metadata page on top of IMetadata's page listing.
 * Ids, status and USB ids are nullable, text fields are StringParam, and the USB version is a
 * RefParam of Version.
 */
using System;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Entry.Metadata
{
    public interface IDeviceInfo : IMetadata
    {
        int? DeviceId { get; }
        StringParam SerialNumber { get; }
        StringParam FirmwareVersion { get; }
        DeviceStatus? Status { get; }
        int? Platform { get; }
        int? Product { get; }
        StringParam ManufacturerName { get; }
        StringParam FriendlyName { get; }
        StringParam ComPortName { get; }
        StringParam DeviceDescription { get; }
        StringParam ManufacturerDescription { get; }
        RefParam<Version> UsbVersion { get; }
        int? UsbVid { get; }
        int? UsbPid { get; }
    }
}
