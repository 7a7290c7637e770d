using System;
using System.Collections.Generic;
using System.Linq;

namespace customizerDriversLib.Dfu.Image
{
    /// <summary>
    /// Cuts one data block into address ranges. Each range taken by Split is removed, so a byte
    /// goes to one range only; what is left is the Remainder. Only the first Size bytes of the
    /// block count.
    /// </summary>
    public class ImageDataSplitter
    {
        private readonly DfuImageData _data;
        /// <summary>
        /// Untaken ranges [start, end), in address order.
        /// </summary>
        private List<(long start, long end)> _untaken;

        public ImageDataSplitter(DfuImageData data)
        {
            _data = data;
            _untaken = new List<(long start, long end)> { (data.Address, (long)data.Address + data.Size) };
        }

        /// <summary>
        /// Untaken pieces in address order.
        /// </summary>
        public IEnumerable<DfuImageData> Remainder => _untaken.Select(r => Piece(r.start, r.end)).ToList();

        /// <summary>
        /// Takes and returns the untaken pieces inside [startAddress, startAddress + size).
        /// </summary>
        public IEnumerable<DfuImageData> Split(int startAddress, int size)
        {
            long start = startAddress;
            long end = start + size;
            var pieces = new List<DfuImageData>();
            var rest = new List<(long start, long end)>();
            foreach (var range in _untaken)
            {
                long from = Math.Max(range.start, start);
                long to = Math.Min(range.end, end);
                if (from >= to)
                {
                    rest.Add(range);
                    continue;
                }

                pieces.Add(Piece(from, to));
                if (range.start < from)
                {
                    rest.Add((range.start, from));
                }

                if (to < range.end)
                {
                    rest.Add((to, range.end));
                }
            }

            _untaken = rest;
            return pieces;
        }

        /// <summary>
        /// The part of each block inside [address, address + size), in input order; the blocks
        /// are left unchanged.
        /// </summary>
        public static IReadOnlyList<DfuImageData> SearchAndSplit(IEnumerable<DfuImageData> data, int address, int size)
        {
            return data.SelectMany(d => new ImageDataSplitter(d).Split(address, size)).ToList();
        }

        private DfuImageData Piece(long from, long to)
        {
            var bytes = new byte[to - from];
            Array.Copy(_data.Data, from - _data.Address, bytes, 0, bytes.Length);
            return new DfuImageData((int)from, bytes.Length, bytes);
        }
    }
}
