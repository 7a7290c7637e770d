/*
 * Gives the address ranges of one firmware image inside a hex file: where the image starts, how
 * large it is, and optionally where its info header sits. It exposes the same values twice:
 * through its own properties and through the nullable members of IHexImageSpecMetadata.
 */
using System;
using System.Collections.Generic;
using customizerDriversLib.Entry.Metadata;

namespace customizerDriversLib.Dfu
{
    public class DfuImageSpec : IHexImageSpecMetadata
    {
        private readonly int _startAddress;
        private readonly int _size;
        private readonly int? _headerAddress;
        private readonly int? _headerSize;
        private readonly DfuImageType _type;

        /// <summary>
        /// With this constructor, HeaderAddress and HeaderSize stay null, so any reader of
        /// InfoHeaderStartAddress.Value would throw.
        /// </summary>
        public DfuImageSpec(int startAddress, int size, DfuImageType type)
        {
            _startAddress = startAddress;
            _size = size;
            _type = type;
        }
        public DfuImageSpec(int startAddress, int size, int headerAddress, int headerSize, DfuImageType type)
        {
            _startAddress = startAddress;
            _size = size;
            _headerAddress = headerAddress;
            _headerSize = headerSize;
            _type = type;
        }

        public int StartAddress
        {
            get { return _startAddress; }
        }
        public int Size
        {
            get { return _size; }
        }
        public int? HeaderAddress
        {
            get { return _headerAddress; }
        }
        public int? HeaderSize
        {
            get { return _headerSize; }
        }
        public DfuImageType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// These interface members return the same fields as the properties above, widened to
        /// nullable types.
        /// </summary>
        public DfuImageType? ImageType
        {
            get { return _type; }
        }
        public int? ImageStartAddress
        {
            get { return _startAddress; }
        }
        public int? ImageSize
        {
            get { return _size; }
        }
        public int? InfoHeaderStartAddress
        {
            get { return _headerAddress; }
        }
        public int? InfoHeaderSize
        {
            get { return _headerSize; }
        }

        /// <summary>
        /// Reports one metadata page, keyed by the IHexImageSpecMetadata type with a null second
        /// argument. A new read-only list is built on each call.
        /// </summary>
        public IReadOnlyCollection<MetadataPageId> GetAllPages()
        {
            return new List<MetadataPageId>()
            {
                new MetadataPageId(typeof(IHexImageSpecMetadata), null)
            }.AsReadOnly();
        }
    }
}
