/*
 * Reads one package entry whole into a memory stream.
 */
using System.IO;

namespace ZenteVel.FileAccess.Package
{
    public interface IManifestPackageEntryRead
    {
        MemoryStream OpenSync();
    }
}
