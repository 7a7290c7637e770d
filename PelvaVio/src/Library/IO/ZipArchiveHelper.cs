using System;
using System.IO;
using System.IO.Compression;

namespace PelvaVio.Library.IO
{
    internal static class ZipArchiveHelper
    {
        /// <summary>
        /// Only InvalidDataException and IOException mean "not a ZIP"; any other exception
        /// propagates. The caller's position is restored on every outcome when the stream can seek.
        /// </summary>
        public static bool IsZipFile(Stream stream)
        {
            if (stream == null)
                return false;

            long originalPosition = stream.CanSeek
                ? stream.Position
                : 0;

            try
            {
                // A stream that cannot seek is read from where it stands.
                if (stream.CanSeek)
                    stream.Position = 0;
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
                {
                    // Touching Entries makes sure the central directory is read inside the try.
                    _ = zip.Entries;
                }
                return true;
            }
            catch (InvalidDataException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                if (stream.CanSeek)
                    stream.Position = originalPosition;
            }
        }

        public static string NormalizeEntryName(string path)
        {
            return path.TrimStart('/', '\\').Replace('\\', '/');
        }

        /// <summary>
        /// Lookup order is the normalized name, then the name with a leading slash, then a
        /// case-insensitive scan. "/Settings.xml" matches an entry "settings.xml" only on the scan.
        /// </summary>
        public static ZipArchiveEntry GetEntry(ZipArchive archive, string path)
        {
            if (archive == null || path == null)
                return null;

            string normalized = NormalizeEntryName(path);

            // Preferred, fast path.
            ZipArchiveEntry entry = archive.GetEntry(normalized);
            if (entry != null)
                return entry;

            // Compatibility path for entries created with a leading slash.
            entry = archive.GetEntry("/" + normalized);
            if (entry != null)
                return entry;

            // Last compatibility pass: normalize and compare manually.
            foreach (ZipArchiveEntry e in archive.Entries)
            {
                if (string.Equals(NormalizeEntryName(e.FullName), normalized, StringComparison.OrdinalIgnoreCase))
                    return e;
            }

            return null;
        }

        public static MemoryStream ExtractEntry(ZipArchiveEntry entry)
        {
            MemoryStream output = new MemoryStream();
            using (Stream source = entry.Open())
            {
                source.CopyTo(output);
            }
            // Rewound so callers can read from the start.
            output.Position = 0;
            return output;
        }
    }
}
