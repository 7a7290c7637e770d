namespace customizerDriversLib.Tasks
{
    public enum DeviceTaskProgress
    {
        Started,
        CommandSentToDevice,
        DeviceResponseRecieved,
    }
}
