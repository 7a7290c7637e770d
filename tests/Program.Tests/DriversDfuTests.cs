/*
 * Checks that DfuHexParser cuts one 0x300-byte block at 0x08000000 into images by two overlapping
 * specs. Each image's metadata is read from the header copied at its header address, and the part
 * no spec takes is reported as unused data.
 */
using System.Collections.Generic;
using System.Linq;
using customizerDriversLib.Dfu;
using customizerDriversLib.Dfu.Image;
using customizerDriversLib.Entry.Metadata;
using Xunit;

namespace Program.Tests
{
    public class DriversDfuTests
    {
        // {"version":"1.2.3","Manufacturer":"Maker","Platform":7}
        private static readonly byte[] Header =
        {
            0xA3, 0x67, 0x76, 0x65, 0x72, 0x73, 0x69, 0x6F, 0x6E, 0x65, 0x31, 0x2E, 0x32, 0x2E, 0x33, 0x6C, 0x4D, 0x61,
            0x6E, 0x75, 0x66, 0x61, 0x63, 0x74, 0x75, 0x72, 0x65, 0x72, 0x65, 0x4D, 0x61, 0x6B, 0x65, 0x72, 0x68, 0x50,
            0x6C, 0x61, 0x74, 0x66, 0x6F, 0x72, 0x6D, 0x07
        };

        [Fact]
        public void HexParserCutsEachImageOnceAndLeavesTheRestUnused()
        {
            // One block over two overlapping specs: the overlap goes to the first spec only, and
            // what no spec takes is left unused.
            var data = Enumerable.Repeat((byte)0xFF, 0x300).ToArray();
            // Header copies land at offsets 0 and 0x180, which are the two specs' header addresses
            // less the block base; everything else stays 0xFF.
            Header.CopyTo(data, 0x000);
            Header.CopyTo(data, 0x180);
            var specs = new List<DfuImageSpec>
            {
                new DfuImageSpec(0x08000000, 0x180, 0x08000000, 0x40, DfuImageType.NormalBootloader),
                new DfuImageSpec(0x08000100, 0x100, 0x08000180, 0x40, DfuImageType.Application)
            };
            var parser = new DfuHexParser(new[] { new DfuImageData(0x08000000, 0x300, data) }, specs);

            Assert.False(parser.Parse());
            var app = parser.ImageSet.Find(DfuImageType.Application);
            Assert.Equal(0x08000180, Assert.Single(app.Data).Address);
            // The Application spec spans 0x08000100 to 0x08000200, but its first 0x80 bytes went
            // to the bootloader spec, leaving 0x80 bytes from 0x08000180.
            Assert.Equal(0x80, app.GetSize());
            // Platform 7 is read from the header copy at 0x08000180.
            Assert.Equal(7, app.Metadata.GetMetadata<IFwHeaderMetadata>(null).ImgPlatform);
            var unused = Assert.Single(parser.UnusedData);
            // The block ends at 0x08000300 and the specs reach only 0x08000200, so 0x100 bytes
            // from there are unused.
            Assert.Equal((0x08000200, 0x100), (unused.Address, unused.Size));
        }
    }
}
