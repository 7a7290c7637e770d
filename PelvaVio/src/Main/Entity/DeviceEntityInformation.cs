using customizerLib;
using PelvaVio.UiCore;

namespace PelvaVio.Main.Entity
{
    /// <summary>
    /// What the program shows of one listed device: its type's display name, the identity block
    /// the driver read, and the configuration found for its key and firmware.
    /// </summary>
    public class DeviceEntityInformation
    {
        /// <summary>
        /// Key of the configuration for the device's key and firmware; null without one.
        /// </summary>
        protected string _ConfigKey;

        public string DisplayName { get; protected set; }

        public int SerialNumber { get; protected set; }

        public string HardwareVersion { get; protected set; }

        /// <summary>
        /// Null when the device reports none.
        /// </summary>
        public CVersion DeviceFirmwareVersion { get; protected set; }

        public string FirmwareVersion
        {
            get { return DeviceFirmwareVersion?.ToString(); }
        }

        /// <summary>
        /// Null when no configuration supports the device.
        /// </summary>
        public ConfigSource ConfigSrc
        {
            get { return ConfigSource.GetConfig(_ConfigKey); }
        }
    }
}
