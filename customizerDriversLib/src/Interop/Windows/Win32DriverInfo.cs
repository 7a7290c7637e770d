/*
 * Holds one Win32 device's driver data and serves it as two metadata pages, IOsDriverMetadata and
 * IDeviceInfo, both backed by the same instance. Each string is wrapped in a RefParam that records
 * whether a value was supplied. A null driver data object or a null field gives an empty RefParam.
 * The COM port name is parsed from the friendly name on every read. Metadata lookups work by
 * casting the instance to IMetadataPage<T>, so data comes back only for the two page types and a
 * null ID.
 */
using System;
using customizerDriversLib.Entry.Metadata;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Devices.Common;
using customizerDriversLib.Interop.Windows.Win32;
using static customizerDriversLib.Interop.Windows.Win32.SetupApi;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Interop.Windows
{
    /// <summary>
    /// The class is both the provider and the data for each page, so each page's GetData returns
    /// this instance.
    /// </summary>
    public class Win32DriverInfo : IMetadataProvider, IMetadataPage<IOsDriverMetadata>, IMetadataPage<IDeviceInfo>, IOsDriverMetadata, IMetadata, IDeviceInfo
    {
        private readonly int? _deviceId;
        private readonly DeviceStatus? _status;
        private readonly int? _usbVid;
        private readonly int? _usbPid;
        private readonly RefParam<string> _usbSerial;
        private readonly RefParam<string> _DeviceInstanceId;
        private readonly RefParam<string> _DeviceInterfacePath;
        private readonly RefParam<string> _ManufactDesc;
        private readonly RefParam<string> _DeviceDesc;
        private readonly RefParam<string> _FriendlyName;
        private readonly DEVICE_INSTALL_STATE? _InstallState;
        private readonly RefParam<string> _Location;

        /// <summary>
        /// Every string value starts as an empty RefParam. The nullable IDs, VID/PID and install
        /// state stay null.
        /// </summary>
        public Win32DriverInfo()
        {
            _usbSerial = new RefParam<string>(false, null);
            _DeviceInstanceId = new RefParam<string>(false, null);
            _DeviceInterfacePath = new RefParam<string>(false, null);
            _ManufactDesc = new RefParam<string>(false, null);
            _DeviceDesc = new RefParam<string>(false, null);
            _FriendlyName = new RefParam<string>(false, null);
            _Location = new RefParam<string>(false, null);
        }

        public Win32DriverInfo(int? deviceId, DeviceStatus? status, Win32DriverInfoData? driverData)
        {
            _deviceId = deviceId;
            _status = status;

            if (driverData != null)
            {
                _usbVid = driverData.UsbVid;
                _usbPid = driverData.UsbPid;
                _usbSerial = driverData.DeviceInstanceId != null ? new RefParam<string>(driverData.UsbSerial) : new RefParam<string>(false, null);
                _DeviceInstanceId = driverData.DeviceInstanceId != null ? new RefParam<string>(driverData.DeviceInstanceId) : new RefParam<string>(false, null);
                _DeviceInterfacePath = driverData.DeviceInterfacePath != null ? new RefParam<string>(driverData.DeviceInterfacePath) : new RefParam<string>(false, null);
                _ManufactDesc = driverData.ManufactDesc != null ? new RefParam<string>(driverData.ManufactDesc) : new RefParam<string>(false, null);
                _DeviceDesc = driverData.DeviceDesc != null ? new RefParam<string>(driverData.DeviceDesc) : new RefParam<string>(false, null);
                _FriendlyName = driverData.FriendlyName != null ? new RefParam<string>(driverData.FriendlyName) : new RefParam<string>(false, null);
                // The install state is copied as-is and may be null.
                _InstallState = driverData.InstallState;
                _Location = driverData.Location != null ? new RefParam<string>(driverData.Location) : new RefParam<string>(false, null);
            }
            else
            {
                _usbSerial = new RefParam<string>(false, null);
                _DeviceInstanceId = new RefParam<string>(false, null);
                _DeviceInterfacePath = new RefParam<string>(false, null);
                _ManufactDesc = new RefParam<string>(false, null);
                _DeviceDesc = new RefParam<string>(false, null);
                _FriendlyName = new RefParam<string>(false, null);
                _InstallState = null;
                _Location = new RefParam<string>(false, null);
            }
        }

        public int? DeviceId => _deviceId;
        public DeviceStatus? Status => _status;
        public int? UsbVid => _usbVid;
        public int? UsbPid => _usbPid;
        public string UsbSerial => _usbSerial.Value;
        public string DeviceInstanceId => _DeviceInstanceId.Value;
        public string DeviceInterfacePath => _DeviceInterfacePath.Value;
        public string ManufactDesc => _ManufactDesc.Value;
        public string DeviceDesc => _DeviceDesc.Value;
        public string FriendlyName => _FriendlyName.Value;
        /// <summary>
        /// Group 0 is the whole match, so "USB Serial Device (COM12)" yields "COM12". If the
        /// friendly name has no COM pattern the result is an empty string, not null. Null is
        /// returned only when no friendly name was supplied.
        /// </summary>
        public string? ComPort
        {
            get
            {
                string? port = null;
                if (_FriendlyName.HasValue)
                {
                    // A new Regex is built on each read. Nothing is cached.
                    Regex regex = new Regex("COM([0-9])+");
                    port = regex.Match(_FriendlyName.Value).Groups[0].Value;
                }
                
                return port;
            }
        }
        public DEVICE_INSTALL_STATE? InstallState => _InstallState;
        public string Location => _Location.Value;

        /// <summary>
        /// Both pages are listed with a null ID, matching what each GetId returns.
        /// </summary>
        public IReadOnlyCollection<MetadataPageId> GetAllPages()
        {
            return new List<MetadataPageId>
            {
                new MetadataPageId(typeof(IOsDriverMetadata), null),
                new MetadataPageId(typeof(IDeviceInfo), null)
            };
        }

        public RefParam<string> OsDriverDeviceInstanceId => _DeviceInstanceId;

        public RefParam<string> OsDriverDeviceInterfacePath => _DeviceInterfacePath;

        public RefParam<string> OsDriverManufacturerDescription => _ManufactDesc;

        public RefParam<string> OsDriverDeviceDescription => _DeviceDesc;

        public RefParam<string> OsDriverFriendlyName => _FriendlyName;

        /// <summary>
        /// An enum cast converts by underlying numeric value, so the members of
        /// DEVICE_INSTALL_STATE and DeviceInstallState must share values.
        /// </summary>
        public DeviceInstallState? OsDriverInstallState => (DeviceInstallState?)_InstallState;

        public RefParam<string> OsDriverLocation => _Location;

        /// <summary>
        /// A new RefParam is built from ComPort on each call, so it reflects the friendly-name
        /// parsing above.
        /// </summary>
        public RefParam<string> OsDriverComPort => new RefParam<string>(ComPort);
        public int? OsDriverUsbVid => _usbVid;
        public int? OsDriverUsbPid => _usbPid;
        public RefParam<string> OsDriverUsbSerial => _usbSerial;

        #region IDeviceInfo
        /// <summary>
        /// Explicit implementations return the same fields as the public properties. They exist so
        /// the IDeviceInfo members can coexist with same-named public members, such as
        /// FriendlyName, which here is a string rather than a StringParam.
        /// </summary>
        int? IDeviceInfo.DeviceId => _deviceId;

        DeviceStatus? IDeviceInfo.Status => _status;

        public StringParam SerialNumber => StringParam.NotAvailable(); //No serial number seen here for the Win32 driver. We can get the instance ID

        public StringParam FirmwareVersion => StringParam.NotAvailable();

        public int? Platform => null;

        public int? Product => null;

        public StringParam ComPortName => new StringParam(ComPort);

        public StringParam DeviceDescription => new StringParam(_DeviceDesc.Value);

        public StringParam ManufacturerDescription => new StringParam(_ManufactDesc.Value);

        public StringParam ManufacturerName => StringParam.NotAvailable();

        public RefParam<Version> UsbVersion => new RefParam<Version>();

        int? IDeviceInfo.UsbVid => _usbVid;

        int? IDeviceInfo.UsbPid => _usbPid;

        StringParam IDeviceInfo.FriendlyName => new StringParam(_FriendlyName.Value);
        #endregion

        
        //metadata provider implementation
        string? IMetadataPage<IDeviceInfo>.GetId() => IDeviceInfoId;

        /// <summary>
        /// A null ID for both pages is what lets GetMetadata, which accepts only a null ID, find
        /// them.
        /// </summary>
        protected static string? IDeviceInfoId => null;

        Type IMetadataPage<IDeviceInfo>.GetMdType() => IDeviceInfoMdType;

        protected static Type IDeviceInfoMdType => typeof(IDeviceInfo);

        IDeviceInfo IMetadataPage<IDeviceInfo>.GetData() => IDeviceInfoData;

        /// <summary>
        /// The page data is the instance itself.
        /// </summary>
        protected IDeviceInfo IDeviceInfoData => this;

        string? IMetadataPage<IOsDriverMetadata>.GetId() => IOsDriverMetadataId;

        protected static string? IOsDriverMetadataId => null;

        Type IMetadataPage<IOsDriverMetadata>.GetMdType()  => IOsDriverMetadataMdType;

        protected static Type IOsDriverMetadataMdType => typeof(IOsDriverMetadata);

        IOsDriverMetadata IMetadataPage<IOsDriverMetadata>.GetData() => IOsDriverMetadataData;

        protected IOsDriverMetadata IOsDriverMetadataData => this;

        /// <summary>
        /// Returns default for any non-null ID. For a null ID it returns data only when T is
        /// exactly IOsDriverMetadata or IDeviceInfo. Asking for IMetadata itself, for example,
        /// returns default because IMetadataPage&lt;IMetadata&gt; is not implemented.
        /// </summary>
        public T GetMetadata<T>(string? id) where T : IMetadata
        {
            T metadata = default(T);
            if (id == null)
            {
                if (this is IMetadataPage<T> page)
                {
                    metadata = page.GetData();
                }
            }

            return metadata;
        }

        public IReadOnlyCollection<T> GetMetadata<T>() where T : IMetadata
        {
            // The lookup runs twice: once to test for a page and once to fill the list. An
            // unsupported T gives an empty collection.
            if (GetMetadata<T>(null) != null)
            {
                return new ReadOnlyCollection<T>(new List<T> { GetMetadata<T>(null) });
            }

            return new ReadOnlyCollection<T>(new List<T>());
        }

        public IReadOnlyCollection<IMetadata> GetAllMetadata()
        {
            // Holds a single entry, this instance, even though GetAllPages reports two pages. Both
            // pages resolve to the same object.
            return new ReadOnlyCollection<IMetadata>(new List<IMetadata> { this });
        }
    }
}
