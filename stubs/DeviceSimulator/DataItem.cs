// Stand-in for the real device controller on a USB serial port: one item of its database.
using customizerDriversLib.Protocol.Responses;

namespace DeviceSimulator
{
    /// <summary>
    /// One database item: its value type, current value, range and the access level a write
    /// needs (0 for none).
    /// </summary>
    public class DataItem
    {
        public DataItem(uint id, DatabaseItemValueType type, object value, double min, double max, int level)
        {
            Id = id;
            Type = type;
            Value = value;
            Min = min;
            Max = max;
            Level = level;
        }

        public uint Id { get; }
        public DatabaseItemValueType Type { get; }
        public object Value { get; set; }
        public double Min { get; }
        public double Max { get; }
        public int Level { get; }
        public uint Priority { get; set; }
        public uint Ttl { get; set; }
    }
}
