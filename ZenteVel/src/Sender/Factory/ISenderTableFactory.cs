using ZenteVel.Sender.Table;
using ZenteVel.Units;

namespace ZenteVel.Sender.Factory
{
    /// <summary>
    /// Converts between a device's sender record and a sender table. CreateTable and
    /// CreateData return true on failure.
    /// </summary>
    public interface ISenderTableFactory
    {
        SenderTable Table { get; set; }
        byte[] SenderName { get; set; }
        byte[] SenderData { get; }
        UnitSystem InternalUnitSystem { get; set; }
        bool CreateTable(byte[] SenderData);
        bool CreateData(byte[] NameAscii, byte NameChecksum);
    }
}
