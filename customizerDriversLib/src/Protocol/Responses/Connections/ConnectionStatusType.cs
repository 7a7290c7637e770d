namespace customizerDriversLib.Protocol.Responses.Connections
{
    public enum ConnectionStatusType
    {
        Attached,
        AttachedNew,
        Detached,
        Informational,
        CommsLost,
        Terminate,
    }
}
