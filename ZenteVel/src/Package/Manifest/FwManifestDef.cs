using customizerLib;
using ZenteVel.FileAccess.Package;
using System;
using System.Collections.Generic;

namespace ZenteVel.Package.Manifest
{
  /// <summary>
  /// Definition of a firmware install
  /// </summary>
  public class FwManifestDef : ManifestBase
  {
    /// <summary>
    /// Definition of one firmware file in a package, with the install rules that decide which
    /// devices should get it.
    /// </summary>
    private List<String> _DeviceKeys = new List<String>();
    private readonly List<InstallReq> _InstallTips = new List<InstallReq>();
    private IManifestPackageEntryRead _File;

    public string Key { get; set; }

    public List<string> DeviceKeys
    {
      get { return _DeviceKeys; }
      set { _DeviceKeys = value; }
    }

    /// <summary>
    /// Returns the Fw Type of the file
    /// </summary>
    public FwType FirmwareType { get; set; }

    /// <summary>
    /// Returns all install tips found in the internal definition
    /// </summary>
    public List<InstallReq> InstallTips { get { return _InstallTips; } }

    public IManifestPackageEntryRead DfuFile { get { return _File; } }

    public void AddInstallTip(InstallReq InstallTip)
    {
      InstallTips.Add(InstallTip);
    }

    public void AddFileAccess(IManifestPackageEntryRead Access)
    {
      _File = Access;
    }

    /// <summary>
    /// Checks if the DfuFile is applicable given the Level that you can to search against and the specifications that you provide
    /// </summary>
    public FwInstallCompareRetVal Find(InstallType Level, DeviceFwSpecs Specs)
    {
      if (Specs == null)
      {
        throw new ArgumentNullException("Specs");
      }

      // Only tips of the asked level answer. With none of that level, the result is not
      // applicable and marked as an error.
      FwInstallCompareRetVal retVal = new FwInstallCompareRetVal(false, true);
      foreach (InstallReq req in InstallTips)
      {
        if (req.Type != Level)
        {
          continue;
        }
        retVal = req.Comparer.Compare(Specs);
        if (retVal.Value == true)
        {
          break;
        }
      }

      return retVal;
    }
  }
}
