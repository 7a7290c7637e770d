/*
 * Tests firmware update from end to end. ReadSet writes an Intel HEX file holding a bootloader and
 * an application. Each image is a 40-byte code block plus a CBOR header 0x200 bytes in, and
 * ReadSet reads the file back through DriverMain.DfuReader against the specs from Specs. The
 * resulting set feeds the programming tests: one writes it and reads it back, one times out with
 * no device, one refuses an application outside flash, and one cancels mid-way. DfuSe builds a
 * DfuSe file in memory with its CRC for the parser test. The constructor puts the simulated device
 * into DFU mode, and single tests switch it off or back on where they need to.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.IO;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using customizerDriversLib.Dfu;
using customizerDriversLib.Dfu.Image.Parsers;
using customizerDriversLib.Dfu.Responses;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Interop.Stm32CubeProgrammer;
using customizerDriversLib.Protocol.Responses.Errors;
using Microsoft.Reactive.Testing;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Firmware update through DriverMain, over the native stand-ins in stubs/StCubeProg (one
    /// simulated DFU device, 1 MiB of flash at 0x08000000) and stubs/User32. The simulated device
    /// is one per process, so these tests run alone.
    /// </summary>
    [CollectionDefinition(nameof(FirmwareUpdateTests), DisableParallelization = true)]
    [Collection(nameof(FirmwareUpdateTests))]
    public class FirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// Flash addresses of the two images and where their headers sit: an image at A has its
        /// header at A + 0x200, given 0x80 bytes in its spec, so the application header is at
        /// 0x08020200.
        /// </summary>
        private const int Boot = 0x08000000, App = 0x08020000, HeaderOffset = 0x200, HeaderSize = 0x80;
        /// <summary>
        /// Both image types, passed to every DfuRawProgram call here so the bootloader and the
        /// application are programmed together.
        /// </summary>
        private static readonly DfuImageType[] BothImages = { DfuImageType.NormalBootloader, DfuImageType.Application };
        /// <summary>
        /// A new driver per test, since xUnit builds a new instance of the class for each test;
        /// Dispose releases it.
        /// </summary>
        private readonly DriverMain _driver = new DriverMain(DeviceConfig.Default());
        /// <summary>
        /// Fresh temporary folder for the HEX file, removed with its contents in Dispose.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        /// <summary>The stand-in's own switch: the device enters DFU mode (1) or is gone (0).</summary>
        [DllImport("CubeProgrammer_API.so")]
        private static extern void simSetDfuDevice(int present);

        /// <summary>
        /// Puts the simulated device into DFU mode before each test, whatever state the previous
        /// test left it in.
        /// </summary>
        public FirmwareUpdateTests()
        {
            simSetDfuDevice(1);
        }

        public void Dispose()
        {
            _driver.Dispose();
            // Recursive delete, so the written firmware.hex goes with the folder.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void DfuReaderReadsHexFileIntoImagesWithTheirHeaders()
        {
            // Application at 0x08020000, inside the 1 MiB the simulated flash covers.
            var set = ReadSet(App);

            Assert.True(set.IsValid);
            var app = set.Find(DfuImageType.Application);
            // Two segments per image: the code block at the image start and the CBOR header at
            // start + 0x200, both written by ReadSet.
            Assert.Equal(new[] { App, App + HeaderOffset }, app.Data.Select(d => d.Address));
            // Platform 7 and version 2.0.1 come from the CBOR map that Header wrote for the
            // application.
            Assert.Equal(7, app.Metadata.GetMetadata<IFwHeaderMetadata>(null).ImgPlatform);
            Assert.Equal("2.0.1", app.Metadata.GetMetadata<IFwHeaderMetadata>(null).ImgFirmwareVersion.Value);
            var boot = set.Find(DfuImageType.NormalBootloader);
            Assert.Equal("1.0.0", boot.Metadata.GetMetadata<IFwHeaderMetadata>(null).ImgFirmwareVersion.Value);
            // The bootloader's first segment holds Code(1), the 40 bytes 0, 1, 2 up to 39.
            Assert.Equal(Code(1), boot.Data.First().Data);
        }

        [Fact]
        public async Task DfuRawProgramWritesTheImagesAndDfuRawReadReadsThemBack()
        {
            var set = ReadSet(App);
            var progress = new List<double>();

            // SyncProgress records each percentage on the reporting thread, so the list is
            // complete when the await returns.
            var resp = await _driver.GetProgrammer(null).DfuRawProgram(set, BothImages, new SyncProgress(progress.Add), CancellationToken.None).ToTask();

            Assert.Equal(ResponseError.NoError, resp.Error);
            // At least one value strictly between 0 and 100 shows that progress was reported
            // during the transfer, not only at its end.
            Assert.Contains(progress, p => p > 0 && p < 100);
            Assert.Equal(100.0, progress.Last());
            // The programmer started the application, so the device left DFU mode; it enters it again.
            simSetDfuDevice(1);
            // Reads back with the same specs the file was read with, so each written image has a
            // counterpart.
            var read = await _driver.GetProgrammer(null).DfuRawRead(Specs(App), CancellationToken.None).ToTask();
            foreach (var image in set.Images)
            {
                var type = image.Metadata.GetMetadata<IHexImageSpecMetadata>(null).ImageType;
                // Matches a read image to the written one by the type in its spec metadata, not by
                // order.
                var back = read.Single(r => r.Metadata.GetMetadata<IHexImageSpecMetadata>(null).ImageType == type);
                foreach (var segment in image.Data)
                {
                    Assert.True(back.Find(segment.Address, segment.Size, out var bytes));
                    // Only the first Size bytes of a written segment's buffer are compared with
                    // the bytes Find returns for that range.
                    Assert.Equal(segment.Data.Take(segment.Size), bytes);
                }
                // The header read from the device must decode to the same version as the file's
                // header.
                Assert.Equal(image.Metadata.GetMetadata<IFwHeaderMetadata>(null).ImgFirmwareVersion.Value,
                    back.Metadata.GetMetadata<IFwHeaderMetadata>(null).ImgFirmwareVersion.Value);
            }
        }

        [Fact]
        public void DfuFileParserReadsADfuSeFileAndRefusesABadChecksum()
        {
            // 4 data bytes at 0x08004000, so the file is 11 + 274 + 8 + 4 = 297 bytes before its
            // 16-byte suffix.
            var file = DfuSe(0x08004000, new byte[] { 1, 2, 3, 4 });

            using (var parser = new DfuFileParser(new MemoryStream(file), DfuImageType.NormalBootloader))
            {
                // As this test expects it, Parse returns false for a good file.
                Assert.False(parser.Parse());
                var segment = Assert.Single(parser.Image.Data);
                Assert.Equal(0x08004000, segment.Address);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, segment.Data);
                var info = parser.Image.Metadata.GetMetadata<IDfuFileMetadata>(null);
                // VID and PID come from the suffix that DfuSe wrote.
                Assert.Equal((0x2695, 0xDF11), (info.UsbVid.Value, info.UsbPid.Value));
                // The image type is the one passed to the parser, not one taken from the file.
                Assert.Equal(DfuImageType.NormalBootloader, parser.Image.Metadata.GetMetadata<IHexImageSpecMetadata>(null).ImageType);
            }

            // Flips one bit of the last byte, the top byte of the little-endian CRC, so the stored
            // CRC no longer matches.
            file[file.Length - 1] ^= 1;
            using (var parser = new DfuFileParser(new MemoryStream(file), DfuImageType.NormalBootloader))
            {
                // A checksum mismatch makes Parse return true.
                Assert.True(parser.Parse());
            }
        }

        [Fact]
        public async Task DfuRawProgramWithNoDfuDeviceTimesOutWithDfuDeviceNotFound()
        {
            // No DFU device, so no connect attempt can succeed.
            simSetDfuDevice(0);
            var scheduler = new TestScheduler();
            // Built directly rather than through the driver, so a TestScheduler drives its timing.
            var programmer = new DeviceProgrammer(null, new StCubeProgHi(new StCubeProg()), scheduler);

            var task = programmer.DfuRawProgram(ReadSet(App), BothImages, null, CancellationToken.None).ToTask();
            // The 600 connect ticks of 100 ms pass in virtual time.
            while (!task.IsCompleted)
            {
                // Start runs every item due in virtual time; the short real delay gives other
                // threads time to queue more items, so the loop repeats until the task completes.
                scheduler.Start();
                await Task.Delay(10);
            }

            // After 60 s of virtual time (600 × 100 ms) of failed connects, the response carries
            // DfuDeviceNotFound.
            Assert.Equal(ResponseError.DfuDeviceNotFound, (await task).Error);
        }

        [Fact]
        public async Task DfuRawProgramRefusesAnImageOutsideTheDeviceMemory()
        {
            // 0x08100000 is the first address past 1 MiB of flash from 0x08000000, so the
            // application's range starts outside the device.
            var resp = await _driver.GetProgrammer(null).DfuRawProgram(ReadSet(0x08100000), BothImages, null, CancellationToken.None).ToTask();

            // The set-level error names the failing image, and its inner error gives the per-image
            // program error.
            var error = Assert.IsType<DfuImageSetProgRespErr>(resp);
            Assert.Equal(DfuImageType.Application, error.ImageType);
            Assert.Equal(DfuImageProgramError.WriteRequiredRead, Assert.IsType<DfuImageProgRespErr>(error.InnerError).ProgramError);
        }

        [Fact]
        public async Task CancelledDfuRawProgramStops()
        {
            // Cancelled from within the first progress report, so programming has already started
            // when the token fires.
            using var cancel = new CancellationTokenSource();
            var programmer = _driver.GetProgrammer(null);

            // ThrowsAnyAsync accepts OperationCanceledException or any type derived from it, such
            // as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                programmer.DfuRawProgram(ReadSet(App), BothImages, new SyncProgress(_ => cancel.Cancel()), cancel.Token).ToTask());
        }

        /// <summary>
        /// The bootloader spans 0x4000 bytes from 0x08000000 and the application 0x20000 bytes from
        /// app, and each spec also gives its header's address and 0x80-byte size. ReadSet and the
        /// read-back must get the same app address, or their specs differ.
        /// </summary>
        private static List<DfuImageSpec> Specs(int app)
        {
            return new List<DfuImageSpec>
            {
                new DfuImageSpec(Boot, 0x4000, Boot + HeaderOffset, HeaderSize, DfuImageType.NormalBootloader),
                new DfuImageSpec(app, 0x20000, app + HeaderOffset, HeaderSize, DfuImageType.Application),
            };
        }

        /// <summary>
        /// Writes an Intel HEX file with a bootloader and an application, each with its CBOR
        /// header, and reads it through DriverMain.DfuReader.
        /// </summary>
        private DfuImageSet ReadSet(int app)
        {
            // Rewritten on each call, in a folder that belongs to this test instance.
            var path = Path.Combine(_dir, "firmware.hex");
            var lines = new List<string>();
            // Four segments: each image's code at its start and its header 0x200 bytes in.
            foreach (var (address, data) in new[] { (Boot, Code(1)), (Boot + HeaderOffset, Header("1.0.0", "MiniBoot")), (app, Code(2)), (app + HeaderOffset, Header("2.0.1", "MiniApp")) })
            {
                // Type 4 record carrying the upper 16 bits of the segment's address; for
                // 0x08020000 the data is 08 02 and the line is :020000040802F0.
                lines.Add(Record(0, 4, new[] { (byte)(address >> 24), (byte)(address >> 16) }));
                // Data records of at most 16 bytes, so a 40-byte code block gives records of 16,
                // 16 and 8.
                for (int i = 0; i < data.Length; i += 16)
                {
                    // Only the low 16 bits go in the record, and the type 4 record before it
                    // supplies the rest; this holds because no segment here crosses a 64 KiB
                    // boundary.
                    lines.Add(Record((address + i) & 0xFFFF, 0, data.Skip(i).Take(16).ToArray()));
                }
            }
            // End-of-file record, written as :00000001FF.
            lines.Add(Record(0, 1, Array.Empty<byte>()));
            File.WriteAllLines(path, lines);

            // The test takes false from ReadFile as success.
            Assert.False(_driver.DfuReader.ReadFile(path, Specs(app), out var set));
            return set;
        }

        /// <summary>
        /// Builds one Intel HEX line: byte count, 16-bit address, record type and data in uppercase
        /// hex after a colon, then a checksum byte that makes all the bytes sum to zero modulo 256.
        /// For the end-of-file record the bytes 00 00 00 01 sum to 1, so the checksum is 0xFF.
        /// </summary>
        private static string Record(int address, int type, byte[] data)
        {
            var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type }.Concat(data).ToArray();
            return ":" + Convert.ToHexString(bytes) + ((byte)-bytes.Sum(b => b)).ToString("X2");
        }

        /// <summary>
        /// 40 bytes of i × seed, truncated to a byte; seeds 1 and 2 keep the bootloader's code
        /// distinct from the application's.
        /// </summary>
        private static byte[] Code(int seed)
        {
            return Enumerable.Range(0, 40).Select(i => (byte)(i * seed)).ToArray();
        }

        /// <summary>
        /// CBOR map of four text keys; the reader's header metadata takes version and Platform from
        /// it, as the first test checks.
        /// </summary>
        private static byte[] Header(string version, string app)
        {
            var writer = new CborWriter();
            // The map size is declared up front, so it must equal the four key/value pairs written
            // below, or WriteEndMap throws.
            writer.WriteStartMap(4);
            writer.WriteTextString("version");
            writer.WriteTextString(version);
            writer.WriteTextString("Manufacturer");
            writer.WriteTextString("Maker");
            writer.WriteTextString("Platform");
            writer.WriteUInt32(7);
            writer.WriteTextString("app");
            writer.WriteTextString(app);
            writer.WriteEndMap();
            return writer.Encode();
        }

        /// <summary>
        /// A DfuSe file with one target and one element, from VID 0x2695, PID 0xDF11.
        /// </summary>
        private static byte[] DfuSe(int address, byte[] data)
        {
            // The writer is never flushed or disposed; BinaryWriter over a MemoryStream writes
            // straight through, so ToArray sees every byte.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // DfuSe prefix: signature, format version 1, image size without the suffix, and a
            // count of one target.
            writer.Write("DfuSe"u8);
            writer.Write((byte)1);
            // 11-byte prefix + 274-byte target prefix + 8-byte element header + data.
            writer.Write(11 + 274 + 8 + data.Length);
            writer.Write((byte)1);
            // Target prefix: signature, alternate setting 0, an unnamed flag of 0, a 255-byte
            // empty name, then the size of the target's elements and their count of 1.
            writer.Write("Target"u8);
            writer.Write((byte)0);
            writer.Write(0);
            writer.Write(new byte[255]);
            writer.Write(8 + data.Length);
            writer.Write(1);
            // Element: load address, length, then the data.
            writer.Write(address);
            writer.Write(data.Length);
            writer.Write(data);
            // DFU suffix, in little-endian fields: device release, PID, VID, DFU release, the UFD
            // signature and the suffix length of 16.
            writer.Write((ushort)0x0102);
            writer.Write((ushort)0xDF11);
            writer.Write((ushort)0x2695);
            writer.Write((ushort)0x011A);
            writer.Write("UFD"u8);
            writer.Write((byte)16);
            // The CRC-32 register without its final inversion, over every byte before it.
            uint crc = 0xFFFFFFFF;
            foreach (var b in stream.ToArray())
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    // One reflected CRC-32 step per bit, least significant bit first, with
                    // polynomial 0xEDB88320.
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            // Written little-endian as the file's last four bytes, over which the parser checks.
            writer.Write(crc);
            return stream.ToArray();
        }

        /// <summary>
        /// Calls the action at once on the reporting thread. Progress&lt;T&gt; would instead post
        /// to a captured context or the thread pool, so the program test's list could lack values
        /// after the await, and the cancel test's cancellation could arrive late.
        /// </summary>
        private sealed class SyncProgress : IProgress<double>
        {
            private readonly Action<double> _report;

            public SyncProgress(Action<double> report)
            {
                _report = report;
            }

            public void Report(double value)
            {
                _report(value);
            }
        }
    }
}
