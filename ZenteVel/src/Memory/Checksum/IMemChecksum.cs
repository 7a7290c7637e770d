using System.Collections.Generic;

namespace ZenteVel.Memory.Checksum
{
    /// <summary>
    /// A checksum over the bytes at GetDataLocation, stored at GetChecksumLocation. When
    /// HasChecksum is false the other members need not work.
    /// </summary>
    public interface IMemChecksum
    {
        bool HasChecksum { get; }

        long CalculateChecksum(byte[] Data);

        List<sMem> GetChecksumLocation();

        List<sMem> GetDataLocation();
    }
}
