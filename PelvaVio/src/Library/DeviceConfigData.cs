/*
 * Immutable holder that pairs a configuration key with per-device firmware data; it keeps the
 * caller's collection reference as given, so later changes to that collection show through
 * DeviceData.
 */
using System.Collections.Generic;

namespace PelvaVio.Library
{
    public class DeviceConfigData
    {
        private readonly string _configKey;
        private readonly ICollection<DeviceFirmwareVersionData> _deviceData;

        public DeviceConfigData(string configKey, ICollection<DeviceFirmwareVersionData> data)
        {
            this._configKey = configKey;
            this._deviceData = data;
        }

        public string ConfigKey { get { return _configKey; } }

        public ICollection<DeviceFirmwareVersionData> DeviceData { get { return _deviceData; } }
    }
}
