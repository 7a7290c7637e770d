using System.IO;

namespace ZenteVel.FileAccess
{
    /// <summary>
    /// Whole-file access. OpenSync returns the file at position 0, or null when it is missing.
    /// </summary>
    public interface IFileIO
    {
        MemoryStream OpenSync();

        MemoryStream OpenSync(string Url);

        void SaveSync(MemoryStream Data);
    }
}
