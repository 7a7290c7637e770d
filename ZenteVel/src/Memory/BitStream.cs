using System;

namespace ZenteVel.Memory
{
    /// <summary>
    /// Bytes given as bytes, or as a text of binary digits, most significant first ("100000001"
    /// is 0x101), which gives its little-endian bytes.
    /// </summary>
    public class BitStream
    {
        private readonly byte[] _Bytes;

        public BitStream(string Bits)
        {
            string bits = Bits.Trim();
            _Bytes = new byte[(bits.Length + 7) / 8];
            for (int i = 0; i < bits.Length; ++i)
            {
                int bit = bits.Length - 1 - i;
                if (bits[i] == '1')
                {
                    _Bytes[bit / 8] |= (byte)(1 << (bit % 8));
                }
                else if (bits[i] != '0')
                {
                    throw new FormatException("Not a binary digit: " + bits[i]);
                }
            }
        }

        public BitStream(byte[] Bytes)
        {
            _Bytes = Bytes;
        }

        public byte[] PeekAll()
        {
            return _Bytes;
        }
    }
}
