namespace customizerDriversLib.Protocol.Responses
{
    public enum ResponseType
    {
        ASCII,
        CBOR,
        error,
        connection,
        NonDevice,
    }
}
