using System;

namespace ZenteVel.Utility
{
    public static class Numbers
    {
        /// <summary>
        /// Little-endian value of up to 4 bytes.
        /// </summary>
        public static uint BytesToUInt(byte[] Data)
        {
            uint value = 0;
            for (int i = Math.Min(Data.Length, 4) - 1; i >= 0; --i)
            {
                value = (value << 8) | Data[i];
            }
            return value;
        }

        /// <summary>
        /// Splits Data into little-endian words of WordLength bytes. A short last word takes the
        /// bytes that are there.
        /// </summary>
        public static int[] BytesToInts(byte[] Data, int WordLength)
        {
            int[] words = new int[(Data.Length + WordLength - 1) / WordLength];
            for (int i = 0; i < Data.Length; ++i)
            {
                words[i / WordLength] |= Data[i] << (8 * (i % WordLength));
            }
            return words;
        }

        public static byte GetLowByte(double Value)
        {
            return (byte)((long)Math.Round(Value) & 0xFF);
        }

        public static byte GetHighByte(double Value)
        {
            return (byte)(((long)Math.Round(Value) >> 8) & 0xFF);
        }
    }
}
