/*
 * Parses a comma-separated identification reply from a device into an immutable response. The same
 * instance also serves as its own device-info page and app-metadata page. Create validates the
 * text and returns null on any mismatch, and it is the only caller of the private constructor. The
 * metadata members return this instance when a page of either type is requested with a null id.
 * Fields the reply does not carry are reported as unavailable or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class IdnAsciiResp : AsciiResponse, IConnectionResp, IMetadataPage<IDeviceInfo>, IMetadataPage<IAppMetadata>, IAppMetadata, IDeviceInfo, IMetadataProvider
    {
        private readonly string _manuf;
        private readonly int _platformId;
        private readonly int _productId;
        private readonly string _serial;
        private readonly string _fwVer;
        private readonly Version _usbVer;
        
        private IdnAsciiResp(string msg, string manufacturer, int platformId, int productId, string serial, string fwVer, Version usbVer) : base(msg)
        {
            _manuf = manufacturer;
            _platformId = platformId;
            _productId = productId;
            _serial = serial;
            _fwVer = fwVer;
            _usbVer = usbVer;
        }
        
        public override string ToString()
        {
            return String.Format("IdnAsciiResp <Manufacturer {0}, Platform: {1}, Product: {2}, Serial: {3}, Firmware: {4}, USB: {5}>",
                this._manuf, this._platformId, this._productId, this._serial, this._fwVer, this._usbVer);
        }

        /// <summary>
        /// The expected shape is four comma-separated fields: manufacturer, "platform_product" as
        /// two integers, serial, and "firmware_usb". For example, "M,3_17,S1,1.2.3_2.0" gives
        /// platform 3, product 17, serial "S1", firmware "1.2.3" and USB version 2.0. Null input or
        /// any other shape returns null.
        /// </summary>
        public static IResponse Create(string rawData)
        {
            IResponse result = null;
            if (rawData != null)
            {
                // A comma inside any field changes the part count, so the reply is rejected.
                string[] parts = rawData.Split(',');

                if (parts.Length == 4)
                {
                    string[] ids = parts[1].Split('_');
                    if (ids.Length == 2 &&
                        Int32.TryParse(ids[0], out var platformId) && 
                        Int32.TryParse(ids[1], out var productId))
                    {
                        string[] versionInfo = parts[3].Split('_');
                        if (versionInfo.Length == 2)
                        {
                            // IsMatch is not anchored, so each pattern only requires a dotted
                            // number somewhere in the part. The firmware text is stored unchanged,
                            // while the USB part must also pass Version.TryParse.
                            var fwRegex = new Regex(@"([0-9])+\.([0-9])+\.([0-9])+");
                            var usbRegex =  new Regex(@"([0-9])+\.([0-9])+");

                            if (fwRegex.IsMatch(versionInfo[0]) &&
                                usbRegex.IsMatch(versionInfo[1]) &&
                                Version.TryParse(versionInfo[1], out var usbVer))
                            {
                                result = new IdnAsciiResp(rawData, parts[0], platformId, productId, parts[2], versionInfo[0], usbVer);
                            }
                        }
                    }
                }
            }

            return result;
        }

        #region IConnectionResp

        /// <summary>
        /// Always Informational, whatever the parsed content.
        /// </summary>
        public ConnectionStatusType ConnectionStatus => ConnectionStatusType.Informational;

        #endregion

        #region MetadataProvider

        [Obsolete("The property DeviceInfo is obsolete and will be removed in the next version.  Use the MetadataProvider provider property instead. Example: MetadataProvider.GetMetadata<IDeviceInfo>(null)")]
        public IDeviceInfo DeviceInfo => this;

        public IMetadataProvider MetadataProvider => this;

        /// <summary>
        /// Lists two pages, each with a null id, which is the only id GetMetadata&lt;T&gt;(string)
        /// accepts.
        /// </summary>
        public IReadOnlyCollection<MetadataPageId> GetAllPages()
        {
            // construct the list of metadata pages
            return new List<MetadataPageId>()
            {
                new MetadataPageId(typeof(IDeviceInfo), null),
                new MetadataPageId(typeof(IAppMetadata), null)
            };
        }

        #endregion

        #region IDeviceInfo

        /// <summary>
        /// Only the manufacturer, serial, firmware, platform, product and USB version come from the
        /// reply. The other members return NotAvailable or null.
        /// </summary>
        public int? DeviceId => null;
        public StringParam SerialNumber => new StringParam(_serial);
        public StringParam FirmwareVersion => new StringParam(_fwVer);
        public int? Platform => _platformId;
        public int? Product => _productId;
        public StringParam FriendlyName => StringParam.NotAvailable();
        public StringParam ComPortName => StringParam.NotAvailable();
        public StringParam DeviceDescription => StringParam.NotAvailable();
        public StringParam ManufacturerDescription => StringParam.NotAvailable();
        public StringParam ManufacturerName => new StringParam(_manuf);
        public RefParam<Version> UsbVersion => new RefParam<Version>(_usbVer);
        public int? UsbVid => null;
        public int? UsbPid => null;
        public DeviceStatus? Status => null;

        #endregion
        #region IAppMetadata

        /// <summary>
        /// These mirror the same parsed fields. The hardware version has no source in the reply and
        /// is built with a false flag and a null value.
        /// </summary>
        public RefParam<string?> AppManufacturer => new RefParam<string?>(_manuf);
        public int? AppPlatform => Platform;
        public int? AppProduct => Product;
        public RefParam<string?> AppSerial => new RefParam<string?>(_serial);
        public RefParam<string?> AppFirmwareVersion => new RefParam<string?>(_fwVer);
        public RefParam<Version?> AppUsbProtVersion => new RefParam<Version?>(_usbVer);
        public RefParam<string?> AppHardwareVersion => new RefParam<string?>(false, null);

        #endregion

        #region MetadataPage Shortcuts

        /// <summary>
        /// The class implements IMetadataPage twice, once for each metadata type, so each is
        /// implemented explicitly. Both return this instance, a null id and their own interface
        /// type.
        /// </summary>
        IDeviceInfo? IMetadataPage<IDeviceInfo>.GetData() => IDeviceInfoData;
        string? IMetadataPage<IDeviceInfo>.GetId() => IDeviceInfoId;
        Type IMetadataPage<IDeviceInfo>.GetMdType() => IDeviceInfoMdType;

        protected IDeviceInfo IDeviceInfoData => this;
        protected static string? IDeviceInfoId => null;
        protected static Type IDeviceInfoMdType => typeof(IDeviceInfo);



        IAppMetadata? IMetadataPage<IAppMetadata>.GetData() => IAppMetadataData;
        string? IMetadataPage<IAppMetadata>.GetId() => IAppMetadataId;
        Type IMetadataPage<IAppMetadata>.GetMdType() => IAppMetadataMdType;

        protected IAppMetadata IAppMetadataData => this;
        protected static string? IAppMetadataId => null;
        protected static Type IAppMetadataMdType => typeof(IAppMetadata);


        #endregion

        #region MetadataProvider

        /// <summary>
        /// A non-null id always yields default. With a null id, the pattern check succeeds only
        /// when the class implements IMetadataPage&lt;T&gt;, so T of IDeviceInfo or IAppMetadata
        /// returns this instance and any other T returns default.
        /// </summary>
        public T? GetMetadata<T>(string? id) where T : IMetadata
        {
            // return the metadata page with the corresponding type
            // return if sender page is requested, otherwise the item is null
            T? item = default;
            if (id == null)
            {
                if (this is IMetadataPage<T> page)
                {
                    item = page.GetData();
                }
            }

            return item;
        }

        /// <summary>
        /// Wraps the single page for T in a read-only list, or returns an empty list when
        /// GetMetadata&lt;T&gt;(null) finds none.
        /// </summary>
        public IReadOnlyCollection<T> GetMetadata<T>() where T : IMetadata
        {
            if (this.GetMetadata<T>(null) is var mdPage && mdPage != null)
            {
                return new ReadOnlyCollection<T>(new List<T>() {mdPage});
            }

            return new ReadOnlyCollection<T>(new List<T>());
        }

        /// <summary>
        /// Returns one entry, the instance itself, which implements both metadata interfaces.
        /// </summary>
        public IReadOnlyCollection<IMetadata> GetAllMetadata()
        {
            return new ReadOnlyCollection<IMetadata>(new List<IMetadata>() {this});
        }

        #endregion
    }
}
