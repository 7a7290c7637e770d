/*
 * Manifest record for a conversion file: the constructor copies the file location, key, version
 * and memory map key, and sets the package URL to the base path alone.
 */
using ZenteVel.Conversion;
using ZenteVel.ConfigMng;
using System;

namespace ZenteVel.Package.Manifest
{
  public class ConversionManifestDef : ManifestBase
  {
    public ConversionManifestDef()
    {
    }

    public ConversionManifestDef(PackageComponentLocation MufInfo, ConversionXmlInfo ConversionInfo, string BasePath)
    {
      FileName = MufInfo.FileName;
      FileUrl = MufInfo.Url;
      PackageUrl = BasePath;
      Key = ConversionInfo.Key;
      Version = ConversionInfo.Version;
      MemoryMapKey = ConversionInfo.MemoryMap;
    }

    public string Key { get; set; }
  }
}
