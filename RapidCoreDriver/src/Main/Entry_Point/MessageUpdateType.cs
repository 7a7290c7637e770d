namespace RapidCoreDriver.Main.Entry_Point
{
    /// <summary>
    /// How a request ended. Cancelled: its CancellationToken fired before it was done.
    /// </summary>
    public enum MessageUpdateType
    {
        OK,
        Error,
        Cancelled
    }
}
