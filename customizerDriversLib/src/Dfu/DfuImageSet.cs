/*
 * Holds an ordered group of DFU images and can look one up by image type. The image-list
 * constructor copies the list and gathers the first hex-image spec page of each valid image. If it
 * meets an invalid image it marks the set as failed and discards every spec gathered so far, so
 * Specs is either complete or empty. The parameterless constructor builds an empty set that is
 * always reported invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using customizerDriversLib.Entry.Metadata;

namespace customizerDriversLib.Dfu
{
    public class DfuImageSet
    {
        /// <summary>
        /// Copy of the caller's images in their original order; Find scans it front to back.
        /// </summary>
        private readonly List<DfuImage> _images;
        /// <summary>
        /// Spec pages gathered from valid images; it stays empty whenever _isError is set.
        /// </summary>
        private readonly List<DfuImageSpec> _specs;
        private readonly bool _isError;

        public DfuImageSet()
        {
            _images = new List<DfuImage>();
            _specs = new List<DfuImageSpec>();
            // An empty set counts as failed, which lets callers build a placeholder that IsValid
            // rejects.
            _isError = true;
        }

        public DfuImageSet(ICollection<DfuImage> images)
        {
            if (images == null)
                throw new ArgumentNullException("images");
            if (images.Count == 0)
                throw new ArgumentException("images cannot be empty", "images");

            // The images are copied into a new list, so later changes to the caller's collection
            // do not show here.
            _images = new List<DfuImage>(images);
            _specs = new List<DfuImageSpec>();
            foreach (DfuImage di in images)
            {
                if (di.IsValid)
                {
                    // Only images that carry at least one spec page add to _specs. The first page
                    // must be a DfuImageSpec for the cast to succeed.
                    if (di.Metadata.GetMetadata<IHexImageSpecMetadata>().Count != 0)
                        _specs.Add((DfuImageSpec)di.Metadata.GetMetadata<IHexImageSpecMetadata>().First());
                }
                else
                {
                    _isError = true;
                    // Scanning stops at the first invalid image, so specs after it are never read.
                    break;
                }
            }

            if (_isError)
                _specs.Clear();
        }

        public IReadOnlyList<DfuImage> Images
        {
            get { return _images; }
        }

        [Obsolete("This property is obsolete and will be removed in the next version. Use the Metadata.GetMetadata<IHexImageSpecMetadata>() method for each DfuImage.")]
        public List<DfuImageSpec>  Specs
        {
            get { return _specs; }
        }

        public bool IsValid
        {
            get { return !_isError; }
        }

        /// <summary>
        /// Returns the first valid image whose spec page has the given type, or null. An image
        /// whose spec page is null is skipped, because the null-conditional yields null and the
        /// comparison is false.
        /// </summary>
        public DfuImage Find(DfuImageType type)
        {
            DfuImage di = null;
            foreach (DfuImage img in _images)
            {
                if (img.IsValid && (img.Metadata.GetMetadata<IHexImageSpecMetadata>(null)?.ImageType == type))
                {
                    di = img;
                    break;
                }
            }

            return di;
        }
    }
}
