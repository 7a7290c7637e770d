using System.Threading;
using ZenteVel.Memory;

namespace RapidCoreDriver.Main.Entry_Point
{
    /// <summary>
    /// One request to a device: read or write the memory segments in Data, or reset the unit
    /// (Data not used). Device is the id of the device it goes to. Read data goes into Data's own
    /// segments.
    /// </summary>
    public class DataRequest
    {
        static int _LastId;
        readonly int _Id = Interlocked.Increment(ref _LastId);

        public DataRequest()
        {
        }

        /// <summary>
        /// Unique per request.
        /// </summary>
        public int GetId
        {
            get { return _Id; }
        }

        public RequestTypeEnum Type { get; set; }

        public PriorityEnum Priority { get; set; }

        public int Device { get; set; }

        public Mem Data { get; set; }
    }
}
