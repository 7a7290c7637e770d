namespace customizerDriversLib.Protocol.Responses
{
    /// <summary>
    /// CBOR command numbers sent under "cmd" and returned in the reply's "cmd".
    /// </summary>
    public enum CmdMap
    {
        ReadData = 0x00,
        ReadProperties = 0x01,
        ReadRtcTime = 0x03,
        ReadManufacturerInfo = 0x04,
        SetData = 0x10,
        SetRtcTime = 0x13,
        ProgrammingMode = 0x14,
        Unsecure = 0x97,
    }
}
