/*
 * Reads and writes ZIP archives through System.IO.Compression behind the IZip interface. One-off
 * calls read or write a single entry. Open keeps an archive over the caller's stream for repeated
 * indexer lookups until CloseZipPackage or the next Open. Names go through ZipArchiveHelper, so
 * lookups tolerate leading slashes, backslashes and case.
 */
using ZenteVel.FileAccess;
using System.IO;
using System.IO.Compression;

namespace PelvaVio.Library.IO
{
    public class ZipIo : IZip, IZipFactory
    {
        private ZipArchive _ZipPackage;
        public bool IsZip(Stream ZipPackage)
        {
            return ZipArchiveHelper.IsZipFile(ZipPackage);
        }

        /// <summary>
        /// The input is rewound and left open; null means no matching entry.
        /// </summary>
        public MemoryStream UnZipSingleFile(string FileToExtract, Stream ZipPackage)
        {
            ZipPackage.Position = 0;
            using (ZipArchive zip = new ZipArchive(ZipPackage, ZipArchiveMode.Read, true))
            {
                ZipArchiveEntry entry = ZipArchiveHelper.GetEntry(zip, FileToExtract);
                if (entry == null)
                    return null;
                return ZipArchiveHelper.ExtractEntry(entry);
            }
        }

        /// <summary>
        /// The archive is disposed before the output is rewound, so the returned stream holds a
        /// complete ZIP with one entry whose name has no leading slash.
        /// </summary>
        public MemoryStream ZipSingleFile(string FileName, Stream FileData)
        {
            MemoryStream outputStream = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
            {
                FileData.Position = 0;
                string entryName = ZipArchiveHelper.NormalizeEntryName(FileName);
                using (Stream stream = zip.CreateEntry(entryName, CompressionLevel.Optimal).Open())
                {
                    FileData.CopyTo(stream);
                }
            }
            outputStream.Position = 0;
            return outputStream;
        }

        /// <summary>
        /// The caller's stream must stay open and unchanged while the archive is held, because
        /// entries are read from it when requested.
        /// </summary>
        public void Open(Stream ZipPackage)
        {
            CloseZipPackage();
            if (ZipPackage == null)
                return;

            ZipPackage.Position = 0;
            _ZipPackage = new ZipArchive(ZipPackage, ZipArchiveMode.Read, true);
        }

        /// <summary>
        /// Null when nothing is open or the name is not found; each call extracts a fresh copy of
        /// the entry.
        /// </summary>
        public MemoryStream this[string FilePathName]
        {
            get
            {
                if (_ZipPackage == null)
                    return null;

                ZipArchiveEntry entry = ZipArchiveHelper.GetEntry(_ZipPackage, FilePathName);
                if (entry == null)
                    return null;
                return ZipArchiveHelper.ExtractEntry(entry);
            }
        }

        public void CloseZipPackage()
        {
            if (_ZipPackage != null)
            {
                _ZipPackage.Dispose();
                _ZipPackage = null;
            }
        }

        public IZip Create()
        {
            return new ZipIo();
        }
    }
}
