/*
 * Round-trips the program's package files through PelvaVio's Library.IO. The settings tests build
 * a SettingsPackageIo in memory or from a plain settings zip, then save it. They read it back from
 * the file or a stream and check the settings order, the firmware bytes and info, and the data
 * dump. The .rpf tests write zip packages with WriteRpf into the test's own folder and let RpfMng
 * search that folder. They then check what lands in the process-wide ConfigManifestMng, and that
 * the manifest cache keeps serving an unchanged package until DeleteManifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using customizerLib;
using PelvaVio.Library.IO;
using PelvaVio.UiCore.ConfigMng;
using RapidCoreDriverLib.Main;
using Xunit;
using ZenteVel.FileAccess;
using ZenteVel.Memory;
using ZenteVel.Package.Manifest;
using ZenteVel.Setting;

namespace Program.Tests
{
    /// <summary>
    /// The settings package (.image) and the configuration packages (.rpf), through PelvaVio's
    /// Library.IO as the program uses them, on files in a folder of their own.
    /// </summary>
    public class PelvaVioPackageTests : IDisposable
    {
        /// <summary>
        /// Unique folder per test instance, so packages and the ConfigManifest.muf cache are never
        /// shared between tests.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "PelvaVioPackageTests-" + Guid.NewGuid().ToString("N"));

        public PelvaVioPackageTests()
        {
            Directory.CreateDirectory(_Dir);
        }

        public void Dispose()
        {
            // Removes everything a test wrote, the manifest cache included.
            Directory.Delete(_Dir, true);
        }

        [Fact]
        public void SettingsPackageKeepsChainedPartsFirmwareAndDump()
        {
            // 600 bytes whose values wrap at 256.
            byte[] firmware = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();
            byte[] low = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            SettingsPackageIo pack = new SettingsPackageIo();
            pack.AddMainSettings(SettingsXml("CFG_MAIN"));
            SettingsPart second = new SettingsPart("Second Part", null);
            pack.AddSettingsPartOc(second, SettingsXml("CFG_SECOND"));
            // Chains the main part to the second, and GetAllSettingsOc later returns them in this
            // order.
            pack.AddSettingRelationshipChainsOc(new List<SettingsPart> { new SettingsPart(null, SettingsPackageIo.MAIN_SETTINGS_PART_NAME), second });
            // The third argument holds 1A2B and 0F0E, which the test expects back as VID and PID;
            // 0 is the result it expects from saving.
            Assert.Equal(0, pack.SaveFirmware("App Fw.dfu", new MemoryStream(firmware), "f_1A2B_0F0E_1.2.3"));
            // Two segments far apart, 300 bytes at 0x100 and 3 bytes at 0x12340, so the dump is
            // sparse.
            Mem dump = new Mem(new DataSegment(0x100, low.Length, low));
            dump.Add(new DataSegment(0x12340, 3, new byte[] { 9, 8, 7 }));
            pack.AddDataDump(dump);
            string image = Path.Combine(_Dir, "Full.image");
            // GetPackage gives the whole package as a stream, written out as the .image file.
            File.WriteAllBytes(image, pack.GetPackage().ToArray());

            // Opening by path reads the file just written.
            SettingsPackageIo read = new SettingsPackageIo(image);

            Assert.Equal(new[] { "CFG_MAIN", "CFG_SECOND" }, read.GetAllSettingsOc().Select(s => s.GetInfo.Key));
            Assert.Equal(firmware, read.GetFirmware().ToArray());
            PackFirmwareInfo info = read.GetFirmwareInfo();
            Assert.True(info._IsValid);
            Assert.Equal((0x1A2B, 0x0F0E), (info._Vid, info._Pid));
            List<DataSegment> readDump = read.GetDataDump().GetSectionData();
            Assert.Equal(new[] { 0x100, 0x12340 }, readDump.Select(s => s.StartAddress));
            // Only the first segment's bytes are compared; both start addresses are checked above.
            Assert.Equal(low, readDump[0].Bytes);

            // A package loaded over a larger one leaves nothing of it, also before any file is read.
            SettingsPackageIo small = new SettingsPackageIo();
            small.AddMainSettings(SettingsXml("CFG_SMALL"));
            // A package holding only settings has no dump.
            Assert.Null(small.GetDataDump());
            // Loading the small package replaces the one read from Full.image, so its firmware
            // info is gone.
            read.LoadPackage(small.GetPackage());
            Assert.False(read.GetFirmwareInfo()._IsValid);
            // Path of a file that does not exist; LoadPackage on the stream supplies the package
            // instead.
            SettingsPackageIo loaded = new SettingsPackageIo(Path.Combine(_Dir, "Unread.image"));
            using (Stream file = File.OpenRead(image))
            {
                loaded.LoadPackage(file);
            }
            Assert.Equal("CFG_MAIN", loaded.GetMainSettings().GetInfo.Key);
        }

        [Fact]
        public void PlainZipSettingsAreAcceptedAndSavedAsImageBeside_AZipInAStreamThatCannotSeekIsSeen()
        {
            // Uses the settings extension, so the file is a plain settings zip rather than an
            // .image.
            string plain = Path.Combine(_Dir, "Plain." + Settings.GetExtension());
            using (ZipArchive zip = ZipFile.Open(plain, ZipArchiveMode.Create))
            using (Stream entry = zip.CreateEntry("Settings.xml").Open())
            {
                // A zip whose only entry is Settings.xml.
                SettingsXml("CFG_PLAIN").CopyTo(entry);
            }

            SettingsPackageIo pack = new SettingsPackageIo(plain);
            Assert.True(pack.IsSettingsFile());
            // Saved beside the source as Plain.image, which the next line opens.
            pack.SaveToFile();

            Assert.Equal("CFG_PLAIN", new SettingsPackageIo(Path.Combine(_Dir, "Plain.image")).GetMainSettings().GetInfo.Key);
            File.WriteAllText(Path.Combine(_Dir, "NoZip.image"), "text");
            // Static check on a file that is not a zip.
            Assert.False(SettingsPackageIo.IsSettingsFile(Path.Combine(_Dir, "NoZip.image")));

            // A stream that cannot seek, such as a decompressing one, is checked as it comes.
            MemoryStream packed = new MemoryStream();
            // leaveOpen is true, so disposing the compressor flushes it without closing packed.
            using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress, true))
            {
                gzip.Write(File.ReadAllBytes(plain));
            }
            packed.Position = 0;
            // GZipStream cannot seek, so IsZip has to decide from the bytes as they are read.
            Assert.True(new ZipIo().IsZip(new GZipStream(packed, CompressionMode.Decompress)));
        }

        [Fact]
        public void RpfPackagesFillTheConfigManifest()
        {
            byte[] boot = { 1, 2, 3, 4 };
            WriteRpf("A.rpf", "1.0", boot);
            // Not a zip, yet the assertions below still expect A.rpf's contents to load.
            File.WriteAllText(Path.Combine(_Dir, "Broken.rpf"), "no zip");
            // The third FileIO names the manifest cache file inside the test folder.
            RpfMng rpf = new RpfMng(new ZipIo(), new FileIO(), new FileIO(Path.Combine(_Dir, "ConfigManifest.muf")));
            // A null folder and a missing one are added too; the search must still load from the
            // real folder.
            rpf.AddFolder(null);
            rpf.AddFolder(Path.Combine(_Dir, "Missing"));
            rpf.AddFolder(_Dir);

            rpf.SearchAndLoadRpfs();

            // Global manager that SearchAndLoadRpfs filled.
            ConfigManifestMng mng = ConfigManifestMng.Get();
            // Device found by the HwId 0x1A2B / 0x0F0E given in Dev.xml.
            Assert.Equal("RPF_DEV", mng.GetDevice(0x1A2B, 0x0F0E).Key);
            Assert.Equal("RPF_CFG", mng.GetConfigs("RPF_DEV", new CVersion("1.0")).Single().Key);
            // Builds a UI host from Cfg.xml, whose settings group is Main.
            Assert.Equal("Main", ConfigUiHostFactory.Create("RPF_CFG").Settings.Key);
            // GetDeviceIo opens the device's file from the package, and its root still carries the
            // Key attribute.
            Assert.Equal("RPF_DEV", (string)XElement.Load(mng.GetDeviceIo("RPF_DEV")).Attribute("Key"));
            Assert.NotNull(mng.GetCultureIo("RPF_MM", "en-US"));
            // The package's one Firmware element; its DfuFile opens Fw/Boot.dfu.
            FwManifestDef bootloader = mng.FirmwareManager.Definitions.Single();
            Assert.Equal(boot, bootloader.DfuFile.OpenSync().ToArray());
            // The Install rule names App 2.0 for RPF_DEV, and a device at App 2.1 is expected to
            // get exactly one required bootloader.
            Assert.Single(mng.FirmwareManager.Find(FwType.Bootloader, "RPF_DEV", InstallType.Required,
                new DeviceFwSpecs("RPF_DEV", FwType.App, new CVersion("2.1"))));
        }

        [Fact]
        public void RpfCacheServesUnchangedPackagesUntilDeleted()
        {
            string path = WriteRpf("A.rpf", "1.0", new byte[1]);
            // Write time kept, to be put back after the package is rewritten.
            DateTime written = File.GetLastWriteTimeUtc(path);
            RpfMng rpf = new RpfMng(new ZipIo(), new FileIO(), new FileIO(Path.Combine(_Dir, "ConfigManifest.muf")));
            rpf.AddFolder(_Dir);
            rpf.SearchAndLoadRpfs();
            // Same file name, new config version.
            WriteRpf("A.rpf", "2.0", new byte[1]);

            // Restoring the old write time makes the rewritten file look unchanged, so the next
            // search is expected to serve 1.0 from the cache.
            File.SetLastWriteTimeUtc(path, written);
            rpf.SearchAndLoadRpfs();
            Assert.Equal(new CVersion("1.0"), ConfigManifestMng.Get().GetConfig("RPF_CFG").Version);

            // With the cache deleted, the search reads the file again and finds 2.0.
            rpf.DeleteManifest();
            rpf.SearchAndLoadRpfs();
            Assert.Equal(new CVersion("2.0"), ConfigManifestMng.Get().GetConfig("RPF_CFG").Version);
        }

        /// <summary>
        /// Settings XML for one config key at version 1.0 with a Temp setting of 20, rewound so
        /// callers read it from the start.
        /// </summary>
        private static MemoryStream SettingsXml(string ConfigKey)
        {
            Settings settings = new Settings();
            settings.Add(new SettingsXmlInfo { Key = ConfigKey, Version = new CVersion("1.0") });
            settings.AddSetting("Temp", new Dictionary<string, string> { { "Key", "Temp" }, { "Value", "20" } });
            MemoryStream xml = new MemoryStream();
            settings.Save(xml);
            xml.Position = 0;
            return xml;
        }

        /// <summary>
        /// A package of one config, device, culture and bootloader, in RpfMng's layout.
        /// </summary>
        private string WriteRpf(string Name, string ConfigVersion, byte[] Bootloader)
        {
            // Cfg.xml with its groups and Temp key; the manifest below copies only its attributes.
            XElement config = new XElement("Config", new XAttribute("Key", "RPF_CFG"), new XAttribute("Version", ConfigVersion),
                new XAttribute("MemMapKey", "RPF_MM"), new XAttribute("MemMapVersions", "1.0"), new XAttribute("DeviceKeys", "RPF_DEV"),
                XElement.Parse("<Groups><SettingGroupUiItem Key='Main'><SettingNumber Key='Temp'/></SettingGroupUiItem></Groups>"),
                XElement.Parse("<Key Key='Temp'><Displays><Display Index='0' Format='0'/></Displays></Key>"));
            XElement device = new XElement("Device", new XAttribute("Key", "RPF_DEV"), new XAttribute("Version", "1.0"),
                new XAttribute("MemoryMap", "RPF_MM"), new XElement("HwId", new XAttribute("Vid", 0x1A2B), new XAttribute("Pid", 0x0F0E)));
            XElement culture = new XElement("Culture", new XAttribute("Type", "en-US"), new XAttribute("MemMapKey", "RPF_MM"));
            // Manifest.xml lists each file by its path in the zip and repeats its key attributes.
            // The culture entry alone gains a Version, and the Firmware entry carries an Install
            // rule for App 2.0.
            XElement manifest = new XElement("Package",
                new XElement(config.Name, new XAttribute("File", "Configs/Cfg.xml"), config.Attributes()),
                new XElement(device.Name, new XAttribute("File", "Dev.xml"), device.Attributes(), device.Elements()),
                new XElement(culture.Name, new XAttribute("File", "en-US.xml"), culture.Attributes(), new XAttribute("Version", "1.0")),
                new XElement("Firmware", new XAttribute("File", "Fw/Boot.dfu"), new XAttribute("Key", "RPF_BL"), new XAttribute("Version", "1.0"),
                    new XAttribute("Type", "Bootloader"), new XAttribute("DeviceKeys", "RPF_DEV"),
                    new XElement("Install", new XAttribute("Type", "Required"), new XAttribute("DeviceKey", "RPF_DEV"),
                        new XAttribute("FwType", "App"), new XAttribute("Version", "2.0"))));
            string path = Path.Combine(_Dir, Name);
            // ZipFile.Open in Create mode fails on an existing file, so a previous package is
            // deleted first; File.Delete ignores a missing one.
            File.Delete(path);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Entry names match the File attributes in the manifest.
                foreach ((string entry, XElement xml) in new[] { ("Manifest.xml", manifest), ("Configs/Cfg.xml", config), ("Dev.xml", device), ("en-US.xml", culture) })
                {
                    using (Stream s = zip.CreateEntry(entry).Open())
                    {
                        xml.Save(s);
                    }
                }
                using (Stream s = zip.CreateEntry("Fw/Boot.dfu").Open())
                {
                    s.Write(Bootloader, 0, Bootloader.Length);
                }
            }
            return path;
        }
    }
}
