using System;
using System.Collections.Generic;
using System.Linq;
using customizerDriversLib.Cbor;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses.Cbor.Headers;

namespace customizerDriversLib.Dfu.Image
{
    // Parse DFU image data to DFU images
    public class DfuHexParser
    {
        private readonly IReadOnlyCollection<DfuImageData> _data;
        private readonly IReadOnlyList<IHexImageSpecMetadata> _specs;
        private readonly Func<IReadOnlyCollection<DfuImageData>, IHexImageSpecMetadata, IFwHeaderMetadata> _headerParser;
        private bool _isError;
        /// <summary>
        /// Holds the split pieces that no spec consumed. It is replaced on every Parse call.
        /// </summary>
        private List<DfuImageData> _remainder;
        private DfuImageSet _imageSet;

        /// <summary>
        /// Construct DfuHexParser
        /// </summary>
        /// <param name="data">DfuImageData as list</param>
        /// <param name="specs">ImageSpecsMetadata as list. It must be equal to list element count of DfuImages and will be mapped on DfuImages</param>
        public DfuHexParser(IReadOnlyCollection<DfuImageData> data, IReadOnlyList<DfuImageSpec> specs)
            :this(data, specs, (d, s) => GetHeader(d, s))
        {
        }
        /// <summary>
        /// Construct custom DfuHexParser
        /// </summary>
        /// <param name="data">DfuImageData as list</param>
        /// <param name="specs">ImageSpecsMetadata as list. It must be equal to list element count of DfuImages and will be mapped on DfuImages</param>
        /// <param name="headerParser">Function to retrieve Header. First parameter is data list. Second parameter is spec. Return must be null when something went wrong.</param>
        /// <exception cref="System.ArgumentNullException">when specs is null</exception>
        /// <exception cref="System.ArgumentException">when specs count is 0</exception>
        public DfuHexParser(IReadOnlyCollection<DfuImageData> data, IReadOnlyList<IHexImageSpecMetadata> specs, Func<IReadOnlyCollection<DfuImageData>, IHexImageSpecMetadata, IFwHeaderMetadata> headerParser)
        {
            if (specs == null)
                throw new ArgumentNullException("specs");
            if (!specs.Any())
                throw new ArgumentException("Must contain at least one spec.", "specs");

            _data = data;
            _specs = specs;
            _headerParser = headerParser;
            _imageSet = null;
            _remainder = new List<DfuImageData>();
            // IsValid stays false until a Parse call succeeds.
            _isError = true;
        }

        public bool IsValid
        {
            get { return !_isError; }
        }
        public DfuImageSet ImageSet
        {
            get { return _imageSet; }
        }
        public IReadOnlyCollection<DfuImageData> UnusedData
        {
            get { return _remainder; }
        }

        public bool Parse()
        {
            // Reset first so that repeated Parse calls start from a failed state.
            _isError = true;
            var datas = new List<List<DfuImageData>>(_specs.Count);
            var headers = new List<IFwHeaderMetadata>(_specs.Count);
            var remainder = new List<DfuImageData>();
            
            // Null data leaves the error flag set, producing an empty invalid set.
            if (_data != null)
            {
                // One bucket per spec, at the same index. The buckets, the specs and the headers
                // are matched by position.
                for (int i = 0; i < _specs.Count; i++)
                {
                    datas.Add(new List<DfuImageData>());
                }

                foreach (var d in _data)
                {
                    // Each data block is cut against every spec, so one spec can collect pieces
                    // from several blocks.
                    ImageDataSplitter splitter = new ImageDataSplitter(d);
                    int specCount = 0;

                    // Split DfuImageData to the specified ranges which is given by ImageSpecs.
                    foreach (var spec in _specs)
                    {
                        List<DfuImageData> data = new List<DfuImageData>();
                        // Requires the spec's start address and size to be set, because .Value on
                        // a null throws.
                        data.AddRange(splitter.Split(spec.ImageStartAddress.Value, spec.ImageSize.Value));
                        foreach (var dfuImage in data)
                        {
                            datas[specCount].Add(dfuImage);
                        }
                        specCount++;
                    }

                    // Return unused datas
                    foreach (var rem in splitter.Remainder)
                    {
                        remainder.Add(rem);
                    }
                }

                // Check if all datas have data
                bool allHaveData = true;
                foreach (var list in datas)
                {
                    // If any spec got no pieces, the parse fails and no headers are read.
                    if (list.Count == 0)
                    {
                        allHaveData = false;
                        break;
                    }
                }

                if (allHaveData)
                {
                    // Parse headers
                    bool headersValid = true;
                    for (int i = 0; i < _specs.Count; i++)
                    {
                        var header = _headerParser(datas[i], _specs[i]);
                        // A null header means the header could not be found or decoded, and that
                        // fails the whole parse.
                        if (header == null)
                        {
                            headersValid = false;
                            break;
                        }

                        headers.Add(header);
                    }

                    _isError = !headersValid;
                }
            }

            if (!_isError)
            {
                var list = new List<DfuImage>();
                for (int i = 0; i < _specs.Count; i++)
                {
                    // Each image gets its own pieces, its header and its spec, taken from the same
                    // index.
                    list.Add(DfuImageHelpers.Create(datas[i], headers[i], _specs[i]));
                }

                _imageSet = new DfuImageSet(list);
                _remainder = remainder; 
            }
            else
            {
                _imageSet = new DfuImageSet();
                // On failure the remainder is emptied, so UnusedData never holds pieces from a
                // failed parse.
                _remainder = new List<DfuImageData>();
            }


            return _isError;
        }


        /// <summary>
        /// Finds the info header range within this image's pieces and decodes it as CBOR. Returns
        /// null when the range is absent or decoding fails.
        /// </summary>
        private static IFwHeaderMetadata GetHeader(IReadOnlyCollection<DfuImageData> data, IHexImageSpecMetadata spec)
        {
            IFwHeaderMetadata header = null;
            // The spec must carry an info header address and size. A null in either throws
            // InvalidOperationException here, outside the try.
            var headerData = ImageDataSplitter.SearchAndSplit(data, spec.InfoHeaderStartAddress.Value, spec.InfoHeaderSize.Value);
            if (headerData.Count != 0)
            {
                try
                {
                    var cbor = new CborLib();
                    // Only the first piece found is decoded. A cast failure is not caught here and
                    // propagates.
                    header = (IFwHeaderMetadata)HeaderRespFactory.Create(cbor.Process(headerData.First().Data));
                }
                catch (Exception e) when (e is InvalidOperationException || e is System.Formats.Cbor.CborContentException)
                {
                    header = null;
                }
            }

            return header;
        }
    }
}
