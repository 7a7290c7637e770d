using System;
using System.Collections.Generic;

namespace ZenteVel.ConfigSettings.Settings.List
{
    /// <summary>
    /// Sequence list: the selected pairs' values one after another.
    /// </summary>
    public static class Type2List
    {
        public static Tuple<byte[], byte[]> GetInfoForWrite(List<string> Selected, ISelectionList List)
        {
            return Type3List.GetInfoForWrite(Selected, List, -1);
        }

        public static List<string> Update(byte[] Data, ISelectionList List)
        {
            return Type3List.Update(Data, List, -1);
        }
    }
}
