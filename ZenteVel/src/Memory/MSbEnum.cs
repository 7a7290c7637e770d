namespace ZenteVel.Memory
{
    /// <summary>
    /// Bit numbering of a bit field: bit7First counts StartBit from the least significant bit,
    /// bit0First from the most significant.
    /// </summary>
    public enum MSbEnum
    {
        bit7First = 0,
        bit0First
    }

    /// <summary>
    /// Byte order in device memory: Last is little-endian, First big-endian.
    /// </summary>
    public enum MSBEnum
    {
        Last = 0,
        First
    }
}
