using System.Threading;
using RapidCoreDriver.Main.Entry_Point;

namespace RapidCoreDriver.Main.Sch
{
    /// <summary>
    /// A queued request with the tries it gets: RwAttempts for each read or write, and
    /// VerifyAttempts writes of a segment that reads back otherwise.
    /// </summary>
    internal class Tracker
    {
        public Tracker(DataRequest Request, byte RwAttempts, byte VerifyAttempts, CancellationToken Token)
        {
            this.Request = Request;
            this.RwAttempts = RwAttempts;
            this.VerifyAttempts = VerifyAttempts;
            this.Token = Token;
        }

        public DataRequest Request { get; }

        public byte RwAttempts { get; }

        public byte VerifyAttempts { get; }

        public CancellationToken Token { get; }
    }
}
