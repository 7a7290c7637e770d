/*
 * Packs the selected pairs of a list into fixed-size blocks for writing, and reads keys back from
 * such blocks. Update and the sequence lists share Decode, which matches each block against the
 * values of the pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.List
{
    /// <summary>
    /// Block list: each selected pair's value in a block of BlockSize bytes.
    /// </summary>
    public static class Type4List
    {
        public static Tuple<byte[], byte[]> GetInfoForWrite(List<string> Selected, ISelectionList List, int BlockSize)
        {
            List<byte> data = new List<byte>();
            foreach (ListPair pair in List.GetItems(Selected))
            {
                // Each new block starts as zeros, so a shorter value is zero-padded and a longer
                // one is cut. For example, value {5} with BlockSize 2 gives {5, 0}, and {1, 2, 3}
                // gives {1, 2}.
                byte[] block = new byte[BlockSize];
                Array.Copy(pair.Value, block, Math.Min(BlockSize, pair.Value.Length));
                data.AddRange(block);
            }
            return new Tuple<byte[], byte[]>(data.ToArray(), null);
        }

        public static List<string> Update(byte[] Data, ISelectionList List, int BlockSize)
        {
            return Decode(Data, List.GetAllItems().ToList(), BlockSize, -1);
        }

        /// <summary>
        /// The keys of the pairs whose values start the blocks of Data; blocks of ListConst bytes
        /// are unused.
        /// </summary>
        internal static List<string> Decode(byte[] Data, List<ListPair> All, int BlockSize, int ListConst)
        {
            List<string> selected = new List<string>();
            // A trailing part shorter than BlockSize is ignored: 5 bytes with BlockSize 2 are read
            // as two blocks.
            for (int offset = 0; offset + BlockSize <= Data.Length; offset += BlockSize)
            {
                byte[] block = Data.Skip(offset).Take(BlockSize).ToArray();
                if (ListConst >= 0 && block.All(b => b == ListConst))
                {
                    continue;
                }
                // A pair matches when its value is the start of the block and the rest of the
                // block is zero. The first match in All wins.
                ListPair pair = All.FirstOrDefault(p => p.Value.Length <= BlockSize &&
                    block.Take(p.Value.Length).SequenceEqual(p.Value) && block.Skip(p.Value.Length).All(b => b == 0));
                // A block that repeats an earlier key does not add that key again.
                if (pair != null && !selected.Contains(pair.Key))
                {
                    selected.Add(pair.Key);
                }
            }
            return selected;
        }
    }
}
