/*
 * Decides, for one firmware type and version on one device key, whether a device's reported
 * firmware makes this install apply; FwManifestDef.Find calls Compare through each install tip.
 */
using customizerLib;
using System;

namespace ZenteVel.Package.Manifest
{
  /// <summary>Compares a firmware install definition against a device specification</summary>
  public class FwInstallCompare : IFwInstallCompare
  {
    private readonly FwType _FwType;
    private readonly CVersion _Version;
    private readonly string _DeviceKey;

    public FwInstallCompare(string DeviceKey, FwType FirmwareType, CVersion Version)
    {
      if (DeviceKey == null)
      {
        throw new ArgumentNullException("DeviceKey");
      }

      if (Version == null)
      {
        throw new ArgumentNullException("Version");
      }

      _DeviceKey = DeviceKey;
      _FwType = FirmwareType;
      _Version = Version;
    }

    public string DeviceKey { get { return _DeviceKey; } }

    public FwType FirmwareType { get { return _FwType; } }

    public CVersion Version { get { return _Version; } }

    /// <summary>Compares the specification given to what is defined internally.</summary>
    public FwInstallCompareRetVal Compare(DeviceFwSpecs FwSpecs)
    {
      if (FwSpecs == null)
      {
        throw new ArgumentNullException("FwSpecs");
      }

      bool retVal;
      var fw = FwSpecs.GetVersion(_FwType);
      // Value needs the same device key and a reported version strictly above the stored one.
      retVal = FwSpecs.DeviceKey == _DeviceKey && (fw != null && fw > _Version);

      // A missing reported version is an error; so is a reported version without a revision that
      // equals the stored one apart from the patch while the stored one has a revision.
      bool isError = fw == null ? true : (_Version.HasRevision == true && fw.HasRevision == false && fw.IsEqualIgnorePatch(_Version) == true);
      return new FwInstallCompareRetVal(retVal, isError);
    }
  }
}
