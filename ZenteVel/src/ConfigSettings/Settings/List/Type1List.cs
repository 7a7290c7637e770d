using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.List
{
    /// <summary>
    /// Bit-field list: the device value is the OR of the selected pairs' values; a pair is
    /// selected when all its bits are set (an all-zero value only when nothing is).
    /// </summary>
    public static class Type1List
    {
        public static Tuple<byte[], byte[]> GetInfoForWrite(List<string> Selected, ISelectionList List)
        {
            byte[] data = new byte[List.GetAllItems().Max(p => p.Value.Length)];
            foreach (ListPair pair in List.GetItems(Selected))
            {
                for (int i = 0; i < pair.Value.Length; i++)
                {
                    data[i] |= pair.Value[i];
                }
            }
            return new Tuple<byte[], byte[]>(data, null);
        }

        public static List<string> Update(byte[] Data, ISelectionList List)
        {
            List<string> selected = new List<string>();
            foreach (ListPair pair in List.GetAllItems())
            {
                bool allSet = pair.Value.Length <= Data.Length &&
                    pair.Value.Select((b, i) => (Data[i] & b) == b).All(s => s);
                bool isZero = pair.Value.All(b => b == 0);
                if (allSet && (!isZero || Data.All(b => b == 0)))
                {
                    selected.Add(pair.Key);
                }
            }
            return selected;
        }
    }
}
