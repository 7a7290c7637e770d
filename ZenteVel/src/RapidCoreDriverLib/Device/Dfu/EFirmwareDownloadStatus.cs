/*
 * Outcome of a firmware download: success, or the kind of failure.
 */
namespace RapidCoreDriverLib.Device.Dfu
{
    public enum EFirmwareDownloadStatus
    {
        NoError,
        CommunicationError,
        VerificationError,
        WriteError,
        TimeoutError,
        DeviceNotFound
    }
}
