using System.IO;

namespace ZenteVel.FileAccess
{
    /// <summary>
    /// Read access to a zip archive. The indexer gives an entry's content, or null when absent.
    /// </summary>
    public interface IZip
    {
        void Open(Stream Data);

        MemoryStream this[string EntryPath] { get; }
    }
}
