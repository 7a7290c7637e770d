namespace RapidCoreDriver.Device
{
    /// <summary>
    /// A USB unit the factory created for an interface path: its info and its USB events.
    /// </summary>
    public abstract class UsbDevice
    {
        protected sDeviceInfo _Info;

        public sDeviceInfo DeviceInfo
        {
            get { return _Info; }
        }

        public int DeviceId
        {
            get { return _Info.DeviceId; }
        }

        public abstract void Terminate();

        public abstract void UsbAdded();

        public abstract void UsbAddedExisted();

        public abstract void UsbRemoved();
    }
}
