using System;
using System.Collections.Generic;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Decides the positions of a repeat group's items when they are added, removed or read.
    /// </summary>
    public interface IRepeatTypeHandler
    {
        void OnAddItem(List<int> Used, int Max, UiCulture Ui, Action<List<int>> NewPositions);
        /// <summary>One new position per remaining item, in the same order.</summary>
        List<int> OnRemoveItem(List<int> Remaining);
        List<int> OnReadFromDevice(List<int> Found);
    }
}
