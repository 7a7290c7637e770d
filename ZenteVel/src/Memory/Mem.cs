using System;
using System.Collections.Generic;
using System.Linq;
using RapidCoreDriverLib.Main;

namespace ZenteVel.Memory
{
    /// <summary>
    /// A device memory image made of sections, each holding one DataSegment at its absolute
    /// address. Values read from or written to it through sMem locations are little-endian;
    /// MSB="First" locations are stored big-endian in the image.
    /// </summary>
    public class Mem
    {
        private readonly List<MemSection> _Sections = new List<MemSection>();

        public Mem()
        {
        }

        public Mem(DataSegment Data)
        {
            Add(Data);
        }

        public MemSection this[int Index]
        {
            get { return _Sections[Index]; }
        }

        public void Add(DataSegment Data)
        {
            _Sections.Add(new MemSection(Data));
        }

        public void AddRange(IEnumerable<DataSegment> Data)
        {
            foreach (DataSegment segment in Data)
            {
                Add(segment);
            }
        }

        public List<DataSegment> GetSectionData()
        {
            return _Sections.Select(s => s.Data).ToList();
        }

        /// <summary>
        /// Sorts the sections by address and merges those that overlap or touch, for a read
        /// request as for a write; where two overlap, the one starting later wins. Separate
        /// sections stay separate, in address order.
        /// </summary>
        public void Format(bool ForRead)
        {
            List<DataSegment> sorted = GetSectionData().OrderBy(s => s.StartAddress).ToList();
            _Sections.Clear();
            DataSegment last = null;
            foreach (DataSegment segment in sorted)
            {
                if (last != null && segment.StartAddress <= last.EndAddress)
                {
                    byte[] bytes = new byte[Math.Max(last.EndAddress, segment.EndAddress) - last.StartAddress];
                    Array.Copy(last.Bytes, bytes, last.Length);
                    Array.Copy(segment.Bytes, 0, bytes, segment.StartAddress - last.StartAddress, segment.Length);
                    last = new DataSegment(last.StartAddress, bytes.Length, bytes);
                    _Sections[_Sections.Count - 1].Data = last;
                }
                else
                {
                    last = segment;
                    Add(segment);
                }
            }
        }

        /// <summary>
        /// The image from address 0 to the end of the highest section; gaps are 0.
        /// </summary>
        public byte[] ConvertToByteArray()
        {
            byte[] image = new byte[_Sections.Count == 0 ? 0 : _Sections.Max(s => s.Data.EndAddress)];
            foreach (MemSection section in _Sections)
            {
                Array.Copy(section.Data.Bytes, 0, image, section.Data.StartAddress, section.Data.Length);
            }
            return image;
        }

        /// <summary>
        /// The values of the locations, one after another. False when a location is not in the
        /// image.
        /// </summary>
        public bool GetByteArrayForRead(List<sMem> Locations, out byte[] Data)
        {
            List<byte> result = new List<byte>();
            Data = null;
            foreach (sMem location in Locations)
            {
                byte[] word;
                if (!TryRead(location.Address, location.WordSize, out word))
                {
                    return false;
                }
                if (location.MSB == MSBEnum.First)
                {
                    Array.Reverse(word);
                }
                if (location.NumOfBits != 0)
                {
                    word = ToBytes((ToValue(word) >> BitShift(location)) & BitMask(location), location.DataSize);
                }
                result.AddRange(word);
            }
            Data = result.ToArray();
            return true;
        }

        /// <summary>
        /// Writes Data.Item1 into the locations, each taking its size in low bytes in turn (missing
        /// bytes are 0). Bit fields keep the other bits of their word. Locations not in the image
        /// are added to it. Data.Item2 is not used.
        /// </summary>
        public void UpdateMemToWrite(Tuple<byte[], byte[]> Data, List<sMem> Locations)
        {
            int offset = 0;
            foreach (sMem location in Locations)
            {
                byte[] value = new byte[location.DataSize];
                Array.Copy(Data.Item1, Math.Min(offset, Data.Item1.Length), value, 0, Math.Max(0, Math.Min(value.Length, Data.Item1.Length - offset)));
                offset += value.Length;

                byte[] word = value;
                if (location.NumOfBits != 0)
                {
                    if (TryRead(location.Address, location.WordSize, out word))
                    {
                        if (location.MSB == MSBEnum.First)
                        {
                            Array.Reverse(word);
                        }
                    }
                    else
                    {
                        word = new byte[location.WordSize];
                    }
                    int shift = BitShift(location);
                    ulong mask = BitMask(location) << shift;
                    word = ToBytes((ToValue(word) & ~mask) | ((ToValue(value) << shift) & mask), word.Length);
                }
                if (location.MSB == MSBEnum.First)
                {
                    Array.Reverse(word);
                }
                Write(location.Address, word);
            }
        }

        private static int BitShift(sMem Location)
        {
            return Location.msb == MSbEnum.bit0First ? Location.WordSize * 8 - Location.StartBit - Location.NumOfBits : Location.StartBit;
        }

        private static ulong BitMask(sMem Location)
        {
            return Location.NumOfBits >= 64 ? ulong.MaxValue : (1UL << Location.NumOfBits) - 1;
        }

        private static ulong ToValue(byte[] LittleEndian)
        {
            ulong value = 0;
            for (int i = Math.Min(LittleEndian.Length, 8) - 1; i >= 0; --i)
            {
                value = (value << 8) | LittleEndian[i];
            }
            return value;
        }

        private static byte[] ToBytes(ulong Value, int Count)
        {
            byte[] bytes = new byte[Count];
            for (int i = 0; i < Count && i < 8; ++i)
            {
                bytes[i] = (byte)(Value >> (8 * i));
            }
            return bytes;
        }

        private DataSegment Find(int Address)
        {
            foreach (MemSection section in _Sections)
            {
                if (Address >= section.Data.StartAddress && Address < section.Data.EndAddress)
                {
                    return section.Data;
                }
            }
            return null;
        }

        private bool TryRead(int Address, int Count, out byte[] Data)
        {
            Data = new byte[Count];
            for (int i = 0; i < Count; ++i)
            {
                DataSegment segment = Find(Address + i);
                if (segment == null)
                {
                    return false;
                }
                Data[i] = segment.Bytes[Address + i - segment.StartAddress];
            }
            return true;
        }

        private void Write(int Address, byte[] Data)
        {
            for (int i = 0; i < Data.Length; ++i)
            {
                if (Find(Address + i) == null)
                {
                    Add(new DataSegment(Address, Data.Length, (byte[])Data.Clone()));
                    break;
                }
            }
            for (int i = 0; i < Data.Length; ++i)
            {
                DataSegment segment = Find(Address + i);
                segment.Bytes[Address + i - segment.StartAddress] = Data[i];
            }
        }
    }
}
