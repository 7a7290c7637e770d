using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using customizerLib;
using PelvaVio.UiCore;
using ZenteVel.Conversion;
using ZenteVel.Culture;
using ZenteVel.FileAccess;
using ZenteVel.Logging;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;

namespace PelvaVio.Library.IO
{
    /// <summary>
    /// Loads the *.rpf packages of the added folders into a new ConfigManifestMng and sets it.
    /// A package is a zip whose root entry Manifest.xml lists the components, each with its entry
    /// path in File and its descriptor in the attributes its own file carries (config: those
    /// ConfigSource.GetConfigInfo reads; culture: those XmlCultureSource reads; device: DeviceMng's
    /// layout):
    /// &lt;Package&gt;
    ///   &lt;Config File="Configs/Cfg_A.xml" Key="CFG_A" Version="1.0" Rank="1" MemMapKey="MM_A" MemMapVersions="1.0" DeviceKeys="DEV_A"/&gt;
    ///   &lt;Device File="Devices/Dev_A.xml" Key="DEV_A" Version="1.0" MemoryMap="MM_A"&gt;&lt;HwId Vid="6699" Pid="3854"/&gt;&lt;/Device&gt;
    ///   &lt;Culture File="Cultures/en-US.xml" Type="en-US" MemMapKey="MM_A" Version="1.0"/&gt;
    ///   &lt;Conversion File="Conv.xml" Key="CONV_A" Version="1.0" MemoryMap="MM_A"/&gt;
    ///   &lt;Firmware File="Fw/Boot.dfu" Key="BL_A" Version="1.0" Type="Bootloader" DeviceKeys="DEV_A"&gt;
    ///     &lt;Install Type="Required" DeviceKey="DEV_A" FwType="App" Version="2.0"/&gt;&lt;/Firmware&gt;
    /// &lt;/Package&gt;
    /// The whole entry path goes to FileName and Url stays empty, since ConfigManifestDef puts Url
    /// after the package path. The cache (ConfigManifest.muf) is a ConfigManifest element holding
    /// each package's Package element with its Path and Time (last write, UTC ticks) added; a
    /// package whose file still has that time is not opened again.
    /// </summary>
    public class RpfMng
    {
        private const string MANIFEST_ENTRY = "Manifest.xml";

        private readonly IZipFactory _Zip;
        private readonly IFileIoFactory _Files;
        private readonly IFileIO _Manifest;
        private readonly List<string> _Folders = new List<string>();

        public RpfMng(IZipFactory Zip, IFileIoFactory Files, IFileIO Manifest)
        {
            _Zip = Zip;
            _Files = Files;
            _Manifest = Manifest;
        }

        /// <summary>
        /// A null or missing folder is ignored.
        /// </summary>
        public void AddFolder(string Folder)
        {
            if (Folder != null && Directory.Exists(Folder))
            {
                _Folders.Add(Folder);
            }
        }

        /// <summary>
        /// ConfigManifestMng.Get() answers once this has run. A package that is no zip or has no
        /// manifest is logged and left out; the cache is rewritten with the packages found.
        /// </summary>
        public void SearchAndLoadRpfs()
        {
            Dictionary<string, XElement> cached = LoadCache();
            XElement cache = new XElement("ConfigManifest");
            ConfigManifestMng mng = new ConfigManifestMng(_Files, _Zip);
            ConfigManifestMng.Set(mng);

            foreach (string path in _Folders.SelectMany(f => Directory.GetFiles(f, "*.rpf")).Distinct())
            {
                string time = File.GetLastWriteTimeUtc(path).Ticks.ToString(CultureInfo.InvariantCulture);
                XElement package;
                if (!cached.TryGetValue(path, out package) || (string)package.Attribute("Time") != time)
                {
                    package = ReadManifest(path);
                    if (package == null)
                    {
                        Log.Logger.LogEvent(LogEventType.Error, 0, "RpfMng>SearchAndLoadRpfs. No manifest in {0}.", path);
                        continue;
                    }
                    package.SetAttributeValue("Path", path);
                    package.SetAttributeValue("Time", time);
                }

                cache.Add(package);
                Add(mng, package, path);
            }

            MemoryStream cacheData = new MemoryStream();
            cache.Save(cacheData);
            _Manifest.SaveSync(cacheData);
            mng.InitFinished();
        }

