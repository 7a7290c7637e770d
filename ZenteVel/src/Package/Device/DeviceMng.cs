using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using customizerLib;
using ZenteVel.Package.Manifest;

namespace ZenteVel.Package.Device
{
    /// <summary>
    /// A device type as its device file in the packages describes it, read through
    /// ConfigManifestMng.GetDeviceIo:
    /// &lt;Device Key="K" Version="1.0" MemoryMap="MM"&gt;
    ///   &lt;HwId Vid="1155" Pid="57105"/&gt;
    ///   &lt;MemoryMapVersion Version="1.0"&gt;&lt;Firmware Version="2.1"/&gt;&lt;/MemoryMapVersion&gt;
    ///   &lt;ConvertTo Key="OtherKey"/&gt;
    /// &lt;/Device&gt;
    /// Managers are created once per key and kept.
    /// </summary>
    public class DeviceMng
    {
        private static readonly Dictionary<string, DeviceMng> _Managers = new Dictionary<string, DeviceMng>();

        private readonly XElement _Device;

        private DeviceMng(string Key, XElement Device)
        {
            this.Key = Key;
            _Device = Device;
            MemoryMap = (string)Device.Attribute("MemoryMap");
        }

        public static IEnumerable<DeviceMng> Managers
        {
            get
            {
                lock (_Managers)
                {
                    return _Managers.Values.ToList();
                }
            }
        }

        public string Key { get; }

        /// <summary>
        /// Key of the device's memory map; null when its file names none.
        /// </summary>
        public string MemoryMap { get; }

        public static DeviceMng Create(string Key)
        {
            lock (_Managers)
            {
                DeviceMng mng;
                if (!_Managers.TryGetValue(Key, out mng))
                {
                    using (Stream file = ConfigManifestMng.Get().GetDeviceIo(Key))
                    {
                        mng = new DeviceMng(Key, file == null ? new XElement("Device") : XElement.Load(file));
                    }
                    _Managers.Add(Key, mng);
                }
                return mng;
            }
        }

        public static void PreLoadAll()
        {
            foreach (string key in ConfigManifestMng.Get().GetAllDeviceKeys())
            {
                Create(key);
            }
        }

        /// <summary>
        /// Firmware versions that carry the given memory map version; null when none.
        /// </summary>
        public List<CVersion> GetFirmwareVersions(CVersion MemMapVersion)
        {
            List<CVersion> versions = _Device.Elements("MemoryMapVersion")
                .Where(x => new CVersion((string)x.Attribute("Version")).IsEqual(MemMapVersion))
                .SelectMany(x => x.Elements("Firmware"))
                .Select(x => new CVersion((string)x.Attribute("Version")))
                .ToList();
            return versions.Count == 0 ? null : versions;
        }

        /// <summary>
        /// True when a device of this type may be reprogrammed as TargetKey.
        /// </summary>
        public bool AllowedToConvertDevice(string TargetKey)
        {
            return _Device.Elements("ConvertTo").Any(x => (string)x.Attribute("Key") == TargetKey);
        }
    }
}
