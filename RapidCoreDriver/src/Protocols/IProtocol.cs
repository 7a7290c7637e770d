using RapidCoreDriverLib.Main;

namespace RapidCoreDriver.Protocols
{
    /// <summary>
    /// One exchange with a unit. Each returns true when the unit answered it OK.
    /// </summary>
    internal interface IProtocol
    {
        /// <summary>
        /// Reads the segment's bytes from the unit into Segment.Bytes.
        /// </summary>
        bool Read(DataSegment Segment);

        bool Write(DataSegment Segment);

        bool Reset();
    }
}
