using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Cbor.Headers
{
    /// <summary>
    /// Represents information about what's running on a device.  All headers share Manufacturer, Platform, and Firmware Version.
    /// Other fields will not exist in some headers.  For example, a Mini Jdl will include App because it's a mini app.  A Bootloader doesn't include App.
    /// This is useful for ReadFirmwareHeader requests.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "It's instantiated by the HeaderRespFactory")]
    public abstract class HeaderResp : CborResponse, IConnectionResp, IMetadataPage<IDeviceInfo>, IMetadataPage<IFwHeaderMetadata>, IDeviceInfo, IFwHeaderMetadata, IMetadataProvider
    {
        /// <summary>
        /// Manufacturer, platform and version are fixed at construction. Every other header field
        /// is filled in afterwards by Create and stays at its default if the device omits it.
        /// </summary>
        private readonly string _manufacturer;
        private readonly int _platform;
        private readonly string _firmwareVersion;
        /// <summary>
        /// These optional fields are skipped in JSON when they hold their default. GitStatus is a
        /// plain int, so a real status of 0 is left out, while CompileTime is int?, so 0 is written
        /// and only null is left out.
        /// </summary>
        private string _app;
        private byte[] _gitHash;
        private int? _compileTime;
        private string _gitBranch;
        private int _gitStatus;
        private string _userName;
        private string _computerName;
        private string _gccVersion;

        /// <summary>
        /// This is constructor for building.
        /// </summary>
        /// <param name="manufacturer"></param>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <param name="msg"></param>
        protected HeaderResp(string manufacturer, int platform, string version, Dictionary<string, object> msg)
            : base(msg)
        {
            _manufacturer = manufacturer;
            _platform = platform;
            _firmwareVersion = version;
        }

        /// <summary>
        /// Command Id.
        /// </summary>
        [JsonPropertyName("cmd"), JsonPropertyOrder(1)]
        public int Cmd => CmdId.Value;

        /// <inheritdoc/>
        [JsonIgnore]
        public override int? CmdId => 8; // Always 8 at this time

        /// <summary>
        /// Manufacturer that owns this header.
        /// </summary>
        [JsonPropertyName("manufacturer"), JsonPropertyOrder(2)]
        public string Manufacturer => _manufacturer;

        /// <summary>
        /// Device's platform.
        /// </summary>
        [JsonPropertyName("platform"), JsonPropertyOrder(3)]
        public int PlatformId => _platform;

        /// <summary>
        /// Device's firmware version.
        /// </summary>
        [JsonPropertyName("version"), JsonPropertyOrder(4)]
        public string FirmwareVersion => _firmwareVersion;

        /// <summary>
        /// App is the type of the header.
        /// For example, an app might be "MiniApp" or "MiniBootloader".
        /// Exists on app headers, but not on a bootloader header.
        /// </summary>
        [JsonPropertyName("app"), JsonPropertyOrder(5), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string App { get => _app; private set => _app = value; }

        /// <summary>
        /// Git hash of the build.
        /// Exists on app headers, but not on a bootloader header.
        /// </summary>
        [JsonPropertyName("gitHash"), JsonPropertyOrder(6), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public byte[] GitHash { get => _gitHash; private set => _gitHash = value; }

        /// <summary>
        /// Date and time of the build 
        /// </summary>
        [JsonPropertyName("compileTime"), JsonPropertyOrder(7), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? CompileTime { get => _compileTime; private set => _compileTime = value; }

        /// <summary>
        /// Git Branch used in build.
        /// </summary>
        [JsonPropertyName("gitBranch"), JsonPropertyOrder(8), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string GitBranch { get => _gitBranch; private set => _gitBranch = value; }

        /// <summary>
        /// Git status of the build.
        /// </summary>
        [JsonPropertyName("gitStatus"), JsonPropertyOrder(9), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int GitStatus { get => _gitStatus; private set => _gitStatus = value; }

        /// <summary>
        /// User Name from building machine
        /// </summary>
        [JsonPropertyName("userName"), JsonPropertyOrder(10), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string UserName { get => _userName; private set => _userName = value; }

        /// <summary>
        /// Computer name from building machine.
        /// </summary>
        [JsonPropertyName("computerName"), JsonPropertyOrder(11), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string ComputerName { get => _computerName; private set => _computerName = value; }

        /// <summary>
        /// The version of GCC that compiled this image.
        /// </summary>
        [JsonPropertyName("gccVersion"), JsonPropertyOrder(12), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string GccVersion { get => _gccVersion; private set => _gccVersion = value; }

        /// <inheritdoc/>
        [JsonIgnore]
        public override string Result
        {
            get
            {
                JsonSerializerOptions jso = new JsonSerializerOptions
                {
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                };

                // The generic argument is inferred as HeaderResp, so only properties declared on
                // HeaderResp and its base types are written. A property added only in a subclass
                // would not appear. Interface members are marked JsonIgnore and stay out.
                return JsonSerializer.Serialize(this, jso);
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Only the three required fields are listed. The optional fields show up only inside
            // the raw part.
            return $"{GetType().Name}: <manufacturer: {_manufacturer}, platform: {_platform}, firmwareVersion: {_firmwareVersion}, raw: {base.ToString()}>";
        }

        /// <summary>
        /// Create a response.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="dataDict"></param>
        public static void Create(HeaderResp response, Dictionary<string, object> dataDict)
        {
            // Fills the optional fields onto a response that is already built. A key that is
            // missing or holds an unexpected type is skipped without error, and the field keeps
            // its default.
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (dataDict == null)
            {
                throw new ArgumentNullException(nameof(dataDict));
            }

            // Optional properties that some headers will have, but not all.
            if (dataDict.TryGetValue("app", out object appObj))
            {
                if (appObj is string appStr)
                {
                    response.App = appStr;
                }
            }

            if (dataDict.TryGetValue("gitHash", out object gitHashObj))
            {
                if (gitHashObj is byte[] gitHash)
                {
                    response.GitHash = gitHash;
                }
            }

            if (dataDict.TryGetValue("compileTime", out object compileTimeObj))
            {
                // Only a boxed int is taken. A compile time decoded as uint, long or any other
                // numeric type is ignored, and CompileTime stays null.
                if (compileTimeObj is int compileTime)
                {
                    response.CompileTime = compileTime;
                }
            }

            // Key spellings must match the device exactly. These two use a space, the next two are
            // upper case, and the compiler version arrives as "gccVer".
            if (dataDict.TryGetValue("git branch", out object gitBranchObj))
            {
                if (gitBranchObj is string gitBranch)
                {
                    response.GitBranch = gitBranch;
                }
            }

            if (dataDict.TryGetValue("git status", out object gitStatusObj))
            {
                // Only a boxed int is taken. Any other numeric type leaves GitStatus at 0, which
                // also drops it from the JSON.
                if (gitStatusObj is int gitStatus)
                {
                    response.GitStatus = gitStatus;
                }
            }

            if (dataDict.TryGetValue("USERNAME", out object usernameObj))
            {
                if (usernameObj is string username)
                {
                    response.UserName = username;
                }
            }

            if (dataDict.TryGetValue("COMPUTERNAME", out object computernameObj))
            {
                if (computernameObj is string computername)
                {
                    response.ComputerName = computername;
                }
            }

            if (dataDict.TryGetValue("gccVer", out object gccVersionObj))
            {
                if (gccVersionObj is string gccVersion)
                {
                    response.GccVersion = gccVersion;
                }
            }
        }

        /// <inheritdoc/>
        [JsonIgnore]
        public ConnectionStatusType ConnectionStatus => ConnectionStatusType.Informational; // We don't know anything about the state of the device based on this response

        /// <inheritdoc/>
        [JsonIgnore]
        [Obsolete("The property DeviceInfo is obsolete and will be removed in the next version.  Use the MetadataProvider provider property instead. Example: MetadataProvider.GetMetadata<IDeviceInfo>(null)")]
        public IDeviceInfo DeviceInfo => this;

        /// <inheritdoc/>
        [JsonIgnore]
        public IMetadataProvider MetadataProvider => this;

        /// <inheritdoc/>
        public IReadOnlyCollection<MetadataPageId> GetAllPages()
        {
            // The device-info page has a null id. The firmware-header id comes from the subclass,
            // so the two header types list different ids.
            return new List<MetadataPageId>
            {
                new MetadataPageId(typeof(IDeviceInfo), null),
                new MetadataPageId(typeof(IFwHeaderMetadata), IFwHeaderMetadataId),
            };
        }

        #region DeviceInfo

        /// <inheritdoc/>
        [JsonIgnore]
        public int? DeviceId => null;

        /// <inheritdoc/>
        [JsonIgnore]
        public StringParam SerialNumber => StringParam.NotAvailable();

        /// <summary>
        /// This is an explicit implementation because the public FirmwareVersion is a string and
        /// IDeviceInfo wants a StringParam. JSON keeps the plain string.
        /// </summary>
        [JsonIgnore]
        StringParam IDeviceInfo.FirmwareVersion => new StringParam(_firmwareVersion);

        /// <inheritdoc/>
        [JsonIgnore]
        public int? Platform => _platform;

        /// <inheritdoc/>
        [JsonIgnore]
        public int? Product => null;

        /// <inheritdoc/>
        [JsonIgnore]
        public StringParam FriendlyName => StringParam.NotAvailable();

        /// <inheritdoc/>
        [JsonIgnore]
        public StringParam ComPortName => StringParam.NotAvailable();

        /// <inheritdoc/>
        [JsonIgnore]
        public StringParam DeviceDescription => StringParam.NotAvailable();

        /// <inheritdoc/>
        [JsonIgnore]
        public StringParam ManufacturerDescription => StringParam.NotAvailable();

        /// <inheritdoc/>
        [JsonIgnore]
        public StringParam ManufacturerName => StringParam.NotAvailable();

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<Version> UsbVersion => new RefParam<Version>();

        /// <inheritdoc/>
        [JsonIgnore]
        public int? UsbVid => null;

        /// <inheritdoc/>
        [JsonIgnore]
        public int? UsbPid => null;

        /// <inheritdoc/>
        [JsonIgnore]
        public DeviceStatus? Status => null;

        #endregion DeviceInfo

        #region FrameworkHeader

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<string> ImgManufacturer => new RefParam<string>(_manufacturer);

        /// <inheritdoc/>
        [JsonIgnore]
        public int? ImgPlatform => _platform;

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<string> ImgFirmwareVersion => new RefParam<string>(_firmwareVersion);

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<string> ImgAppType => new RefParam<string>(_app);

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<byte[]> ImgGitHash => new RefParam<byte[]>(_gitHash);

        /// <inheritdoc/>
        [JsonIgnore]
        public int? ImgCompileTime => _compileTime;

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<string> ImgGitBranch => new RefParam<string>(_gitBranch);

        /// <inheritdoc/>
        [JsonIgnore]
        public int? ImgGitStatus => _gitStatus;

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<string> ImgUserName => new RefParam<string>(_userName);

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<string> ImgComputerName => new RefParam<string>(_computerName);

        /// <inheritdoc/>
        [JsonIgnore]
        public RefParam<string> ImgCompilerVersion => new RefParam<string>(_gccVersion);

        #endregion FrameworkHeader

        string IMetadataPage<IDeviceInfo>.GetId() => IDeviceInfoId;

        protected static string IDeviceInfoId => null;

        Type IMetadataPage<IDeviceInfo>.GetMdType() => IDeviceInfoMdType;

        protected static Type IDeviceInfoMdType => typeof(IDeviceInfo);

        IDeviceInfo IMetadataPage<IDeviceInfo>.GetData() => IDeviceInfoData;

        protected IDeviceInfo IDeviceInfoData => this;

        string IMetadataPage<IFwHeaderMetadata>.GetId() => IFwHeaderMetadataId;

        /// <summary>
        /// The base returns null. The bootloader subclasses override this with their own page id.
        /// </summary>
        protected virtual string IFwHeaderMetadataId => null;

        Type IMetadataPage<IFwHeaderMetadata>.GetMdType() => IFwHeaderMetadataMdType;

        protected static Type IFwHeaderMetadataMdType => typeof(IFwHeaderMetadata);

        /// <inheritdoc/>
        IFwHeaderMetadata IMetadataPage<IFwHeaderMetadata>.GetData() => IFwHeaderMetadataData;

        protected IFwHeaderMetadata IFwHeaderMetadataData => this;

        /// <inheritdoc/>
        public T GetMetadata<T>(string id) where T: IMetadata
        {
            // A null id serves each page, and so does the page's own id as GetAllPages lists it.
            // Any other id returns default.
            T metadataObj = default;

            if (id is null || (this is IMetadataPage<T> page && id == page.GetId()))
            {
                // Data is returned only when T is one of the page types this class implements. For
                // any other T the result is default.
                if (this is IMetadataPage<T> mdPage)
                {
                    metadataObj = mdPage.GetData();
                }
            }

            return metadataObj;
        }

        /// <inheritdoc/>
        public IReadOnlyCollection<T> GetMetadata<T>() where T : IMetadata
        {
            // GetMetadata is evaluated twice. The collection always holds either one item or none.
            if (GetMetadata<T>(null) is not null)
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<T>(new List<T> { GetMetadata<T>(null) });
            }
            else
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<T>(new List<T>());
            }
        }

        /// <inheritdoc/>
        public IReadOnlyCollection<IMetadata> GetAllMetadata()
        {
            // The single entry is this object, which serves as both the device-info and the
            // firmware-header metadata.
            return new System.Collections.ObjectModel.ReadOnlyCollection<IMetadata>(new List<IMetadata>() { this });
        }
    }
}
