using System;
using System.Collections.Generic;

namespace ZenteVel.Package.Manifest
{
  /// <summary>
  /// Holds every firmware definition added, with no deduplication by key or version.
  /// </summary>
  public class FwManifestMng
  {
    private readonly List<FwManifestDef> _FirmwareDefs = new List<FwManifestDef>();

    /// <summary>
    /// Returns a reference to the underlying definitions, and all the references withing them.
    /// </summary>
    public List<FwManifestDef> Definitions { get { return _FirmwareDefs; } }

    public void Add(FwManifestDef FwDef)
    {
      _FirmwareDefs.Add(FwDef);
    }

    /// <summary>
    /// Search for all of the installs given the search criteria and specifications. In order to narrow
    /// the return scope and be specific we recommend that you always have a non-null value for the Firmware Type because we match
    /// the entire search criteria, so if you let the search be overly broad you may be returned wrong installations.
    /// 
    /// If you instead want to search in a specific way you can use the members provided on the FwManifestDef to get the exact
    /// properties that you want searched. This is the recommended way for GUIs to search and give a narrow scope of installs
    /// to the end user. The entire API here just allows a blunt query to search and find the installs given the specifications of the device
    /// and generic search criteria.
    /// </summary>
    /// <param name="SeachFwType"></param>
    /// <param name="SearchDeviceKey"></param>
    /// <param name="SearchLevel"></param>
    /// <param name="Specs"></param>
    /// <exception cref="ArgumentNullException">When SearchDeviceKey OR Specs is null</exception>
    public List<FwManifestFindRetVal> Find(FwType SeachFwType, string SearchDeviceKey, InstallType SearchLevel, DeviceFwSpecs Specs)
    {
      if (SearchDeviceKey == null)
      {
        throw new ArgumentNullException("SearchDeviceKey");
      }

      if (Specs == null)
      {
        throw new ArgumentNullException("Specs");
      }

      List<FwManifestFindRetVal> installs = new List<FwManifestFindRetVal>();
      foreach (var install in Definitions)
      {
        //matching just by SearchDeviceKey and Devicespecs doesn't suffice as we could get all random pieces of firmware. Moreover we need to match the entire search string
        if (install.DeviceKeys.Contains(SearchDeviceKey) && install.FirmwareType == SeachFwType)
        {
          var findResult = install.Find(SearchLevel, Specs);
          // Error results are kept along with applicable ones, so callers must check IsError
          // before installing.
          if (findResult.Value == true || findResult.IsError == true)
          {
            installs.Add(new FwManifestFindRetVal(install, findResult.IsError));
          }
        }
      }
      return installs;
    }
  }
}
