/*
 * Two checksum helpers: one checks bytes against an expected TgChecksum value, and the other
 * computes the checksum of a memory block and writes it back into memory.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Utility;

namespace ZenteVel.Memory.Checksum
{
    public static class MemChecksumHelper
    {
        public static bool IsTgCheckSumOk(this byte[] DataToValidate, long ChksumToCheckAgainst, int WordLength = 1, int Diff = 0)
        {
            if (DataToValidate == null)
            {
                throw new ArgumentNullException("DataToValidate");
            }

            // TgChecksum rejects a WordLength below 1 or a negative Diff, so bad arguments surface
            // as ArgumentOutOfRangeException; no locations are needed just to calculate a
            // checksum.
            TgChecksum chksum = new TgChecksum(WordLength, Diff, null, null);
            return (chksum.CalculateChecksum(DataToValidate) == ChksumToCheckAgainst);
        }

        public static void GetChecksumMemData(IMemChecksum ChecksumInfo, Mem SettingsMem, List<sMem> SettingMemLoc)
        {
            if (ChecksumInfo == null)
            {
                throw new ArgumentNullException("ChecksumInfo");
            }
            if (SettingsMem == null)
            {
                throw new ArgumentNullException("SettingsMem");
            }
            if (SettingMemLoc == null)
            {
                throw new ArgumentNullException("SettingMemLoc");
            }

            // This check must come before CalculateChecksum, because NoChecksum throws from every
            // other member.
            if (!ChecksumInfo.HasChecksum)
            {
                return;
            }

            byte[] memData;
            if (!SettingsMem.GetByteArrayForRead(SettingMemLoc, out memData))
            {
                throw new InvalidOperationException("Could not get the data to calculate the checksum on.");
            }

            // The checksum is taken over the bytes at SettingMemLoc and is written, as the bytes
            // from General.ConvertToByteArray, at the calculator's own checksum location.
            long checksum = ChecksumInfo.CalculateChecksum(memData);
            byte[] checksumData = General.ConvertToByteArray(checksum);
            SettingsMem.UpdateMemToWrite(new Tuple<byte[], byte[]>(checksumData, null), ChecksumInfo.GetChecksumLocation());
        }
    }
}
