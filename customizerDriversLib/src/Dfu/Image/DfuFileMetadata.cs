/*
 * Stores the USB vendor id, product id and firmware version of a DFU file, and exposes them as a
 * single IDfuFileMetadata page.
 */
using System.Collections.Generic;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Utility;
using customizerLib;

namespace customizerDriversLib.Dfu.Image
{
    public class DfuFileMetadata : IDfuFileMetadata
    {
        private readonly RefParam<CVersion> _semanticVersion;

        private readonly int? _usbVid;
        private readonly int? _usbPid;

        /// <summary>
        /// The ids are stored as nullable but are always set here. The version is wrapped once, and
        /// FirmwareVersion returns that same wrapper on every read.
        /// </summary>
        public DfuFileMetadata(int usbVid, int usbPid, CVersion version)
        {
            _usbVid = usbVid;
            _usbPid = usbPid;
            _semanticVersion = new RefParam<CVersion>(version);
        }

        public int? UsbVid
        {
            get { return _usbVid; }
        }
        public int? UsbPid
        {
            get { return _usbPid; }
        }
        public RefParam<CVersion> FirmwareVersion
        {
            get { return _semanticVersion; }
        }

        public IReadOnlyCollection<MetadataPageId> GetAllPages()
        {
            return new List<MetadataPageId>()
            {
                new MetadataPageId(typeof(IDfuFileMetadata), null)
            }.AsReadOnly();
        }
    }
}
