using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.List
{
    /// <summary>
    /// Sequence list with a slot for every pair: the selected pairs' values one after another,
    /// the unused slots filled with ListConst (-1: no slots beyond the selection).
    /// </summary>
    public static class Type3List
    {
        public static Tuple<byte[], byte[]> GetInfoForWrite(List<string> Selected, ISelectionList List, int ListConst)
        {
            List<ListPair> all = List.GetAllItems().ToList();
            int size = all.Count == 0 ? 0 : all[0].Value.Length;
            List<byte> data = new List<byte>();
            foreach (ListPair pair in List.GetItems(Selected))
            {
                data.AddRange(pair.Value);
            }
            if (ListConst >= 0)
            {
                data.AddRange(Enumerable.Repeat((byte)ListConst, all.Count * size - data.Count));
            }
            return new Tuple<byte[], byte[]>(data.ToArray(), null);
        }

        public static List<string> Update(byte[] Data, ISelectionList List, int ListConst)
        {
            List<ListPair> all = List.GetAllItems().ToList();
            return Type4List.Decode(Data, all, all.Count == 0 ? 1 : Math.Max(1, all[0].Value.Length), ListConst);
        }
    }
}
