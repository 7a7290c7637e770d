/*
 * Holds the manifest record for one config file in a package and answers which devices and memory
 * map versions it serves. The full constructor copies fields from the package location and the
 * parsed config info, and Convert maps them back to a config info object. ConfigManifestMng calls
 * DeviceSupported and MemMapVersionSupported when it filters configs.
 */
using customizerLib;
using ZenteVel.ConfigMng;
using System.Collections.Generic;

namespace ZenteVel.Package.Manifest
{
  public class ConfigManifestDef : ManifestBase
  {
    public ConfigManifestDef()
    {
    }

    public ConfigManifestDef(PackageComponentLocation MufInfo, ConfigXmlInfo ConfigInfo, string BasePath)
    {
      FileName = MufInfo.FileName;
      FileUrl = MufInfo.Url;
      // Unlike the other manifest kinds, the package URL here is the base path followed by the
      // component's Url.
      PackageUrl = BasePath + MufInfo.Url;
      Key = ConfigInfo.Key;
      Version = ConfigInfo.Version;
      Rank = ConfigInfo.Rank;
      Devices = ConfigInfo.DeviceKeys;
      MemoryMapKey = ConfigInfo.MemoryMap;
      MemoryMapVersions = ConfigInfo.MemMapVersions;

      ConfigNameCultureKey = ConfigInfo.ConfigNameCultureKey;
      ConfigVersionCultureKey = ConfigInfo.ConfigVersionCultureKey;
      MemMapCultureKey = ConfigInfo.MemMapCultureKey;
      MemMapVersionCultureKeys = ConfigInfo.MemMapVersionCultureKeys;
    }

    public List<CVersion> MemoryMapVersions { get; set; }

    public string Key { get; set; }
    public int Rank { get; set; }
    public List<string> Devices { get; set; }

    public string ConfigNameCultureKey { get; set; }
    public string ConfigVersionCultureKey { get; set; }
    public string MemMapCultureKey { get; set; }
    public List<string> MemMapVersionCultureKeys { get; set; }

    /// <summary>
    /// Exact, case-sensitive ordinal match against each device key.
    /// </summary>
    public bool DeviceSupported(string Key)
    {
      foreach (string device in Devices)
      {
        if (device.Equals(Key, System.StringComparison.Ordinal))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// True as soon as any device key of this config also appears in Keys; an empty Keys or an
    /// empty Devices gives false.
    /// </summary>
    public bool DeviceSupported(List<string> Keys)
    {
      foreach (string device in Devices)
      {
        if (Keys.Exists(x => x == device) == true)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A null version list means no restriction, so every memory map version is accepted, while an
    /// empty list accepts none.
    /// </summary>
    public bool MemMapVersionSupported(CVersion MemMapVersion)
    {
      if (MemoryMapVersions == null)
      {
        return true;
      }

      foreach (CVersion version in MemoryMapVersions)
      {
        if (version.IsEqual(MemMapVersion))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The Devices, MemoryMapVersions and MemMapVersionCultureKeys lists go to the result as the
    /// same references, so changes through either object show in both.
    /// </summary>
    public ConfigXmlInfo Convert()
    {
      return new ConfigXmlInfo
      {
        Key = Key,
        Version = Version,
        Rank = Rank,
        DeviceKeys = Devices,
        MemoryMap = MemoryMapKey,
        MemMapVersions = MemoryMapVersions,
        ConfigNameCultureKey = ConfigNameCultureKey,
        ConfigVersionCultureKey = ConfigVersionCultureKey,
        MemMapCultureKey = MemMapCultureKey,
        MemMapVersionCultureKeys = MemMapVersionCultureKeys,
      };
    }
  }
}
