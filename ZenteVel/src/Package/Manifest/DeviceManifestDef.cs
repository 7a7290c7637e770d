/*
 * Describes a device file in a package together with the HID vendor and product ID pairs that
 * identify the hardware. Both constructors start with an empty HwIds list, which Add and AddRange
 * extend. Convert copies the key, version, IDs and memory map key into a device info object, and
 * ConfigManifestMng searches HwIds to find a device by Vid and Pid.
 */
using ZenteVel.Package.Device;
using System;
using System.Collections.Generic;

namespace ZenteVel.Package.Manifest
{
  public class DeviceManifestDef : ManifestBase
  {
    private List<HidHwId> _HwIds;

    public DeviceManifestDef()
    {
      CommonInit();
    }

    public DeviceManifestDef(PackageComponentLocation MufInfo, DeviceXmlInfo DeviceInfo, string BasePath)
    {
      if (MufInfo == null)
      {
        throw new ArgumentNullException("MufInfo");
      }
      if (DeviceInfo == null)
      {
        throw new ArgumentNullException("DeviceInfo");
      }

      FileName = MufInfo.FileName;
      FileUrl = MufInfo.Url;
      // The package URL is the base path alone, not joined with the component Url.
      PackageUrl = BasePath;
      Key = DeviceInfo.Key;
      Version = DeviceInfo.Version;
      MemoryMapKey = DeviceInfo.MemoryMap;
      CommonInit();
    }

    private void CommonInit()
    {
      _HwIds = new List<HidHwId>(1);
    }

    public string Key { get; set; }

    public List<HidHwId> HwIds { get { return _HwIds; } }

    public void Add(HidHwId HwId)
    {
      _HwIds.Add(HwId);
    }

    public void AddRange(List<HidHwId> HwIds)
    {
      _HwIds.AddRange(HwIds);
    }

    public DeviceXmlInfo Convert()
    {
      DeviceXmlInfo conversion = new DeviceXmlInfo { Key = Key, Version = Version };
      conversion.AddRange(HwIds);
      conversion.MemoryMap = MemoryMapKey;

      return conversion;
    }

    /// <summary>
    /// Given a Vid and Pid returns true if matching of HwId exists
    /// </summary>
    public bool Contains(int Vid, int Pid)
    {
      // Same test as HidHwId.Equals, run over every ID.
      foreach (HidHwId id in _HwIds)
      {
        if (id.Vid == Vid && id.Pid == Pid)
        {
          return true;
        }
      }

      return false;
    }
  }

  public class HidHwId
  {
    public HidHwId(int Vid, int Pid)
    {
      this.Vid = Vid;
      this.Pid = Pid;
    }

    public int Vid { get; }

    public int Pid { get; }

    /// <summary>
    /// An overload taking the two numbers, not an override of object.Equals, so collections
    /// comparing HidHwId objects still use reference equality.
    /// </summary>
    public bool Equals(int Vid, int Pid)
    {
      if (this.Vid == Vid && this.Pid == Pid)
      {
        return true;
      }

      return false;
    }
  }
}
