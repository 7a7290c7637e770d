using customizerDriversLib.Utility;
using System;

namespace customizerDriversLib.Entry.Metadata
{
    /// <summary>
    /// Device state when set via UI context
    /// </summary>
    public enum DeviceInstallState
    {
        Installed = 0,
        NeedsReinstall = 1,
        FailedInstall = 2,
        FinishInstall = 3,
    }

    /// <summary>
    /// Overall device state
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// Unknown is 0, so a default DeviceStatus reads as Unknown rather than New.
        /// </summary>
        Unknown = 0,
        New = 1,
        Available = 2,
        UnAvailable = 3,
    }

    /// <summary>
    /// To detect what kind of firmware/app are we reading.
    /// This is internal and taken from the eeprom. Will always be app since thats what is installed on the controller.
    /// </summary>
    public enum DfuImageType
    {
        /// <summary>
        /// Per the summary, values read from the eeprom are always Application. Unknown is the
        /// default.
        /// </summary>
        Unknown = 0,
        RecoveryBootloader = 1,
        NormalBootloader = 2,
        Application = 3,
    }

    /// <summary>
    /// Contract for app metadata
    /// </summary>
    public interface IAppMetadata: IMetadata
    {
        /// <summary>
        /// Manufacturer
        /// </summary>
        RefParam<string> AppManufacturer { get; }

        /// <summary>
        /// Product type
        /// </summary>
        int? AppPlatform { get; }

        /// <summary>
        /// Product Id
        /// </summary>
        int? AppProduct { get; }

        /// <summary>
        /// Serial no
        /// </summary>
        RefParam<string> AppSerial { get; }

        /// <summary>
        /// Firmware version
        /// </summary>
        RefParam<string> AppFirmwareVersion { get; }

        /// <summary>
        /// USB version
        /// </summary>
        RefParam<Version> AppUsbProtVersion { get; }

        /// <summary>
        /// Hardware version
        /// </summary>
        RefParam<string> AppHardwareVersion { get; }
    }
}
