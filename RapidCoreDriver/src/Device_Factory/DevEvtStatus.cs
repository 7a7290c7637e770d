/*
 * Status a DeviceInfoUpdate call carries; DeviceFactory logs it and passes it on.
 */
namespace RapidCoreDriver.Device_Factory
{
    public enum DevEvtStatus
    {
        Added,
        Update,
        Removed
    }
}