        /// <summary>
        /// Empties the cache, so the next search opens every package again.
        /// </summary>
        public void DeleteManifest()
        {
            _Manifest.SaveSync(new MemoryStream());
        }

        private Dictionary<string, XElement> LoadCache()
        {
            Dictionary<string, XElement> cached = new Dictionary<string, XElement>();
            using (MemoryStream data = _Manifest.OpenSync())
            {
                if (data != null && data.Length > 0)
                {
                    foreach (XElement package in XElement.Load(data).Elements())
                    {
                        cached[(string)package.Attribute("Path")] = package;
                    }
                }
            }
            return cached;
        }

        private XElement ReadManifest(string Path)
        {
            try
            {
                using (MemoryStream file = _Files.Create(Path).OpenSync())
                {
                    IZip zip = _Zip.Create();
                    zip.Open(file);
                    MemoryStream manifest = zip[MANIFEST_ENTRY];
                    return manifest == null ? null : XElement.Load(manifest);
                }
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is XmlException)
            {
                return null;
            }
        }

        private static void Add(ConfigManifestMng Mng, XElement Components, string Path)
        {
            foreach (XElement c in Components.Elements())
            {
                PackageComponentLocation location = new PackageComponentLocation { FileName = (string)c.Attribute("File"), Url = "" };
                switch (c.Name.LocalName)
                {
                    case "Config":
                        Mng.Add(new ConfigManifestDef(location, ConfigSource.GetConfigInfo(c), Path));
                        break;
                    case "Device":
                        DeviceXmlInfo info = new DeviceXmlInfo
                            { Key = (string)c.Attribute("Key"), Version = Version(c), MemoryMap = (string)c.Attribute("MemoryMap") };
                        DeviceManifestDef device = new DeviceManifestDef(location, info, Path);
                        device.AddRange(c.Elements("HwId").Select(h => new HidHwId((int)h.Attribute("Vid"), (int)h.Attribute("Pid"))).ToList());
                        Mng.Add(device);
                        break;
                    case "Culture":
                        Mng.Add(new CultureManifestDef(location, new XmlCultureSource(c).GetCultureInfo(), Path));
                        break;
                    case "Conversion":
                        Mng.Add(new ConversionManifestDef(location, new ConversionXmlInfo
                            { Key = (string)c.Attribute("Key"), Version = Version(c), MemoryMap = (string)c.Attribute("MemoryMap") }, Path));
                        break;
                    case "Firmware":
                        FwManifestDef firmware = new FwManifestDef
                        {
                            Key = (string)c.Attribute("Key"), Version = Version(c), FileName = location.FileName, FileUrl = "", PackageUrl = Path,
                            FirmwareType = Enum.Parse<FwType>((string)c.Attribute("Type")),
                            DeviceKeys = ((string)c.Attribute("DeviceKeys")).Split(',').ToList()
                        };
                        foreach (XElement install in c.Elements("Install"))
                        {
                            firmware.AddInstallTip(new InstallReq(Enum.Parse<InstallType>((string)install.Attribute("Type")),
                                new FwInstallCompare((string)install.Attribute("DeviceKey"), Enum.Parse<FwType>((string)install.Attribute("FwType")), Version(install))));
                        }
                        Mng.Add(firmware);
                        break;
                }
            }
            Mng.AddPackagePath(Path);
        }

        private static CVersion Version(XElement Element)
        {
            return new CVersion((string)Element.Attribute("Version"));
        }
    }
}
