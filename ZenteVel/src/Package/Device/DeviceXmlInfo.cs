using System.Collections.Generic;
using customizerLib;
using ZenteVel.Package.Manifest;

namespace ZenteVel.Package.Device
{
    /// <summary>
    /// Descriptor of a device file: its key, version, memory map and USB ids.
    /// </summary>
    public class DeviceXmlInfo
    {
        private readonly List<HidHwId> _HwIds = new List<HidHwId>();

        public string Key { get; set; }

        public CVersion Version { get; set; }

        public string MemoryMap { get; set; }

        public List<HidHwId> HwIds
        {
            get { return _HwIds; }
        }

        public void AddRange(List<HidHwId> HwIds)
        {
            _HwIds.AddRange(HwIds);
        }
    }
}
