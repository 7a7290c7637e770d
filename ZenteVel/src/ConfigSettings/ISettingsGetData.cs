using System;
using ZenteVel.Memory;

namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// An item that writes its value to the device image: Item1 holds its bytes, Item2 is null.
    /// </summary>
    public interface ISettingsGetData
    {
        bool CanWrite(bool SingleWrite);
        Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData);
    }
}
