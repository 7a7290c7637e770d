using System;
using System.Linq;
using RapidCoreDriverLib.Buffers;
using RapidCoreDriverLib.Main;
using ZenteVel.Memory.Checksum;

namespace RapidCoreDriver.Protocols
{
    /// <summary>
    /// The GSC400 wire framing. This framing is the project's own: the unit's real one is not
    /// known, so this is the plainest that reads and writes one memory segment.
    ///
    /// Request: command, address (2 bytes, high first), length (2 bytes, high first), the data
    /// (write only), check. Reply: command, status (0 OK, else refused), the data (an OK read
    /// only), check. The check byte makes the sum of all bytes of a frame 0 (mod 256). Commands:
    /// 'R' read, 'W' write, 'X' reset (address and length 0).
    /// </summary>
    internal class GSC400Com : IProtocol
    {
        const byte CMD_READ = (byte)'R';
        const byte CMD_WRITE = (byte)'W';
        const byte CMD_RESET = (byte)'X';
        const int MAX_ADDRESS = 0x10000;
        static readonly GSC400Checksum Check = new GSC400Checksum(null);

        IBuffer _Buffer;

        public void Init(IBuffer Buffer)
        {
            _Buffer = Buffer;
        }

        public bool Read(DataSegment Segment)
        {
            byte[] data = Transfer(CMD_READ, Segment.StartAddress, Segment.Length, null);
            if (data == null)
            {
                return false;
            }

            Array.Copy(data, Segment.Bytes, Segment.Length);
            return true;
        }

        public bool Write(DataSegment Segment)
        {
            return Transfer(CMD_WRITE, Segment.StartAddress, Segment.Length, Segment.Bytes) != null;
        }

        public bool Reset()
        {
            return Transfer(CMD_RESET, 0, 0, null) != null;
        }

        /// <summary>
        /// Sends one request and returns the reply's data (empty but for a read), or null when the
        /// unit refused it or no valid reply came.
        /// </summary>
        byte[] Transfer(byte Command, int Address, int Length, byte[] Data)
        {
            // Two address bytes reach no further.
            if (Address < 0 || Length < 0 || Address + Length > MAX_ADDRESS)
            {
                return null;
            }

            int dataLength = Data == null ? 0 : Length;
            byte[] request = new byte[6 + dataLength];
            request[0] = Command;
            request[1] = (byte)(Address >> 8);
            request[2] = (byte)Address;
            request[3] = (byte)(Length >> 8);
            request[4] = (byte)Length;
            if (Data != null)
            {
                Array.Copy(Data, 0, request, 5, Length);
            }
            // The check byte is still 0 here, so the sum is the other bytes'.
            request[request.Length - 1] = (byte)Check.CalculateChecksum(request);
            _Buffer.Write(request);

            byte[] head = new byte[2];
            if (_Buffer.Read(head) != head.Length || head[0] != Command)
            {
                return null;
            }

            byte[] rest = new byte[(head[1] == 0 && Command == CMD_READ ? Length : 0) + 1];
            if (_Buffer.Read(rest) != rest.Length || (byte)Check.CalculateChecksum(head.Concat(rest).ToArray()) != 0 || head[1] != 0)
            {
                return null;
            }

            byte[] reply = new byte[rest.Length - 1];
            Array.Copy(rest, reply, reply.Length);
            return reply;
        }
    }
}
