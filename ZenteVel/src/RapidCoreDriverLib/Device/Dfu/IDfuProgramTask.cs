/*
 * A programming job whose Start runs asynchronously and yields a download status.
 */
using System.Threading.Tasks;

namespace RapidCoreDriverLib.Device.Dfu
{
    public interface IDfuProgramTask
    {
        Task<EFirmwareDownloadStatus> Start();
    }
}
