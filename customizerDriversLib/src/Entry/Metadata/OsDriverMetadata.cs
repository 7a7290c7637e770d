/*
 * Immutable snapshot of a device's OS driver details, built by merging any number of partial
 * metadata sources in order. For each field, the last source that has a value wins, and a source
 * without that value leaves the earlier one in place. Update makes a new snapshot by merging this
 * one with a newer source, and IsThereAnUpdate tells whether that source would change any field.
 * The class also presents itself as a single metadata page with a null id.
 */
using customizerDriversLib.Utility;
using System;
using System.Collections.Generic;

namespace customizerDriversLib.Entry.Metadata
{
    public class OsDriverMetadata : IMetadataPage<IOsDriverMetadata>, IOsDriverMetadata
    {
        /// <summary>
        /// params allows zero sources or a null array; both leave every field empty, and null
        /// entries in the array are skipped.
        /// </summary>
        public OsDriverMetadata(params IOsDriverMetadata[] infos)
        {
            if (infos != null)
            {
                // Sources are applied in array order; Update(info) passes this first and info
                // second, so info's values override.
                foreach (var info in infos)
                {
                    if (info != null)
                    {
                        // A field is overwritten only by a source whose value HasValue, so a
                        // missing value never clears one taken from an earlier source. Example:
                        // sources with serial A, then no serial, give A; sources with A, then B,
                        // give B.
                        if (info.OsDriverDeviceInstanceId.HasValue)
                        {
                            _deviceInstanceId = info.OsDriverDeviceInstanceId;
                        }

                        if (info.OsDriverDeviceInterfacePath.HasValue)
                        {
                            _deviceInterfacePath = info.OsDriverDeviceInterfacePath;
                        }

                        if (info.OsDriverDeviceDescription.HasValue)
                        {
                            _deviceDesc = info.OsDriverDeviceDescription;
                        }

                        if (info.OsDriverManufacturerDescription.HasValue)
                        {
                            _manufactDesc = info.OsDriverManufacturerDescription;
                        }

                        if (info.OsDriverFriendlyName.HasValue)
                        {
                            _friendlyName = info.OsDriverFriendlyName;
                        }

                        if (info.OsDriverInstallState.HasValue)
                        {
                            // Install state, USB vid and pid are nullable value types, so for them
                            // HasValue is the ordinary Nullable check.
                            _installState = info.OsDriverInstallState;
                        }

                        if (info.OsDriverLocation.HasValue)
                        {
                            _location = info.OsDriverLocation;
                        }

                        if (info.OsDriverComPort.HasValue)
                        {
                            _comPort = info.OsDriverComPort;
                        }

                        if (info.OsDriverUsbVid.HasValue)
                        {
                            _usbVid = info.OsDriverUsbVid;
                        }

                        if (info.OsDriverUsbPid.HasValue)
                        {
                            _usbPid = info.OsDriverUsbPid;
                        }

                        if (info.OsDriverUsbSerial.HasValue)
                        {
                            _usbSerial = info.OsDriverUsbSerial;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One page, identified by the IOsDriverMetadata type with a null id, matching GetId and
        /// GetMdType below.
        /// </summary>
        public IReadOnlyCollection<MetadataPageId> GetAllPages() => new List<MetadataPageId>() { new(typeof(IOsDriverMetadata), null) };

        public RefParam<string> OsDriverDeviceInstanceId => _deviceInstanceId;
        public RefParam<string> OsDriverDeviceInterfacePath => _deviceInterfacePath;
        public RefParam<string> OsDriverManufacturerDescription => _manufactDesc;
        public RefParam<string> OsDriverDeviceDescription => _deviceDesc;
        public RefParam<string> OsDriverFriendlyName => _friendlyName;
        public DeviceInstallState? OsDriverInstallState => _installState;
        public RefParam<string> OsDriverLocation => _location;
        public RefParam<string> OsDriverComPort => _comPort;
        public int? OsDriverUsbVid => _usbVid;
        public int? OsDriverUsbPid => _usbPid;
        public RefParam<string> OsDriverUsbSerial => _usbSerial;

        string IMetadataPage<IOsDriverMetadata>.GetId() => IOsDriverMetadataId;
        protected static string? IOsDriverMetadataId => null;

        Type IMetadataPage<IOsDriverMetadata>.GetMdType() => IOsDriverMetadataMdType;
        protected static Type? IOsDriverMetadataMdType => typeof(IOsDriverMetadata);

        IOsDriverMetadata IMetadataPage<IOsDriverMetadata>.GetData() => IOsDriverMetadataData;
        /// <summary>
        /// The page's data is the object itself, since it implements IOsDriverMetadata directly.
        /// </summary>
        protected IOsDriverMetadata? IOsDriverMetadataData => this;


        /// <summary>
        /// True when info has at least one field with a value that differs from the stored one;
        /// fields that info leaves empty are ignored, and null info gives false. Example: stored
        /// vid 10 with no pid, and info with vid 10 and pid 20; vid matches, but pid 20 does not
        /// equal the stored null, so the result is true.
        /// </summary>
        public bool IsThereAnUpdate(IOsDriverMetadata info) =>
            info != null &&
            ((info.OsDriverDeviceInstanceId.HasValue && !info.OsDriverDeviceInstanceId.Equals(_deviceInstanceId)) ||
            (info.OsDriverDeviceInterfacePath.HasValue && !info.OsDriverDeviceInterfacePath.Equals(_deviceInterfacePath)) ||
            (info.OsDriverDeviceDescription.HasValue && !info.OsDriverDeviceDescription.Equals(_deviceDesc)) ||
            (info.OsDriverManufacturerDescription.HasValue && !info.OsDriverManufacturerDescription.Equals(_manufactDesc)) ||
            (info.OsDriverFriendlyName.HasValue && !info.OsDriverFriendlyName.Equals(_friendlyName)) ||
            (info.OsDriverInstallState.HasValue && !info.OsDriverInstallState.Equals(_installState)) ||
            (info.OsDriverLocation.HasValue && !info.OsDriverLocation.Equals(_location)) ||
            (info.OsDriverComPort.HasValue && !info.OsDriverComPort.Equals(_comPort)) ||
            (info.OsDriverUsbVid.HasValue && !info.OsDriverUsbVid.Equals(_usbVid)) ||
            (info.OsDriverUsbPid.HasValue && !info.OsDriverUsbPid.Equals(_usbPid)) ||
            (info.OsDriverUsbSerial.HasValue && !info.OsDriverUsbSerial.Equals(_usbSerial)));

        /// <summary>
        /// Returns a new instance and leaves this one as it is, so snapshots already handed out
        /// keep their values.
        /// </summary>
        public OsDriverMetadata Update(IOsDriverMetadata info) => new(this, info);

        /// <summary>
        /// Reference-type fields start as empty RefParam instances so they are never null before a
        /// source sets them; the three nullable value-type fields start as null.
        /// </summary>
        private readonly RefParam<string> _deviceInstanceId = new();
        private readonly RefParam<string> _deviceInterfacePath = new();
        private readonly RefParam<string> _manufactDesc = new();
        private readonly RefParam<string> _deviceDesc = new();
        private readonly RefParam<string> _friendlyName = new();
        private readonly DeviceInstallState? _installState;
        private readonly RefParam<string> _location = new();
        private readonly RefParam<string> _comPort = new();
        private readonly int? _usbVid;
        private readonly int? _usbPid;
        private readonly RefParam<string> _usbSerial = new();
    }
}
