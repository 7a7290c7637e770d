/*
 * Tests the shared core library. It covers Intel HEX reading and writing, checksums and their
 * placement in Mem images, and bit-level memory access. It also covers firmware manifest lookup,
 * bootloader decisions, a DFU update against a simulated device, device matching, ranked culture
 * lookup and TaskGroup sequencing. Firmware tests build their manifests with Bootloaders and their
 * images with DfuSe. Task tests run groups through Run, which waits for the Finished event and
 * counts how often it is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using customizerDriversLib.Dfu;
using customizerDriversLib.Dfu.Image.Parsers;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Metadata;
using customizerLib;
using RapidCoreDriverLib.Main;
using Xunit;
using ZenteVel;
using ZenteVel.Culture;
using ZenteVel.Devices;
using ZenteVel.DFU;
using ZenteVel.FileAccess;
using ZenteVel.FileAccess.Package;
using ZenteVel.GUI.SyncContext;
using ZenteVel.IntelHex;
using ZenteVel.Main.Tasks;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Package.Manifest;
using ZenteVel.Tasks;

namespace Program.Tests
{
    /// <summary>
    /// The firmware update test writes into the one simulated DFU device of stubs/StCubeProg, so
    /// this class shares the firmware-update tests' collection and runs apart from them.
    /// </summary>
    [Collection(nameof(FirmwareUpdateTests))]
    public class ZenteVelCoreTests
    {
        /// <summary>
        /// Flash addresses of the bootloader and application images, used both to build the DfuSe
        /// files and to read flash back.
        /// </summary>
        private const int Boot = 0x08000000, App = 0x08020000;

        /// <summary>The stand-in's switch: the device enters DFU mode (1) or is gone (0).</summary>
        [DllImport("CubeProgrammer_API.so")]
        private static extern void simSetDfuDevice(int present);

        [Fact]
        public void IntelHexReadsExtendedAddressesAndWritesThemBack()
        {
            // Four Intel HEX records: data at 0x0030, an extended linear address record setting
            // the upper 16 address bits to 0x0001, data at offset 0 (so at 0x10000), and the
            // end-of-file record.
            string text = string.Join(Environment.NewLine,
                ":0300300002337A1E",
                ":020000040001F9",
                ":0400000001020304F2",
                ":00000001FF");

            List<DataSegment> segments = new hex().ConvertFrom(new MemoryStream(Encoding.ASCII.GetBytes(text)));

            // Each data record becomes its own segment with the extended address applied: (0x0001
            // << 16) + 0 = 0x10000.
            Assert.Equal(new[] { 0x30, 0x10000 }, segments.Select(s => s.StartAddress));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, segments[1].Bytes);
            // Writing the segments back must reproduce the same text, including the extended
            // address and end records.
            Assert.Equal(text, new hex().ConvertTo(segments));

            // A bad checksum ends reading: the records after it are not read.
            string bad = ":0300300002337A1F" + Environment.NewLine + ":0400000001020304F2";
            // The first record's checksum is wrong, so not even the valid second record is
            // returned.
            Assert.Empty(new hex().ConvertFrom(new MemoryStream(Encoding.ASCII.GetBytes(bad))));

            // A start linear address record holds no data: the same segments are read.
            string start = ":0400000508000000EF" + Environment.NewLine + text;
            Assert.Equal(new[] { 0x30, 0x10000 }, new hex().ConvertFrom(new MemoryStream(Encoding.ASCII.GetBytes(start))).Select(s => s.StartAddress));
        }

        [Fact]
        public void ChecksumsAreWrittenIntoTheMemoryImageAndVerified()
        {
            // One-byte width: 0x41 + 0x42 = 0x83, and 0x100 − 0x83 = 0x7D.
            Assert.Equal(0x7D, new TgChecksum(1, 0, null, null).CalculateChecksum(new byte[] { 0x41, 0x42 }));
            // Two-byte width gives 0xBDBF, which equals 0x10000 − 0x4241, the two bytes read as
            // one little-endian word.
            Assert.Equal(0xBDBF, new TgChecksum(2, 0, null, null).CalculateChecksum(new byte[] { 0x41, 0x42 }));
            Assert.Equal(0x7D, new GSC400Checksum(null).CalculateChecksum(new byte[] { 0x41, 0x42 }));
            // 0x80 + 0x80 = 0x100, which wraps to 0, and the result is 0 as well.
            Assert.Equal(0, new GSC400Checksum(null).CalculateChecksum(new byte[] { 0x80, 0x80 }));

            List<sMem> data = new List<sMem> { new sMem { Address = 0, NumOfBytes = 2 } };
            List<sMem> location = new List<sMem> { new sMem { Address = 2, NumOfBytes = 1 } };
            Mem image = new Mem(new DataSegment(0, 2, new byte[] { 0x41, 0x42 }));
            // Places the checksum of the data bytes, with offset 0x10, at address 2: 0x7D + 0x10 =
            // 0x8D.
            MemChecksumHelper.GetChecksumMemData(new TgChecksum(1, 0x10, location, data), image, data);

            // Once formatted, the image converts to the data bytes followed by the checksum byte.
            image.Format(false);
            Assert.Equal(new byte[] { 0x41, 0x42, 0x8D }, image.ConvertToByteArray());
            // Only the matching sum is accepted; changing one data byte breaks it.
            Assert.True(new byte[] { 0x41, 0x42 }.IsTgCheckSumOk(0x7D));
            Assert.False(new byte[] { 0x41, 0x43 }.IsTgCheckSumOk(0x7D));
        }

        [Fact]
        public void MemReadsAndWritesBigEndianValuesAndBitFields()
        {
            Mem image = new Mem(new DataSegment(100, 3, new byte[] { 0x12, 0x34, 0xFF }));
            // A two-byte field at 100, read with the MSB first.
            List<sMem> word = new List<sMem> { new sMem { Address = 100, NumOfBytes = 2, MSB = MSBEnum.First } };
            // Two bits of byte 102, starting at bit 3.
            List<sMem> bits = new List<sMem> { new sMem { Address = 102, StartBit = 3, NumOfBits = 2 } };
            byte[] value;

            Assert.True(image.GetByteArrayForRead(word, out value));
            // The stored bytes 0x12, 0x34 come back in reverse order.
            Assert.Equal(new byte[] { 0x34, 0x12 }, value);
            image.UpdateMemToWrite(new Tuple<byte[], byte[]>(new byte[] { 0 }, null), bits);
            // Writing 0 into bits 3 and 4 of 0xFF clears them: 0xFF & ~0x18 = 0xE7, and the other
            // bytes keep their values.
            Assert.Equal(new byte[] { 0x12, 0x34, 0xE7 }, image.ConvertToByteArray().Skip(100));
            // Address 103 lies outside the three-byte segment, so the read fails.
            Assert.False(image.GetByteArrayForRead(new List<sMem> { new sMem { Address = 103, NumOfBytes = 1 } }, out value));
        }

        [Fact]
        public void FirmwareFindReturnsRequiredBootloadersAndErrors()
        {
            // The bootloader is required for app versions above 1.5.
            FwManifestMng mng = Bootloaders(new CVersion(1, 5));
            // App 2.0 is above 1.5 and gives one result without error; 1.0 is not above it, and
            // device B has no rule.
            List<FwManifestFindRetVal> forNew = mng.Find(FwType.Bootloader, "A", InstallType.Required, new DeviceFwSpecs("A", FwType.App, new CVersion(2, 0)));
            List<FwManifestFindRetVal> forOld = mng.Find(FwType.Bootloader, "A", InstallType.Required, new DeviceFwSpecs("A", FwType.App, new CVersion(1, 0)));
            List<FwManifestFindRetVal> forOther = mng.Find(FwType.Bootloader, "B", InstallType.Required, new DeviceFwSpecs("B", FwType.App, new CVersion(2, 0)));

            Assert.Single(forNew);
            Assert.False(forNew[0].IsError);
            Assert.Empty(forOld);
            Assert.Empty(forOther);

            // A rule with a revision against an app version without one, equal apart from it.
            List<FwManifestFindRetVal> noRevision = Bootloaders(new CVersion(2, 0, 1)).Find(FwType.Bootloader, "A", InstallType.Required, new DeviceFwSpecs("A", FwType.App, new CVersion(2, 0)));
            // The rule 2.0.1 against app 2.0 gives one result marked as an error, not an empty
            // list.
            Assert.True(Assert.Single(noRevision).IsError);

            // Only a rule of the asked level answers: a matching optional rule makes no required install.
            FwManifestMng twoLevels = Bootloaders(new CVersion(9, 0));
            // The added optional tip matches app 3.4, while the required rule's 9.0 does not.
            twoLevels.Definitions[0].AddInstallTip(new InstallReq(InstallType.Optional, new FwInstallCompare("A", FwType.App, new CVersion(1, 0))));
            Assert.Empty(twoLevels.Find(FwType.Bootloader, "A", InstallType.Required, new DeviceFwSpecs("A", FwType.App, new CVersion(3, 4))));
        }

        [Fact]
        public void BootloaderDecisionFindsTheImageOrStops()
        {
            ImageHandler images = new ImageHandler();
            // With 2.0 and 2.1 the task finishes without using the image; the other two tasks need
            // the bootloader, one getting a one-byte file and the other a missing entry.
            LoadBootloaderTask notNeeded = new LoadBootloaderTask(new DeviceIdent("A", 1), new CVersion(2, 0), new DeviceIdent("A", 1), new CVersion(2, 1), Bootloaders(new CVersion(1, 5), new byte[] { 1 }), images);
            LoadBootloaderTask badImage = new LoadBootloaderTask(new DeviceIdent("A", 1), new CVersion(1, 0), new DeviceIdent("A", 1), new CVersion(2, 0), Bootloaders(new CVersion(1, 5), new byte[] { 1 }), images);
            LoadBootloaderTask noFile = new LoadBootloaderTask(new DeviceIdent("A", 1), new CVersion(1, 0), new DeviceIdent("A", 1), new CVersion(2, 0), Bootloaders(new CVersion(1, 5), null), images);

            foreach (LoadBootloaderTask task in new[] { notNeeded, badImage, noFile })
            {
                // Each task is started with no predecessor, and its status is already set when
                // Start returns.
                task.Start(null, CancellationToken.None);
            }

            Assert.Equal(TaskResult.Finished, notNeeded.TaskStatus());
            // A one-byte file does not give a usable bootloader image.
            Assert.Equal(3040, badImage.GetError);
            // A null stream from the package entry gives a different error.
            Assert.Equal(3055, noFile.GetError);
        }

        [Fact]
        public void FirmwareUpdateLoadsTheBootloaderAndProgramsBothImagesOverDfu()
        {
            // Distinct byte patterns, so swapped or shifted images would not compare equal.
            byte[] boot = Enumerable.Range(0, 64).Select(i => (byte)(i + 100)).ToArray();
            byte[] app = Enumerable.Range(0, 64).Select(i => (byte)(3 * i)).ToArray();
            ImageHandler images = new ImageHandler();
            using (DfuFileParser parser = new DfuFileParser(new MemoryStream(DfuSe(App, app)), DfuImageType.Application))
            {
                // Parse returns false for this well-formed file, and the parsed image is added to
                // the handler as the application.
                Assert.False(parser.Parse());
                images.AddAppImage(parser.Image);
            }
            // Puts the simulated device into DFU mode for the update.
            simSetDfuDevice(1);

            Dfu dfu = new Dfu(images, new RawProgFactory());
            TaskGroup group = new TaskGroup(null);
            // The app moves from 1.0 to 2.0, across the 1.5 rule, so this task loads the
            // bootloader from its package entry before Dfu programs both images.
            group.AddTask(new LoadBootloaderTask(new DeviceIdent("A", 1), new CVersion(1, 0), new DeviceIdent("A", 1), new CVersion(2, 0), Bootloaders(new CVersion(1, 5), DfuSe(Boot, boot)), images), null);
            group.AddTask(dfu, null);
            Run(group);

            Assert.Equal(TaskResult.Finished, dfu.TaskStatus());
            // Set present again before a separate driver reads flash back.
            simSetDfuDevice(1);
            using (DriverMain driver = new DriverMain(DeviceConfig.Default()))
            {
                List<DfuImageSpec> specs = new List<DfuImageSpec> { new DfuImageSpec(Boot, 64, Boot, 16, DfuImageType.NormalBootloader), new DfuImageSpec(App, 64, App, 16, DfuImageType.Application) };
                // Raw reads of both regions; each resulting image holds the bytes found at its
                // address.
                List<DfuImage> flash = driver.GetProgrammer(null).DfuRawRead(specs, CancellationToken.None).ToTask().Result.ToList();
                byte[] read;
                Assert.True(flash[0].Find(Boot, 64, out read));
                Assert.Equal(boot, read);
                Assert.True(flash[1].Find(App, 64, out read));
                Assert.Equal(app, read);
            }
        }

        [Fact]
        public void DeviceIdentAndFilterMatch()
        {
            // The key and the number must match; the third value of the other ident does not
            // matter.
            Assert.True(new DeviceIdent("A", 5).IsMatch(new DeviceIdent("A", 5, 9)));
            // Number −1 does not match 5.
            Assert.False(new DeviceIdent("A", 5).IsMatch("A", -1));
            // A null key never matches, even when the numbers are equal.
            Assert.False(new DeviceIdent(null, 5).IsMatch(null, 5));

            DeviceCollectionFilter filter = new DeviceCollectionFilter(new List<string> { "A", "C" });
            // Keeps the allowed keys, in input order.
            Assert.Equal(new[] { "A", "C" }, filter.FilterDevices(new List<string> { "A", "B", "C" }));
            Assert.False(filter.DoesMeetAnyDevice(new List<string> { "B" }));

            // Sets a cutoff of 2.0 for map MM.
            filter.SetMemoryMapVersionCutoff("MM", new CVersion(2, 0));
            // A list passes when any of its versions reaches the cutoff: 2.1 does, while 1.5 alone
            // does not.
            Assert.True(filter.DoesMeetMemoryMap("MM", new List<CVersion> { new CVersion(1, 5), new CVersion(2, 1) }));
            Assert.False(filter.DoesMeetMemoryMap("MM", new CVersion(1, 5)));
            // A map without a cutoff fails on this filter, but an empty filter accepts it, even
            // with a null version.
            Assert.False(filter.DoesMeetMemoryMap("Other", new CVersion(2, 1)));
            Assert.True(new DeviceCollectionFilter().DoesMeetMemoryMap("Other", (CVersion)null));
        }

        [Fact]
        public void PriorityCultureSourceAnswersFromTheHighestRank()
        {
            ICultureSource low = Culture(1, new XElement("Text", new XAttribute("Key", "a"), new XAttribute("UserName", "low a"), new XAttribute("ToolTip", "tip")),
                                            new XElement("Text", new XAttribute("Key", "b"), new XAttribute("UserName", "low b")));
            ICultureSource high = Culture(5, new XElement("Text", new XAttribute("Key", "a"), new XAttribute("UserName", "high a")));

            PriorityCultureSrc src = new PriorityCultureSrc(new List<ICultureSource> { low, high });

            // a comes from the rank 5 source, b exists only in the rank 1 source, and c exists in
            // neither, giving null.
            Assert.Equal(new[] { "high a", "low b", null }, src.GetUserNames(new[] { "a", "b", "c" }));
            // The higher source has no tooltip for a, so the lower one answers.
            Assert.Equal("tip", src.GetToolTipHelp("a"));
            Assert.Null(src.GetLongName("a"));
            // The culture info reported is that of the highest-ranked source.
            Assert.Equal(5, src.GetCultureInfo().Rank);
        }

        [Fact]
        public void TaskGroupHandsEachTaskItsPredecessorAndFinishesOnce()
        {
            // UiContext is initialised first for WaitForUiContextInitTask.
            UiContext.Init();
            Mem dump = new Mem(new DataSegment(0, 1));
            MemoryPackage output = new MemoryPackage(null);
            // The temporary file receives the created package.
            string path = Path.GetTempFileName();
            TaskGroup group = new TaskGroup(null);
            group.AddTask(new WaitForUiContextInitTask(), null);
            group.AddTask(new ReadDumpFileTask(new FileIO(path), new MemoryPackage(dump)), null);
            group.AddTask(new CreateDumpFileTask(new FileIO(path), output), null);

            // Finished is raised once for the whole group of three tasks.
            Assert.Equal(1, Run(group));
            // CreateDumpFileTask passes the dump of the ReadDumpFileTask before it into its own
            // package.
            Assert.Same(dump, output.GetDataDump());
            // The file holds the package content that GetPackage returns, the byte 7.
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(path));
            File.Delete(path);
        }

        [Fact]
        public void TaskGroupStopsAtAFailingTask()
        {
            // Every path and dump here is null.
            CreateDumpFileTask create = new CreateDumpFileTask(new FileIO(null), new MemoryPackage(null));
            WaitForUiContextInitTask last = new WaitForUiContextInitTask();
            TaskGroup group = new TaskGroup(null);
            group.AddTask(new ReadDumpFileTask(new FileIO(null), new MemoryPackage(null)), null);
            group.AddTask(create, null);
            group.AddTask(last, null);

            // The group still finishes exactly once.
            Assert.Equal(1, Run(group));
            Assert.Equal(TaskResult.Error, create.TaskStatus());
            Assert.Equal(9010, create.GetError);
            // Tasks after the failing one never start.
            Assert.Equal(TaskResult.NotStarted, last.TaskStatus());

            // Without a previous task that holds data, the task ends in error 9000.
            CreateDumpFileTask alone = new CreateDumpFileTask(new FileIO(null), new MemoryPackage(null));
            // This task starts with no previous task at all.
            alone.Start(null, CancellationToken.None);
            Assert.Equal(new object[] { TaskResult.Error, 9000 }, new object[] { alone.TaskStatus(), alone.GetError });
        }

        [Fact]
        public void CancelledTaskGroupEndsWithTheCancelCode()
        {
            ReadDumpFileTask first = new ReadDumpFileTask(new FileIO(null), new MemoryPackage(null));
            CreateDumpFileTask second = new CreateDumpFileTask(new FileIO(null), new MemoryPackage(null));
            TaskGroup group = new TaskGroup(null);
            group.AddTask(first, null);
            group.AddTask(second, null);
            // The group is cancelled before it starts.
            group.Cancel();

            Assert.Equal(1, Run(group));
            // The first task ends with code 10, and the second never starts.
            Assert.Equal(10, first.GetError);
            Assert.Equal(TaskResult.NotStarted, second.TaskStatus());
        }

        private static int Run(TaskGroup Group)
        {
            // Counts how often Finished is raised.
            int finished = 0;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // No group may remain in TaskGroup's static buffer by the time Finished fires.
                Group.Finished += (s, e) => { finished++; Assert.Equal(0, TaskGroup.NumOfGroupsInBuffer); done.Set(); };
                Group.Start();
                // Fails after 10 seconds instead of hanging.
                Assert.True(done.Wait(10000));
            }
            // A short pause so that a second Finished would still be counted.
            Thread.Sleep(50);
            return finished;
        }

        /// <summary>
        /// One bootloader for device A, required by app versions above AppVersionAbove, whose
        /// package entry holds DfuFile (null: the entry is missing).
        /// </summary>
        private static FwManifestMng Bootloaders(CVersion AppVersionAbove, byte[] DfuFile = null)
        {
            // A bootloader definition that applies to device A only.
            FwManifestDef def = new FwManifestDef { Key = "BL", FirmwareType = FwType.Bootloader, DeviceKeys = new List<string> { "A" } };
            def.AddInstallTip(new InstallReq(InstallType.Required, new FwInstallCompare("A", FwType.App, AppVersionAbove)));
            // A package entry whose stream is DfuFile, or null.
            def.AddFileAccess(new PackageEntry(DfuFile));
            FwManifestMng mng = new FwManifestMng();
            mng.Add(def);
            return mng;
        }

        private static ICultureSource Culture(int Rank, params XElement[] Texts)
        {
            // The Rank attribute decides the order of sources in PriorityCultureSrc.
            return new XmlCultureSource(new XElement("Culture", new XAttribute("Type", "en-US"), new XAttribute("Rank", Rank), Texts));
        }

        /// <summary>
        /// A DfuSe file of one target with one element: prefix, target prefix, element, suffix
        /// (device 0x0102, PID 0xDF11, VID 0x2695, DFU 1.1a) and the CRC-32 register over the rest.
        /// </summary>
        private static byte[] DfuSe(int Address, byte[] Data)
        {
            MemoryStream file = new MemoryStream();
            BinaryWriter w = new BinaryWriter(file);
            // Signature and format version 1; together with the size below and the target count
            // that opens the next write, the prefix is 11 bytes.
            w.Write(Encoding.ASCII.GetBytes("DfuSe\u0001"));
            // The image size counts everything before the suffix: the 11-byte prefix, the 274-byte
            // target prefix, the 8-byte element header and the data.
            w.Write(11 + 274 + 8 + Data.Length);
            // A target count of 1 closes the prefix, and the target prefix then opens with its
            // signature.
            w.Write(Encoding.ASCII.GetBytes("\u0001Target"));
            // Alternate setting, named flag and name, all zero: 1 + 4 + 255 = 260 bytes, which
            // with the signature and two ints makes 6 + 260 + 8 = 274.
            w.Write(new byte[260]);
            // Target size, element count, element address and element size, each written as a
            // four-byte little-endian int.
            foreach (int field in new[] { 8 + Data.Length, 1, Address, Data.Length })
            {
                w.Write(field);
            }
            w.Write(Data);
            // The suffix fields before the CRC, lowest byte first.
            w.Write(new byte[] { 0x02, 0x01, 0x11, 0xDF, 0x95, 0x26, 0x1A, 0x01, (byte)'U', (byte)'F', (byte)'D', 16 });
            // Crc32.HashToUInt32 returns the standard CRC with its final inversion; inverting
            // again gives the raw register value that the suffix stores.
            w.Write(~Crc32.HashToUInt32(file.ToArray()));
            return file.ToArray();
        }

        private class PackageEntry : IManifestPackageEntryRead
        {
            private readonly byte[] _Data;

            public PackageEntry(byte[] Data)
            {
                _Data = Data;
            }

            public MemoryStream OpenSync()
            {
                // Null stands for a missing entry.
                return _Data == null ? null : new MemoryStream(_Data);
            }
        }

        /// <summary>
        /// Settings package held in memory: its content is the single byte 7 and its dump the Mem
        /// it was given.
        /// </summary>
        private class MemoryPackage : IPackage
        {
            /// <summary>
            /// The Mem given at construction, which AddDataDump replaces.
            /// </summary>
            private Mem _Dump;

            public MemoryPackage(Mem Dump)
            {
                _Dump = Dump;
            }

            /// <summary>
            /// Loading does nothing here, because the content is fixed.
            /// </summary>
            public void LoadPackage(Stream Data)
            {
            }

            public MemoryStream GetPackage()
            {
                return new MemoryStream(new byte[] { 7 });
            }

            public void AddDataDump(Mem Data)
            {
                _Dump = Data;
            }

            public Mem GetDataDump()
            {
                return _Dump;
            }
        }
    }
}
