namespace RapidCoreDriver.Main.Entry_Point
{
    /// <summary>
    /// Requests are served highest first. Driver is the driver's own (the identity read), whose
    /// results stay in the device.
    /// </summary>
    public enum PriorityEnum
    {
        Normal,
        Driver
    }
}
