/*
 * Collects the config, culture, device, conversion and firmware manifest entries found in packages
 * and serves them by key, including streams of their files read out of the package zip. A single
 * shared instance is stored with Set, but Get hands it out only after InitFinished has run on it,
 * so during loading callers must hold the instance they created. The file and zip factories, given
 * to the constructor or through FileAccess and ZipAccess, must be set before any Io method or the
 * firmware Add is called. Each Add keeps one entry per key and lets only a strictly newer version
 * replace it.
 */
using customizerLib;
using ZenteVel.ConfigMng;
using ZenteVel.FileAccess;
using ZenteVel.FileAccess.Package;
using ZenteVel.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenteVel.Package.Manifest
{
  public class ConfigManifestMng
  {
    /// <summary>
    /// Shared instance; Get returns null while it is unset or not yet marked finished.
    /// </summary>
    private static ConfigManifestMng _Singleton;
    private bool _IsInit = false;
    private List<String> _Packages = new List<string>();
    private readonly List<ConfigManifestDef> _Configs = new List<ConfigManifestDef>();
    private readonly List<CultureManifestDef> _Cultures = new List<CultureManifestDef>();
    private readonly List<DeviceManifestDef> _Devices = new List<DeviceManifestDef>();
    private readonly List<ConversionManifestDef> _Conversions = new List<ConversionManifestDef>();
    /// <summary>
    /// Firmware definitions go to a separate manager, which Add(FwManifestDef) fills after
    /// attaching file access.
    /// </summary>
    private readonly FwManifestMng _FirmwareManager = new FwManifestMng();
    private IFileIoFactory _File;
    private IZipFactory _Zip;

    /// <summary>
    /// Leaves both factories null; set them through FileAccess and ZipAccess before reading any
    /// package.
    /// </summary>
    public ConfigManifestMng() { }

    public ConfigManifestMng(IFileIoFactory File, IZipFactory Zip)
    {
      _File = File;
      _Zip = Zip;
    }

    public static void Set(ConfigManifestMng mng)
    {
      _Singleton = mng;
    }

    public static ConfigManifestMng Get()
    {
      if (_Singleton == null || _Singleton._IsInit == false)
        return null;
      return _Singleton;
    }

    /// <summary>
    /// Sets the ConfigIO to use when resolving files in a package
    /// </summary>
    public IFileIoFactory FileAccess
    {
      set { _File = value; }
    }

    public IZipFactory ZipAccess
    {
      set { _Zip = value; }
    }

    public List<string> Packages
    {
      get { return _Packages; }
    }

    public List<ConfigManifestDef> Configs
    {
      get { return _Configs; }
    }

    public List<CultureManifestDef> Cultures
    {
      get { return _Cultures; }
    }

    public List<DeviceManifestDef> Devices
    {
      get { return _Devices; }
    }

    public List<ConversionManifestDef> Conversions
    {
      get { return _Conversions; }
    }

    public FwManifestMng FirmwareManager
    {
      get { return _FirmwareManager; }
    }

    /// <summary>
    /// Once the init process is over, we allow this to get returned from the static get method.
    /// Until that point during init, we want to effectively allow only the file io retaining functionality to access it
    /// </summary>
    public void InitFinished()
    {
      _IsInit = true;
    }

    public void Add(FwManifestDef Def)
    {
      // Gives the firmware definition its own reader over the package file and entry path before
      // it is stored, so the stored definition can read its file by itself.
      Def.AddFileAccess(new ZipEntryReadOnlyAccess(_File.Create(Def.PackageUrl), _Zip.Create(), Def.FilePathInPackage));
      FirmwareManager.Add(Def);
    }

    /// <summary>
    /// Helper to add a range of defs to the manager
    /// </summary>
    /// <param name="Defs"></param>
    public void AddRange(List<FwManifestDef> Defs)
    {
      foreach (FwManifestDef def in Defs)
      {
        Add(def);
      }
    }

    public void AddPackagePath(string PackagePath)
    {
      // Guards against a null list; paths are appended in call order and duplicates are kept.
      if (_Packages == null)
      {
        _Packages = new List<string>(1);
      }
      _Packages.Add(PackagePath);
    }

    /// <summary>
    /// Keeps one config per Key: when Key is already stored, the new def replaces it only if its
    /// Version.IsGreaterThan the stored one, and the replacement is removed and then appended, so
    /// it moves to the end of the list; an equal or lower version is ignored.
    /// </summary>
    public void Add(ConfigManifestDef DefToAdd)
    {
      ConfigManifestDef configDef = GetConfig(DefToAdd.Key);
      if (configDef == null)
      {
        Configs.Add(DefToAdd);
      }
      else
      {
        if (DefToAdd.Version.IsGreaterThan(configDef.Version) == true)
        {
          Configs.Remove(configDef);
          Configs.Add(DefToAdd);
        }
      }
    }

    public void Add(CultureManifestDef DefToAdd)
    {
      // Cultures are unique per memory map key and type pair, not per single key; the same
      // newer-version rule applies.
      CultureManifestDef cultureDef = GetCulture(DefToAdd.MemoryMapKey, DefToAdd.Type);
      if (cultureDef == null)
      {
        Cultures.Add(DefToAdd);
      }
      else
      {
        if (DefToAdd.Version.IsGreaterThan(cultureDef.Version) == true)
        {
          Cultures.Remove(cultureDef);
          Cultures.Add(DefToAdd);
        }
      }
    }

    public void Add(DeviceManifestDef DefToAdd)
    {
      DeviceManifestDef deviceDef = GetDevice(DefToAdd.Key);
      if (deviceDef == null)
      {
        Devices.Add(DefToAdd);
      }
      else
      {
        if (DefToAdd.Version.IsGreaterThan(deviceDef.Version) == true)
        {
          Devices.Remove(deviceDef);
          Devices.Add(DefToAdd);
        }
      }
    }

    public void Add(ConversionManifestDef DefToAdd)
    {
      ConversionManifestDef conversionDef = GetConversion(DefToAdd.Key);
      if (conversionDef == null)
      {
        Conversions.Add(DefToAdd);
      }
      else
      {
        if (DefToAdd.Version.IsGreaterThan(conversionDef.Version) == true)
        {
          Conversions.Remove(conversionDef);
          Conversions.Add(DefToAdd);
        }
      }
    }

    public ConfigManifestDef GetConfig(string Key)
    {
      // First entry whose Key equals the argument under string ==, or null when none does.
      return _Configs.Find(x =>
      {
        if (x.Key == Key)
        {
          return true;
        }
        return false;
      });
    }

    public Stream GetConfigIo(string Key)
    {
      ConfigManifestDef configDef = GetConfig(Key);
      if (configDef == null)
      {
        return null;
      }
      else
      {
        MemoryStream ms;
        // The whole package is opened through the file factory, the zip is read from it and the
        // entry at FilePathInPackage is taken as its own stream, which is rewound to the start
        // before it is returned.
        using (MemoryStream zipFile = _File.Create().OpenSync(configDef.PackageUrl))
        {
          IZip zip = _Zip.Create();
          zip.Open(zipFile);
          ms = zip[configDef.FilePathInPackage];
        }
        ms.Position = 0;
        return ms;
      }
    }

    /// <summary>
    /// Given a key and a Version retrieves the configs, if probable.
    /// </summary>
    public List<ConfigManifestDef> GetConfigs(string Key, CVersion MemoryMapVersion)
    {
      if (Key == null)
      {
        throw new ArgumentNullException("Key");
      }
      if (MemoryMapVersion == null)
      {
        throw new ArgumentNullException("MemoryMapVersion");
      }

      // A config qualifies when its device list holds Key exactly and its memory map versions
      // allow the given version.
      List<ConfigManifestDef> configs = Configs.FindAll(x =>
      {
        if (x.DeviceSupported(Key) == true && x.MemMapVersionSupported(MemoryMapVersion) == true)
        {
          return true;
        }
        return false;
      });

      //order by rank
      configs = configs.OrderByDescending(x => x.Rank).ToList();

      // Highest Rank comes first; OrderByDescending is stable, so configs with equal Rank keep
      // their list order. No match gives null, not an empty list.
      if (configs.Count == 0)
      {
        return null;
      }

      return configs;
    }

    public CultureManifestDef GetCulture(string MemoryMapKey, string Type)
    {
      return _Cultures.Find(x =>
      {
        if (x.MemoryMapKey == MemoryMapKey && x.Type == Type)
        {
          return true;
        }
        return false;
      });
    }

    public Stream GetCultureIo(string MemMapKey, string CultureType)
    {
      CultureManifestDef cultureManifestDef = GetCulture(MemMapKey, CultureType);
      if (cultureManifestDef == null)
      {
        return null;
      }
      else
      {
        MemoryStream ms;
        // Same zip read as GetConfigIo, located by memory map key and culture type.
        using (MemoryStream zipFile = _File.Create().OpenSync(cultureManifestDef.PackageUrl))
        {
          IZip zip = _Zip.Create();
          zip.Open(zipFile);
          ms = zip[cultureManifestDef.FilePathInPackage];
        }
        ms.Position = 0;
        return ms;
      }
    }

    /// <summary>
    /// returns all unqiue, culture type, strings
    /// </summary>
    public List<string> GetCultureTypes()
    {
      // Collects Type strings with ordinal comparison in first-seen order, so types en, de, en
      // give [en, de]; with no cultures the result is null.
      List<string> types = new List<string>(1);
      foreach (CultureManifestDef cultureDef in Cultures)
      {
        if (types.Exists(x => x.Equals(cultureDef.Type, StringComparison.Ordinal)) == false)
        {
          types.Add(cultureDef.Type);
        }
      }
      if (types.Count == 0)
      {
        return null;
      }
      return types;
    }

    public DeviceManifestDef GetDevice(string Key)
    {
      return _Devices.Find(x =>
      {
        if (x.Key == Key)
        {
          return true;
        }
        return false;
      });
    }

    /// <summary>
    /// Given a Vid and Pid will return the matching device.
    /// If not found a null is returned.
    /// </summary>
    /// <param name="Vid"></param>
    /// <param name="Pid"></param>
    /// <returns></returns>
    public DeviceManifestDef GetDevice(int Vid, int Pid)
    {
      // Returns the first device whose HwIds hold the Vid and Pid pair; if several devices list
      // the same pair, list order decides.
      return _Devices.Find(x =>
      {
        if (x.HwIds.Exists(y => y.Equals(Vid, Pid)) == true)
        {
          return true;
        }

        return false;
      });
    }

    public Stream GetDeviceIo(string Key)
    {
      DeviceManifestDef deviceDef = GetDevice(Key);
      if (deviceDef == null)
      {
        // An unknown key is logged and answered with null.
        Log.Logger.LogEvent(LogEventType.Error, 0, "Device key {0} could not be found.", Key);
        return null;
      }
      else
      {
        MemoryStream ms;
        using (MemoryStream zipFile = _File.Create().OpenSync(deviceDef.PackageUrl))
        {
          if (zipFile == null)
          {
            Log.Logger.LogEvent(LogEventType.Error, 0, "Zip is null or does not exist at path: {0}.", deviceDef.PackageUrl);
          }
          IZip zip = _Zip.Create();
          zip.Open(zipFile);
          ms = zip[deviceDef.FilePathInPackage];
        }
        // A missing entry in the package is logged and raised as InvalidOperationException instead
        // of returning null.
        if (ms == null)
        {
          Log.Logger.LogEvent(LogEventType.Error, 0, "Filestream is null when opening file for device key {0}. Package URL: {1}. PackagePath: {2}", Key, deviceDef.PackageUrl, deviceDef.FilePathInPackage);
          throw new InvalidOperationException("The Device XML file could not be opened for the device key: " + Key + ".");
        }

        ms.Position = 0;
        return ms;
      }
    }

    public List<DeviceManifestDef> GetAllDevices()
    {
      // Hands out the live list, so changes made by callers alter the manager's contents.
      return _Devices;
    }

    public List<string> GetAllDeviceKeys()
    {
      // Keys in the list's current order, which changes when a newer version replaces an entry.
      List<string> keys = new List<string>(Devices.Count);
      foreach (DeviceManifestDef device in Devices)
      {
        keys.Add(device.Key);
      }
      return keys;
    }



    public ConversionManifestDef GetConversion(string Key)
    {
      return _Conversions.Find(x =>
      {
        if (x.Key == Key)
        {
          return true;
        }
        return false;
      });
    }

    public Stream GetConversionIo(string Key)
    {
      ConversionManifestDef conversionDef = GetConversion(Key);
      if (conversionDef == null)
      {
        return null;
      }
      else
      {
        MemoryStream ms;
        // Same zip read as GetConfigIo, for the conversion entry stored under Key.
        using (MemoryStream zipFile = _File.Create().OpenSync(conversionDef.PackageUrl))
        {
          IZip zip = _Zip.Create();
          zip.Open(zipFile);
          ms = zip[conversionDef.FilePathInPackage];
        }
        ms.Position = 0;
        return ms;
      }
    }
  }
}
