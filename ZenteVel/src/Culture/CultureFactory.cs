using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using ZenteVel.FileAccess;
using ZenteVel.Package.Manifest;

namespace ZenteVel.Culture
{
    /// <summary>
    /// Serves the culture sources of the working culture: the program's own texts from
    /// &lt;Localization&gt;/&lt;CultureType&gt;.xml, and the texts of a memory map from the packages.
    /// </summary>
    public class CultureFactory
    {
        private readonly Dictionary<string, ICultureSource> _AppCultures = new Dictionary<string, ICultureSource>();

        public CultureFactory()
        {
            CultureType = CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// Working culture id, as in a culture file's Type.
        /// </summary>
        public string CultureType { get; set; }

        /// <summary>
        /// The program's texts; a source without texts when the file is missing.
        /// </summary>
        public ICultureSource GetCulture()
        {
            lock (_AppCultures)
            {
                ICultureSource src;
                if (!_AppCultures.TryGetValue(CultureType, out src))
                {
                    string path = FileSystemAccess.FileAccessor?.GetFullPath(ViewType.Localization, CultureType + ".xml");
                    XElement culture = path != null && File.Exists(path) ? XElement.Load(path) : new XElement("Culture", new XAttribute("Type", CultureType));
                    src = new XmlCultureSource(culture);
                    _AppCultures.Add(CultureType, src);
                }
                return src;
            }
        }

        /// <summary>
        /// The texts of a memory map in the working culture; null when no package has them.
        /// </summary>
        public ICultureSource GetCulture(string MemMapKey)
        {
            ConfigManifestMng mng = ConfigManifestMng.Get();
            using (Stream file = mng?.GetCultureIo(MemMapKey, CultureType))
            {
                return file == null ? null : new XmlCultureSource(XElement.Load(file));
            }
        }

        /// <summary>
        /// The memory map's texts and the configuration's own, by rank; the program's texts when
        /// there are neither. ConfigCulture may be null.
        /// </summary>
        public ICultureSource GetCulture(string MemMapKey, ICultureSource ConfigCulture)
        {
            List<ICultureSource> sources = new List<ICultureSource>();
            ICultureSource memMap = GetCulture(MemMapKey);
            if (memMap != null)
            {
                sources.Add(memMap);
            }
            if (ConfigCulture != null)
            {
                sources.Add(ConfigCulture);
            }
            return sources.Count == 0 ? GetCulture() : new PriorityCultureSrc(sources);
        }
    }
}
