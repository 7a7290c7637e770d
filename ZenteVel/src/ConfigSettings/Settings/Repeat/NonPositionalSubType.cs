using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Items form a list without gaps: a new one goes after the last, and the rest close up on
    /// remove and on device read.
    /// </summary>
    public class NonPositionalSubType : IRepeatTypeHandler
    {
        public void OnAddItem(List<int> Used, int Max, UiCulture Ui, Action<List<int>> NewPositions)
        {
            int next = Used.Count == 0 ? 1 : Used.Max() + 1;
            if (next <= Max)
            {
                NewPositions(new List<int> { next });
            }
        }

        public List<int> OnRemoveItem(List<int> Remaining)
        {
            return Enumerable.Range(1, Remaining.Count).ToList();
        }

        public List<int> OnReadFromDevice(List<int> Found)
        {
            return Enumerable.Range(1, Found.Count).ToList();
        }
    }
}
