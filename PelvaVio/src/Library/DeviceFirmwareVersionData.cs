/*
 * Read-only pair of a device key and the firmware versions gathered for it; GetDeviceConfigInfo
 * builds one per device a config lists, and the collection is kept by reference, not copied.
 */
using System.Collections.Generic;

using customizerLib;

namespace PelvaVio.Library
{
    public class DeviceFirmwareVersionData
    {
        private readonly string _deviceKey;
        private readonly ICollection<CVersion> _firmwareVersions;

        public DeviceFirmwareVersionData(string deviceKey, ICollection<CVersion> firmwareVersions)
        {
            this._deviceKey = deviceKey;
            this._firmwareVersions = firmwareVersions;
        }

        public string DeviceKey
        {
            get { return _deviceKey; }
        }

        public ICollection<CVersion> FirmwareVersions
        {
            get { return _firmwareVersions; }
        }
    }
}
