using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZenteVel.GUI;
using ZenteVel.GUI.Common;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Items keep the slot they were given: the user picks among the free positions, and
    /// positions never move.
    /// </summary>
    public class PositionalSubType : IRepeatTypeHandler
    {
        public void OnAddItem(List<int> Used, int Max, UiCulture Ui, Action<List<int>> NewPositions)
        {
            List<string> free = Enumerable.Range(1, Math.Max(Max, 0)).Except(Used)
                .Select(p => p.ToString(CultureInfo.InvariantCulture)).ToList();
            new ItemsPickerPopupView(free, Ui,
                picked => NewPositions(picked.Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToList()), false).Open();
        }

        public List<int> OnRemoveItem(List<int> Remaining)
        {
            return Remaining;
        }

        public List<int> OnReadFromDevice(List<int> Found)
        {
            return Found;
        }
    }
}
