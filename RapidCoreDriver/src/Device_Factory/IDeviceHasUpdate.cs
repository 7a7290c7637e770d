using RapidCoreDriver.Main.Entry_Point;

namespace RapidCoreDriver.Device_Factory
{
    /// <summary>
    /// Receiver of a device's request results, progress and state changes. Calls come on the
    /// devices' worker threads, the thread pool and callers' threads.
    /// </summary>
    public interface IDeviceHasUpdate
    {
        void MessageUpdate(int DeviceId, DataRequest Request, MessageUpdateType UpdateType);

        /// <summary>
        /// Progress is the percent of the request's bytes done.
        /// </summary>
        void ProgressUpdate(int DeviceId, DataRequest Request, int Progress);

        void DeviceInfoUpdate(int DeviceId, DevEvtStatus Status);
    }
}
