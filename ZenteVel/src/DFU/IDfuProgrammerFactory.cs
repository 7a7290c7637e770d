using customizerDriversLib.Dfu;
using RapidCoreDriverLib.Device.Dfu;

namespace ZenteVel.DFU
{
    /// <summary>
    /// Makes the task that writes an image set into a device in DFU mode.
    /// </summary>
    public interface IDfuProgrammerFactory
    {
        IDfuProgramTask LoadFirmware(DfuImageSet ImageSet, TaskStatusAndControl ProgressAndCancelation);
    }
}
