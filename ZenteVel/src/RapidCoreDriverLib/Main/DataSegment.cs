using System;
using System.Collections.Generic;

namespace RapidCoreDriverLib.Main
{
    /// <summary>
    /// A run of device memory: Length bytes from StartAddress. Bytes holds exactly Length bytes.
    /// </summary>
    public class DataSegment
    {
        public DataSegment()
        {
        }

        public DataSegment(int StartAddress, int Length)
            : this(StartAddress, Length, null)
        {
        }

        /// <summary>
        /// Null Bytes gives a zero-filled buffer of Length bytes.
        /// </summary>
        public DataSegment(int StartAddress, int Length, byte[] Bytes)
        {
            this.StartAddress = StartAddress;
            this.Length = Length;
            this.Bytes = Bytes ?? new byte[Length];
        }

        public int StartAddress { get; set; }

        public int Length { get; set; }

        public byte[] Bytes { get; set; }

        public int EndAddress
        {
            get { return StartAddress + Length; }
        }

        /// <summary>
        /// Adds Segment to List; a null Segment is ignored.
        /// </summary>
        public static void Add(DataSegment Segment, List<DataSegment> List)
        {
            if (Segment != null)
            {
                List.Add(Segment);
            }
        }

        /// <summary>
        /// The array as memory from address 0.
        /// </summary>
        public static IEnumerable<DataSegment> Create(byte[] Data)
        {
            return new List<DataSegment> { new DataSegment(0, Data.Length, Data) };
        }

        /// <summary>
        /// Count bytes from the absolute Address; a byte no segment holds throws.
        /// </summary>
        public static byte[] GetBytes(List<DataSegment> Segments, int Address, int Count)
        {
            byte[] data = new byte[Count];
            for (int i = 0; i < Count; ++i)
            {
                DataSegment seg = Segments.Find(s => Address + i >= s.StartAddress && Address + i < s.EndAddress);
                if (seg == null)
                {
                    throw new ArgumentOutOfRangeException("Address", "No segment holds address " + (Address + i) + ".");
                }
                data[i] = seg.Bytes[Address + i - seg.StartAddress];
            }
            return data;
        }
    }
}
