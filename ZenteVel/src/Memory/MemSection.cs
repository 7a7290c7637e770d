using RapidCoreDriverLib.Main;

namespace ZenteVel.Memory
{
    /// <summary>
    /// One section of a Mem image.
    /// </summary>
    public class MemSection
    {
        public MemSection(DataSegment Data)
        {
            this.Data = Data;
        }

        public DataSegment Data { get; internal set; }
    }
}
