/*
 * Shared fields of all manifest records; the entry path is FileUrl directly followed by FileName,
 * with no separator added.
 */
using customizerLib;

namespace ZenteVel.Package.Manifest
{
  public class ManifestBase
  {
    public CVersion Version { get; set; }
    public string MemoryMapKey { get; set; }
    public string FileName { get; set; }
    public string FileUrl { get; set; }
    public string PackageUrl { get; set; }
    public string FilePathInPackage { get { return FileUrl + FileName; } }
  }
}
