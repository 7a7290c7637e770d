namespace PelvaVio.Main.Entity
{
    /// <summary>
    /// Starts the driver: the units present now, and those that arrive later, fill
    /// DeviceEntity.DeviceList.
    /// </summary>
    public static class DeviceBuffer
    {
        public static void Init()
        {
            DeviceEntity.Factory.Start();
        }
    }
}
