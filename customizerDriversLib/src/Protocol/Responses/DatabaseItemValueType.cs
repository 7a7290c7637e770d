namespace customizerDriversLib.Protocol.Responses
{
    /// <summary>
    /// Database item value types, numbered by their wire codes.
    /// </summary>
    public enum DatabaseItemValueType
    {
        UInt32 = 0,
        UInt16 = 1,
        Float = 2,
        String = 3,
        CBOR = 4,
    }
}
