using System;
using System.Collections.Generic;
using ZenteVel.Memory;
using ZenteVel.Utility;

namespace ZenteVel.Memory.Checksum
{
    /// <summary>
    /// Checksum whose value is the two's complement of the low byte of the sum of all bytes.
    /// </summary>
    public class GSC400Checksum : IMemChecksum
    {
        private List<sMem> _ChecksumLocation;
        private List<sMem> _DataLocation;

        public GSC400Checksum(List<sMem> ChecksumLoc)
        {
            _ChecksumLocation = ChecksumLoc;
        }

        public bool HasChecksum
        {
            get 
            {
                return true;
            }
        }

        public long CalculateChecksum(byte[] Data)
        {
            if (Data == null)
            {
                throw new ArgumentNullException("Data");
            }

            int intchk = 0;

            foreach (byte b in Data)
            {
                intchk += b;
            }

            // calculate the two's complement of the 8 bits LSB of the sum of all data words, kept
            // to one byte so a sum whose low byte is 0 gives 0
            return (((intchk % 256) ^ 255) + 1) & 255;
        }

        public List<sMem> GetChecksumLocation()
        {
            return _ChecksumLocation;
        }

        public List<sMem> GetDataLocation()
        {
            return _DataLocation;
        }
    }
}
