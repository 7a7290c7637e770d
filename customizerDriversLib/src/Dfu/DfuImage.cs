using System;
using System.Collections.Generic;
using customizerDriversLib.Entry.Metadata;

namespace customizerDriversLib.Dfu
{
    /// <summary>
    /// DFU image file data information.
    /// </summary>
    /// <remarks>
    /// The update package inside of the header.  
    /// Care must be taken to use the correct header that references the correct firmware.
    /// Ensure the page address range for the firmware to make sure a firmware does not conflict.
    /// </remarks>
    public class DfuImage
    {
        private readonly List<DfuImageData> _segs;
        private readonly IMetadataProvider _metadata;

        private bool _isValid;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DfuImage() :
            this(new List<DfuImageData>(), new MetadataRepository())
        {
        }

        /// <summary>
        /// Constructor that takes a collection of segments.
        /// </summary>
        /// <param name="segments">Collection of file segments.</param>
        [Obsolete("Use the no or two arugment constructor.")]
        public DfuImage(ICollection<DfuImageData> segments) :
            this(segments, new MetadataRepository())
        {
        }

        /// <summary>
        /// Constructor that takes a collection of segments.
        /// </summary>
        /// <param name="segments">Collection of file segments.</param>
        /// <param name="metadata">Metadata provider for any metadata.</param>
        public DfuImage(IEnumerable<DfuImageData>? segments, IMetadataProvider metadata)
        {
            _segs = new List<DfuImageData>();

            if (segments != null)
            {
                _segs.AddRange(segments);
            }

            if (metadata != null)
            {
                _metadata = metadata;
            }
            else
            {
                _metadata = new MetadataRepository();
            }

            // The image is valid only with at least one segment and a caller-given metadata
            // provider. The default constructor and a null provider both leave it invalid.
            if (_segs.Count > 0 && metadata != null)
            {
                _isValid = true;
            }
        }

        /// <summary>
        /// DFU file segments.
        /// </summary>
        public IReadOnlyCollection<DfuImageData> Data => _segs;

        /// <summary>
        /// The metadata provider for any/all metadata information.
        /// </summary>
        public IMetadataProvider Metadata => _metadata;

        /// <summary>
        /// True if the image is valid, metadata setup and has segments.
        /// </summary>
        public bool IsValid => _isValid;

        /// <summary>
        /// File metadata information predefined for the firmware system.
        /// </summary>
        [Obsolete("This property is obsolete and will be removed in the next version.  Use the GetMetadata<IFwHeaderMetadata>(null) method instead.")]
        public IFwHeaderMetadata? Header => _metadata?.GetMetadata<IFwHeaderMetadata>(null);

        /// <summary>
        /// User specified metadata.
        /// </summary>
        [Obsolete("This property is obsolete and will be removed in the next version.  Use the GetMetadata<IHexImageSpecMetadata>(null) method instead.")]
        public DfuImageSpec? Spec => (DfuImageSpec?)_metadata?.GetMetadata<IHexImageSpecMetadata>(null);

        /// <summary>
        /// Adds a segment to the image.
        /// </summary>
        /// <param name="seg">Data segment to add.</param>
        [Obsolete("This method will be removed. Use one of the constructors instead to add data.")]
        public void AddSeg(DfuImageData seg)
        {
            _segs.Add(seg);
            // Marks the image valid even when it was built with a null provider.
            _isValid = true;
        }

        /// <summary>
        /// Verify that the file data matches.
        /// </summary>
        /// <param name="file">File to verify with.</param>
        /// <returns>True if the data matches.</returns>
        public bool Verify(DfuImage? file)
        {
            bool matched = false;

            // Order-sensitive: segments are compared pairwise by index, so the same segments in
            // another order do not match. A null file never matches, while two empty images do.
            if (file != null && file._segs.Count == _segs.Count)
            {
                for (int i = 0; i < _segs.Count; i++)
                {
                    if (!_segs[i].Verify(file._segs[i]))
                    {
                        return matched;
                    }
                }

                matched = true;
            }

            return matched;
        }

        /// <summary>
        /// Finds data in the file at a specific address and size.
        /// </summary>
        /// <param name="address">A method address to look at.</param>
        /// <param name="size">Number of bytes to find that exists inside of the image.</param>
        /// <param name="data">Data that was found if true is returned.</param>
        /// <returns>True if the data is found inside of the file.</returns>
        public bool Find(int address, int size, out byte[]? data)
        {
            bool found = false;
            data = null;

            // Returns the first segment that holds the whole range. A range spread over two
            // adjacent segments is not found.
            foreach (DfuImageData seg in _segs)
            {
                if (seg.Find(address, size, out data))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                data = null;
            }

            return found;
        }

        /// <summary>
        /// Get the total number of bytes in the file.
        /// </summary>
        /// <returns>Size of the file in bytes.</returns>
        public int GetSize()
        {
            int size = 0;

            foreach (DfuImageData seg in _segs)
            {
                size += seg.Size;
            }

            return size;
        }

        public DfuImage CreateNew(IEnumerable<DfuImageData> data)
        {
            // The new image shares this metadata provider, and it is valid only if data is not
            // empty.
            return new DfuImage(data, _metadata);
        }
    }
}
