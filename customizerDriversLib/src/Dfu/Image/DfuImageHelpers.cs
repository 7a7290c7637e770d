/*
 * Builds DfuImage instances by pairing raw image data with a metadata repository. Each metadata
 * page is keyed by its interface type.
 */
using System.Collections.Generic;
using customizerDriversLib.Entry.Metadata;

namespace customizerDriversLib.Dfu.Image
{
    public static class DfuImageHelpers
    {
        /// <summary>
        /// Stores two pages: the firmware header and the hex-image spec. DfuImageSet needs the spec
        /// page to collect specs and to find an image by type.
        /// </summary>
        public static DfuImage Create(IEnumerable<DfuImageData> data, IFwHeaderMetadata header, IHexImageSpecMetadata spec)
        {
            var metadata = new MetadataRepository(new List<KeyValuePair<MetadataPageId, IMetadata>>()
            {
                new KeyValuePair<MetadataPageId, IMetadata>(new MetadataPageId(typeof(IFwHeaderMetadata)), header),
                new KeyValuePair<MetadataPageId, IMetadata>(new MetadataPageId(typeof(IHexImageSpecMetadata)), spec)
            });

            return new DfuImage(data, metadata);
        }

        /// <summary>
        /// Stores only the header page, so no hex-image spec page is registered for the image this
        /// returns.
        /// </summary>
        public static DfuImage Create(IEnumerable<DfuImageData> data, IFwHeaderMetadata header)
        {
            var metadata = new MetadataRepository(new List<KeyValuePair<MetadataPageId, IMetadata>>()
            {
                new KeyValuePair<MetadataPageId, IMetadata>(new MetadataPageId(typeof(IFwHeaderMetadata)), header)
            });

            return new DfuImage(data, metadata);
        }
    }
}
