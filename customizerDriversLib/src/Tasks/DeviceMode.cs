namespace customizerDriversLib.Tasks
{
    public enum DeviceMode
    {
        ASCII,
        CBOR,
    }
}
