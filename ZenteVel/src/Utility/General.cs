using System;

namespace ZenteVel.Utility
{
    public static class General
    {
        /// <summary>
        /// The 4 bytes of Value, least significant first.
        /// </summary>
        public static byte[] ConvertToByteArray(int Value)
        {
            return ToLittleEndian(BitConverter.GetBytes(Value));
        }

        /// <summary>
        /// The 8 bytes of Value, least significant first.
        /// </summary>
        public static byte[] ConvertToByteArray(long Value)
        {
            return ToLittleEndian(BitConverter.GetBytes(Value));
        }

        private static byte[] ToLittleEndian(byte[] Bytes)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(Bytes);
            }
            return Bytes;
        }
    }
}
