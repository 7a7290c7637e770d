/*
 * Computes a two's-complement sum checksum over words of a set byte width, offsets it by a fixed
 * Diff and keeps it to that width. It also records where the checksum and its data live.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Memory;
using ZenteVel.Utility;

namespace ZenteVel.Memory.Checksum
{
    public class TgChecksum : IMemChecksum
    {
        #region Checksum Fields
        private int _ChkWordLength;
        private int _ChkSumDiff;
        private List<sMem> _ChecksumLocation;
        private List<sMem> _DataLocation;
        #endregion

        public TgChecksum(int WordLength, int Diff, List<sMem> ChecksumLoc, List<sMem> DataLoc)
	    {
		    if (WordLength < 1)
            {
                throw new ArgumentOutOfRangeException("WordLength");
            }
		    if (Diff < 0)
            {
                throw new ArgumentOutOfRangeException("Diff");
            }

		    _ChkWordLength = WordLength;
		    _ChkSumDiff = Diff;
		    _ChecksumLocation = ChecksumLoc;
		    _DataLocation = DataLoc;
	    }


        private long GetChecksum(int[] Array)
	    {
		    long widthmask;
		    int sum;
		    long chksum;

            widthmask = 0xFF;
		    // One 0xFF is added per byte of word length: length 1 gives 0xFF and length 2 gives
		    // 0xFFFF.
		    for (int i = 0; i < this._ChkWordLength - 1; ++i)
		    {
			    widthmask <<= 8;
			    widthmask += 0xFF;
		    }

		    sum = 0;
		    for (int i = 0; i < Array.Length; ++i)
		    {
			    sum += Array[i];
		    }

		    // Worked example with length 1 and Diff 0: bytes summing to 500 (0x1F4) keep 0xF4,
		    // giving 0xFF - 0xF4 + 1 = 0x0C. Data plus checksum then sums to 0x100, which is zero
		    // in the low byte.
		    chksum = widthmask - (sum & widthmask) + 1;

            // add in extra value to make the checksum a bit different
            chksum += this._ChkSumDiff;
            // Masking after Diff is added wraps the result into the word width, and it turns a
            // masked sum of zero, which gives mask + 1, into 0.
            chksum &= widthmask;
            
		    return chksum;
	    }

        /// <summary>
        /// Gets value that indicates if there is a checksum.
        /// </summary>
        public bool HasChecksum
        {
            get { return true; }
        }

        /// <summary>
        /// Calculates the checksum.
        /// </summary>
        public long CalculateChecksum(byte[] Data)
        {
            return GetChecksum(Numbers.BytesToInts(Data, this._ChkWordLength));
        }

        public List<sMem> GetChecksumLocation()
        {
            return this._ChecksumLocation;
        }

        public List<sMem> GetDataLocation()
        {
            return this._DataLocation;
        }
    }
}
