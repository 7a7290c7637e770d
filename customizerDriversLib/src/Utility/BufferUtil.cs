/*
 * Joins byte arrays into one new array, keeping their order.
 */
namespace customizerDriversLib.Utility
{
    using System;
    using System.Collections.Generic;

    public static class BufferUtil
    {
        /// <summary>
        /// Copies first and then second into a fresh array: {1,2} and {3} give {1,2,3}. Either
        /// input may be empty, but neither may be null.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            if (first == null)
            {
                throw new ArgumentNullException(nameof(first));
            }

            if (second == null)
            {
                throw new ArgumentNullException(nameof(second));
            }

            var ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        /// <summary>
        /// Makes two passes over the collection: one sums the lengths and one copies each buffer at
        /// a running offset. For {1,2} and {3} the offsets are 0 and then 2. A null element throws
        /// NullReferenceException.
        /// </summary>
        public static byte[] Combine(ICollection<byte[]> buffers)
        {
            if (buffers == null)
            {
                throw new ArgumentNullException(nameof(buffers));
            }

            var len = 0;
            foreach (var buffer in buffers)
            {
                len += buffer.Length;
            }

            var ret = new byte[len];
            var offset = 0;
            foreach (var buffer in buffers)
            {
                Buffer.BlockCopy(buffer, 0, ret, offset, buffer.Length);
                offset += buffer.Length;
            }

            return ret;
        }
    }
}
