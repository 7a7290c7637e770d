/*
 * Manifest record for a culture file, identified by memory map key and Type; the constructor
 * parses the culture's version into a CVersion and uses the base path as the package URL.
 */
using customizerLib;
using ZenteVel.Package.Culture;

namespace ZenteVel.Package.Manifest
{
  public class CultureManifestDef : ManifestBase
  {
    public CultureManifestDef()
    {
    }

    public CultureManifestDef(PackageComponentLocation MufInfo, CultureXmlInfo CultureInfo, string BasePath)
    {
      FileName = MufInfo.FileName;
      FileUrl = MufInfo.Url;
      PackageUrl = BasePath;
      Version = new CVersion(CultureInfo.Version);
      Type = CultureInfo.Type;
      MemoryMapKey = CultureInfo.MemMapKey;
    }

    public string Type { get; set; }
  }
}
