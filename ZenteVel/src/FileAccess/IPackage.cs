using System.IO;
using ZenteVel.Memory;

namespace ZenteVel.FileAccess
{
    /// <summary>
    /// A settings package. GetDataDump returns null when the package holds no dump.
    /// </summary>
    public interface IPackage
    {
        void LoadPackage(Stream Data);

        MemoryStream GetPackage();

        void AddDataDump(Mem Data);

        Mem GetDataDump();
    }
}
