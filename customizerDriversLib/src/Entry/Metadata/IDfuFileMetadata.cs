using customizerDriversLib.Utility;
using customizerLib;

namespace customizerDriversLib.Entry.Metadata
{
    /// <summary>
    /// USB ids and firmware version from a DFU file's suffix.
    /// </summary>
    public interface IDfuFileMetadata : IMetadata
    {
        int? UsbVid { get; }

        int? UsbPid { get; }

        RefParam<CVersion> FirmwareVersion { get; }
    }
}
