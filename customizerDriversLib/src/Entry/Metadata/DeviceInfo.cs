/*
 * Holds one device's descriptive fields, each of which may be unknown, and merges partial reports
 * into them. Update copies only the fields a report has, and IsThereAnUpdate tells whether any
 * such field differs from what is held. The object is also its own single metadata page, keyed by
 * the IDeviceInfo type with no id, so MetadataRepository stores it under that one key and merges
 * new reports through these two methods.
 */
using System;
using System.Collections.Generic;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Entry.Metadata
{
    public class DeviceInfo : IMetadataPage<IDeviceInfo>, IDeviceInfo, IMetadata
    {
        private int? _deviceId;
        /// <summary>
        /// Each StringParam field starts as default, whose HasValue is false, so it reads as
        /// unknown until an update sets it.
        /// </summary>
        private StringParam _serialNumber;
        private StringParam _firmwareVersion;
        private DeviceStatus? _status;

        private int? _platform;
        private int? _product;

        private StringParam _manufacturerName;
        private StringParam _friendlyName;
        private StringParam _comPortName;
        private StringParam _deviceDescription;
        private StringParam _manufacturerDescription;
        private RefParam<Version> _usbVersion;

        private int? _usbVid;
        private int? _usbPid;


        public DeviceInfo() 
        {
            Init();
        }

        /// <summary>
        /// Reports are applied in order, so for a field set by several of them the last one wins. A
        /// null array or null entries are skipped.
        /// </summary>
        public DeviceInfo(params IDeviceInfo[] infos)
        {
            Init();

            if (infos != null)
            {
                foreach (var info in infos)
                {
                    Update(info);
                }
            }
        }

        /// <summary>
        /// Only _usbVersion gets an object here, and the other fields keep their unknown defaults.
        /// Calling this again replaces UsbVersion with a fresh RefParam and leaves every other
        /// field as it is.
        /// </summary>
        public void Init()
        {
            _usbVersion = new RefParam<Version>();
        }


        public int? DeviceId => _deviceId;
        public StringParam SerialNumber => _serialNumber;
        public StringParam FirmwareVersion => _firmwareVersion;
        public DeviceStatus? Status => _status;

        public int? Platform => _platform;
        public int? Product => _product;

        public StringParam ManufacturerName => _manufacturerName;
        public StringParam FriendlyName => _friendlyName;
        public StringParam ComPortName => _comPortName;
        public StringParam DeviceDescription => _deviceDescription;
        public StringParam ManufacturerDescription => _manufacturerDescription;

        public RefParam<Version> UsbVersion => _usbVersion;
        public int? UsbVid => _usbVid;
        public int? UsbPid => _usbPid;


        /// <summary>
        /// Fields the report lacks are ignored, and a null report gives false. The result is true
        /// once any field the report has differs from the held one. For example, with DeviceId 5
        /// and no serial number held, a report of DeviceId 5 and serial "A" passes the id check but
        /// fails the serial check, so the result is true. UsbPid sits in a separate clause OR-ed
        /// with the negated chain, which keeps the same rule.
        /// </summary>
        public bool IsThereAnUpdate(IDeviceInfo? info)
        {
            var res = false;
            if (info != null)
            {
                if (!((!info.DeviceId.HasValue || info.DeviceId.Equals(_deviceId)) &&
                    (!info.SerialNumber.HasValue || info.SerialNumber.Equals(_serialNumber)) &&
                    (!info.FirmwareVersion.HasValue || info.FirmwareVersion.Equals(_firmwareVersion)) &&
                    (!info.Status.HasValue || info.Status.Equals(_status)) &&

                    (!info.Platform.HasValue || info.Platform.Equals(_platform)) &&
                    (!info.Product.HasValue || info.Product.Equals(_product)) &&

                    (!info.ManufacturerName.HasValue || info.ManufacturerName.Equals(_manufacturerName)) &&
                    (!info.FriendlyName.HasValue || info.FriendlyName.Equals(_friendlyName)) &&
                    (!info.ComPortName.HasValue || info.ComPortName.Equals(_comPortName)) &&
                    (!info.DeviceDescription.HasValue || info.DeviceDescription.Equals(_deviceDescription)) &&
                    (!info.ManufacturerDescription.HasValue || info.ManufacturerDescription.Equals(_manufacturerDescription)) &&
                    (!info.UsbVersion.HasValue || info.UsbVersion.Equals(_usbVersion)) &&

                    (!info.UsbVid.HasValue || info.UsbVid.Equals(_usbVid))) ||
                    (info.UsbPid.HasValue && !info.UsbPid.Equals(_usbPid)))
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Never clears a field: a value the report lacks keeps the held one, so Update cannot turn
        /// a known field back into unknown.
        /// </summary>
        public void Update(IDeviceInfo? info)
        {
            if (info != null)
            {
                if (info.DeviceId.HasValue)
                {
                    _deviceId = info.DeviceId.Value;
                }

                if (info.SerialNumber.HasValue)
                {
                    _serialNumber = info.SerialNumber;
                }

                if (info.FirmwareVersion.HasValue)
                {
                    _firmwareVersion = info.FirmwareVersion;
                }

                if (info.Status.HasValue)
                {
                    _status = info.Status.Value;
                }

                if (info.Platform.HasValue)
                {
                    _platform = info.Platform.Value;
                }

                if (info.Product.HasValue)
                {
                    _product = info.Product.Value;
                }


                if (info.ManufacturerName.HasValue)
                {
                    _manufacturerName = info.ManufacturerName;
                }

                if (info.FriendlyName.HasValue)
                {
                    _friendlyName = info.FriendlyName;
                }

                if (info.ComPortName.HasValue)
                {
                    _comPortName = info.ComPortName;
                }

                if (info.DeviceDescription.HasValue)
                {
                    _deviceDescription = info.DeviceDescription;
                }

                if (info.ManufacturerDescription.HasValue)
                {
                    _manufacturerDescription = info.ManufacturerDescription;
                }

                if (info.UsbVersion.HasValue)
                {
                    _usbVersion = info.UsbVersion;
                }


                if (info.UsbVid.HasValue)
                {
                    _usbVid = info.UsbVid;
                }

                if (info.UsbPid.HasValue)
                {
                    _usbPid = info.UsbPid;
                }
            }
        }


        /// <summary>
        /// Shows only id, serial number, firmware version and status; a StringParam prints "none"
        /// when unknown.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(DeviceInfo)} <Id: {_deviceId}, serialNumber: {_serialNumber}, firmwareVersion: {_firmwareVersion}, " +
                   $"status: {_status}>";
        }


        /// <summary>
        /// Always the single page keyed by IDeviceInfo with a null id, matching GetMdType and
        /// GetId.
        /// </summary>
        public IReadOnlyCollection<MetadataPageId> GetAllPages()
        {
            return new List<MetadataPageId>{new MetadataPageId(typeof(IDeviceInfo), null)};
        }

        public string? GetId()
        {
            return null;
        }

        public Type GetMdType()
        {
            return typeof(IDeviceInfo);
        }

        /// <summary>
        /// Returns this live object, not a copy, so later Update calls show through to anyone
        /// holding the result.
        /// </summary>
        public IDeviceInfo GetData()
        {
            return this;
        }


    }
}
