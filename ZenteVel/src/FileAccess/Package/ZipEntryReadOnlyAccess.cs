/*
 * Reads one named entry of a zip file into memory. The file is opened and handed to the IZip, and
 * the entry's stream is taken before the file stream is disposed.
 */
using System.IO;

namespace ZenteVel.FileAccess.Package
{
    public class ZipEntryReadOnlyAccess : IManifestPackageEntryRead
    {
        private readonly IFileIO _File;
        private readonly IZip _Zip;
        private readonly string _ZipEntryUrl;

        public ZipEntryReadOnlyAccess(IFileIO File, IZip Zip, string ZipEntryUrl)
        {
            _File = File;
            _Zip = Zip;
            _ZipEntryUrl = ZipEntryUrl;
        }

        public MemoryStream OpenSync()
        {
            MemoryStream data = null;

            using (var stream = _File.OpenSync())
            {
                _Zip.Open(stream);
                data = _Zip[_ZipEntryUrl];
            }

            if (data != null)
            {
                // The stream is rewound so callers read the entry from its start.
                data.Position = 0;
            }

            return data;
        }
    }
}
