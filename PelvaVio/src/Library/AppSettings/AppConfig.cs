using System.IO;
using System.Xml.Linq;
using ZenteVel.FileAccess;

namespace PelvaVio.Library.AppSettings
{
    /// <summary>
    /// The settings the program shares between its users, read once from CommonAppSettings.xml.
    /// It reads the PackageSearchDir element under the root:
    /// &lt;CommonAppSettings&gt;&lt;PackageSearchDir&gt;folder&lt;/PackageSearchDir&gt;&lt;/CommonAppSettings&gt;
    /// </summary>
    public class AppConfig
    {
        private readonly string _PackageSearchDir;

        /// <summary>
        /// A missing file or PackageSearchDir element gives the Addons folder.
        /// </summary>
        public AppConfig(FileIO File)
        {
            XElement searchDir = null;
            using (MemoryStream settings = File.Load())
            {
                if (settings != null)
                {
                    searchDir = XElement.Load(settings).Element("PackageSearchDir");
                }
            }

            _PackageSearchDir = searchDir != null ? searchDir.Value
                : FileSystemAccess.FileAccessor.GetFullPath(ViewType.Addons, "");
        }

        /// <summary>
        /// The folder searched for *.rpf packages besides the Extract folder.
        /// </summary>
        public string PackageSearchDir
        {
            get { return _PackageSearchDir; }
        }
    }
}
