using customizerLib;
using System;
using System.Collections.Generic;

namespace ZenteVel.Package.Manifest
{
  /// <summary>
  /// Class that defines a device and its firmware specs
  /// </summary>
  public class DeviceFwSpecs
  {
    /// <summary>
    /// Holds at most one version per firmware type.
    /// </summary>
    private readonly string _DeviceKey;
    private readonly Dictionary<FwType, CVersion> _FwOnDevice = new Dictionary<FwType, CVersion>(1);

    /// <summary>
    /// Version and DeviceKey are required. Both null checks run before any field is set.
    /// </summary>
    public DeviceFwSpecs(string DeviceKey, FwType Firmware, CVersion Version)
    {
      if (Version == null)
      {
        throw new ArgumentNullException("Version");
      }

      if (DeviceKey == null)
      {
        throw new ArgumentNullException("DeviceKey");
      }

      _DeviceKey = DeviceKey;

      Add(Firmware, Version);
    }

    /// <summary>
    /// Add a capability to the spec
    /// </summary>
    /// <param name="Type"></param>
    /// <param name="Version"></param>
    /// <returns>True on success. A firmware entry already exists otherwise.</returns>
    public bool Add(FwType Type, CVersion Version)
    {
      if (Version == null)
      {
        throw new ArgumentNullException("Version");
      }

      bool ret = false;
      // The first version added for a type wins. Later calls for that type leave it unchanged and
      // return false.
      if (_FwOnDevice.ContainsKey(Type) == false)
      {
        _FwOnDevice.Add(Type, Version);
        ret = true;
      }
      return ret;
    }

    public string DeviceKey { get { return _DeviceKey; } }

    /// <summary>
    /// Null when the device reports no firmware of that type.
    /// </summary>
    public CVersion GetVersion(FwType Type)
    {
      CVersion returnVal;
      _FwOnDevice.TryGetValue(Type, out returnVal);
      return returnVal;
    }
  }
}
