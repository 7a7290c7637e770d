/*
 * Turns a whole DfuSe stream into a DfuImage. Parse copies the stream into memory, checks the
 * prefix signature, the suffix fields and the CRC, then walks each target's elements into
 * segments. The lowest start and highest end of the segments give the image spec. The suffix's USB
 * ids and device version become the file metadata, and both pages go into the image's metadata
 * repository.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Text;
using customizerDriversLib.Entry.Metadata;
using customizerLib;

namespace customizerDriversLib.Dfu.Image.Parsers
{
    /// <summary>
    /// Reads a DfuSe (.dfu) file: prefix, targets of elements, and suffix with USB ids and CRC.
    /// Every element becomes one segment of the image; the image carries the file's USB ids and
    /// version, and a spec of the given type over all its segments.
    /// </summary>
    public class DfuFileParser : IDisposable
    {
        /// <summary>
        /// Prefix layout: 5-byte signature, version byte, 4-byte size, then the target count at
        /// byte 10, which the target loop reads.
        /// </summary>
        private const int PrefixSize = 11;
        /// <summary>
        /// Target prefix layout: the "Target" text comes first, and the element count is the 4-byte
        /// value at offset 270.
        /// </summary>
        private const int TargetPrefixSize = 274;
        /// <summary>
        /// Suffix layout: bcdDevice, idProduct, idVendor, bcdDFU, "UFD", a length byte, then the
        /// 4-byte CRC.
        /// </summary>
        private const int SuffixSize = 16;

        private readonly Stream _stream;
        private readonly DfuImageType _type;
        private DfuImage _image;

        public DfuFileParser(Stream stream, DfuImageType type)
        {
            _stream = stream;
            _type = type;
        }

        /// <summary>
        /// The image of the last successful Parse, else null.
        /// </summary>
        public DfuImage Image => _image;

        /// <summary>
        /// Returns true if the stream could not be read or is no valid DfuSe file.
        /// </summary>
        public bool Parse()
        {
            // Cleared first, so every failed parse leaves Image null, even when an earlier Parse
            // succeeded.
            _image = null;
            byte[] file;
            try
            {
                var copy = new MemoryStream();
                // Copies from the stream's current position to its end; a second Parse without
                // rewinding gets an empty copy and fails the length check.
                _stream.CopyTo(copy);
                file = copy.ToArray();
            }
            catch (Exception e) when (e is IOException || e is NotSupportedException || e is ObjectDisposedException)
            {
                // Only these stream errors count as a failed parse; any other exception reaches
                // the caller.
                return true;
            }

            // 27 bytes is the smallest file that holds both prefix and suffix; targets are
            // bounds-checked in the loop.
            if (file.Length < PrefixSize + SuffixSize)
            {
                return true;
            }

            var suffix = file.AsSpan(file.Length - SuffixSize);
            // The stored CRC must equal the bitwise complement of the standard CRC-32 over every
            // byte except its own last four.
            if (Encoding.ASCII.GetString(file, 0, 5) != "DfuSe" || file[5] != 1
                || BinaryPrimitives.ReadUInt16LittleEndian(suffix.Slice(6)) != 0x011A
                || Encoding.ASCII.GetString(suffix.Slice(8, 3)) != "UFD" || suffix[11] != SuffixSize
                || BinaryPrimitives.ReadUInt32LittleEndian(suffix.Slice(12)) != ~Crc32.HashToUInt32(file.AsSpan(0, file.Length - 4)))
            {
                return true;
            }

            // pos and end are long, so pos + size with a uint size up to 4 GiB cannot overflow
            // before it is compared to end.
            long end = file.Length - SuffixSize;
            long pos = PrefixSize;
            var segments = new List<DfuImageData>();
            for (int t = 0; t < file[10]; t++)
            {
                // Stops at the suffix: a target prefix that would run past end fails instead of
                // reading suffix bytes.
                if (pos + TargetPrefixSize > end || Encoding.ASCII.GetString(file, (int)pos, 6) != "Target")
                {
                    return true;
                }

                uint elements = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan((int)pos + 270));
                pos += TargetPrefixSize;
                for (uint e = 0; e < elements; e++)
                {
                    if (pos + 8 > end)
                    {
                        return true;
                    }

                    uint address = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan((int)pos));
                    uint size = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan((int)pos + 4));
                    pos += 8;
                    // Addresses above int.MaxValue are rejected because segments hold int
                    // addresses; since pos + size <= end, size also fits in an int.
                    if (address > int.MaxValue || pos + size > end)
                    {
                        return true;
                    }

                    // Copies the element's bytes, so segments do not share the file buffer.
                    segments.Add(new DfuImageData((int)address, (int)size, file.AsSpan((int)pos, (int)size).ToArray()));
                    pos += size;
                }
            }

            // A file whose targets hold no elements is a failure, so Min and Max below never see
            // an empty list.
            if (segments.Count == 0)
            {
                return true;
            }

            // For example, elements at 0x08000000 (0x100 bytes) and 0x08004000 (0x200 bytes) give
            // low 0x08000000 and a spec size of 0x4200, with the gap included.
            int low = segments.Min(s => s.Address);
            long high = segments.Max(s => (long)s.Address + s.Size);
            // bcdDevice 0x0102 becomes CVersion(1, 2): the high byte, then the low byte.
            int bcdDevice = BinaryPrimitives.ReadUInt16LittleEndian(suffix);
            int idProduct = BinaryPrimitives.ReadUInt16LittleEndian(suffix.Slice(2));
            int idVendor = BinaryPrimitives.ReadUInt16LittleEndian(suffix.Slice(4));
            var pages = new List<KeyValuePair<MetadataPageId, IMetadata>>
            {
                new KeyValuePair<MetadataPageId, IMetadata>(new MetadataPageId(typeof(IDfuFileMetadata), null),
                    new DfuFileMetadata(idVendor, idProduct, new CVersion(bcdDevice >> 8, bcdDevice & 0xFF))),
                new KeyValuePair<MetadataPageId, IMetadata>(new MetadataPageId(typeof(IHexImageSpecMetadata), null),
                    new DfuImageSpec(low, (int)(high - low), _type))
            };
            _image = new DfuImage(segments, new MetadataRepository(pages));
            return false;
        }

        public void Dispose()
        {
            // The parser owns the stream and disposes it.
            _stream?.Dispose();
        }
    }
}
