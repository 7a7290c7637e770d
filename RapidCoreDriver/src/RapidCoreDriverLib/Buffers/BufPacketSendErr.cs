namespace RapidCoreDriverLib.Buffers
{
    /// <summary>
    /// IoErr: a transfer failed, the connection is lost.
    /// </summary>
    internal enum BufPacketSendErr
    {
        IoErr
    }
}
