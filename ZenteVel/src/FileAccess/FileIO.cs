using System.IO;

namespace ZenteVel.FileAccess
{
    /// <summary>
    /// Reads and writes whole files on disk. Built without a path it serves as the factory of bound
    /// instances. Returned streams are expandable and start at position 0.
    /// </summary>
    public class FileIO : IFileIO, IFileIoFactory
    {
        private readonly string _Path;

        public FileIO()
        {
        }

        public FileIO(string Path)
        {
            _Path = Path;
        }

        /// <summary>
        /// Extension of the bound file without the dot.
        /// </summary>
        public string FileExtension
        {
            get { return Path.GetExtension(_Path ?? "").TrimStart('.'); }
        }

        public string Directory
        {
            get { return Path.GetDirectoryName(_Path); }
        }

        /// <summary>
        /// Name of the bound file without its extension.
        /// </summary>
        public string FileName
        {
            get { return Path.GetFileNameWithoutExtension(_Path); }
        }

        public IFileIO Create()
        {
            return new FileIO();
        }

        public IFileIO Create(string Url)
        {
            return new FileIO(Url);
        }

        /// <summary>
        /// Null when no file is bound, or it is missing or unreadable.
        /// </summary>
        public MemoryStream Load()
        {
            return Read(_Path);
        }

        public void Save(MemoryStream Data)
        {
            SaveTo(Data, _Path);
        }

        public static void SaveTo(MemoryStream Data, string Path)
        {
            File.WriteAllBytes(Path, Data.ToArray());
        }

        public MemoryStream OpenSync()
        {
            return Load();
        }

        public MemoryStream OpenSync(string Url)
        {
            return Read(Url);
        }

        public void SaveSync(MemoryStream Data)
        {
            Save(Data);
        }

        private static MemoryStream Read(string Path)
        {
            if (Path == null || !File.Exists(Path))
            {
                return null;
            }

            try
            {
                MemoryStream ms = new MemoryStream();
                using (FileStream fs = File.OpenRead(Path))
                {
                    fs.CopyTo(ms);
                }
                ms.Position = 0;
                return ms;
            }
            catch (IOException)
            {
                return null;
            }
            catch (System.UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
