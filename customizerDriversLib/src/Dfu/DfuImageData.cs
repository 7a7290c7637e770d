using System;

namespace customizerDriversLib.Dfu
{
    /// <summary>
    /// Defines a DFU file section.
    /// </summary>
    /// <remarks>
    /// An update package can have multiple segments.
    /// The header typically is separated from the application.
    /// </remarks>
    public class DfuImageData
    {
        private readonly int _address;
        private readonly int _size;
        private readonly byte[] _data;

        /// <summary>
        /// Defines a DFU data image with an address, size and byte array.
        /// </summary>
        /// <param name="address">Starting address to program in the device flash memory.</param>
        /// <param name="size">The size of the binary data.</param>
        /// <param name="data">The binary data to verify with the device.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the address is invalid.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the size is invalid.</exception>
        /// <exception cref="ArgumentException">Thrown if the data is null or size is greater than the data size.</exception>
        public DfuImageData(int address, int size, byte[] data)
        {
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address), "Must be zero or positive.");
            }

            if (size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size), "Must be zero or positive.");
            }

            // A zero size replaces any given array, including null, with an empty one.
            if (size == 0)
            {
                data = Array.Empty<byte>();
            }
            else if (data == null || size > data.Length)
            {
                throw new ArgumentException("The data array is less than the size given.", nameof(data));
            }

            // The data may be longer than size. Only the first size bytes are used by Verify and
            // Find.
            _address = address;
            _size = size;
            _data = data!;
        }

        /// <summary>
        /// Property that returns starting address to program in the device flash memory.
        /// </summary>
        public int Address => _address;

        /// <summary>
        /// Property that returns the size of the binary data.
        /// </summary>
        public int Size => _size;

        /// <summary>
        /// Property that returns the binary data to verify with the device.
        /// </summary>
        public byte[] Data => _data;

        /// <summary>
        /// Checks if the file data matches this one exactly.
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        public bool Verify(DfuImageData? fileData)
        {
            bool matched = false;

            // Compares only the first Size bytes, so backing arrays with different trailing bytes
            // still match.
            if (fileData != null && fileData.Address == _address && fileData.Size == _size)
            {
                for (int i = 0; i < _size; i++)
                {
                    if (fileData.Data[i] != _data[i])
                    {
                        return matched;
                    }
                }

                matched = true;
            }

            return matched;
        }

        /// <summary>
        /// Finds data in the file at a specific address and size.
        /// </summary>
        /// <param name="address">A method address to look at.</param>
        /// <param name="size">Number of bytes to find that exists inside of the image.</param>
        /// <param name="data">Data that was found if true is returned.</param>
        /// <returns>True if the data is found inside of the file.</returns>
        public bool Find(int address, int size, out byte[]? data)
        {
            bool found = false;

            data = null;

            // The requested range must lie wholly inside this segment. Example: a segment at
            // 0x1000 of size 0x100 finds (0x10F0, 0x10) and copies from offset 0xF0, but it does
            // not find (0x10F0, 0x20).
            if (_address <= address && ((_address + _size) >= (address + size)))
            {
                data = new byte[size];

                int start = address - _address;
                Array.Copy(_data, start, data, 0, size);
                found = true;
            }

            return found;
        }
    }
}
