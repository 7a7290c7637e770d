using System.Collections.Generic;

namespace ZenteVel.Memory
{
    /// <summary>
    /// A location in device memory: NumOfBytes bytes at Address, or, when NumOfBits is set, a bit
    /// field of NumOfBits bits from StartBit in the word at Address.
    /// </summary>
    public class sMem
    {
        public int Address;
        public int NumOfBytes;
        public int Section;
        public byte StartBit;
        public byte NumOfBits;
        public MSbEnum msb;
        public MSBEnum MSB;
        public bool NoWriteOptimization;
        public EMemType Type;

        /// <summary>
        /// Bytes this location takes in device memory.
        /// </summary>
        internal int WordSize
        {
            get { return NumOfBits == 0 ? NumOfBytes : System.Math.Max(NumOfBytes, (StartBit + NumOfBits + 7) / 8); }
        }

        /// <summary>
        /// Bytes this location's value takes.
        /// </summary>
        internal int DataSize
        {
            get { return NumOfBits == 0 ? NumOfBytes : (NumOfBits + 7) / 8; }
        }

        /// <summary>
        /// Size of the locations' values in whole bytes.
        /// </summary>
        public static int GetDataSizeToNearestByte(List<sMem> Locations)
        {
            int size = 0;
            foreach (sMem location in Locations)
            {
                size += location.DataSize;
            }
            return size;
        }
    }
}
