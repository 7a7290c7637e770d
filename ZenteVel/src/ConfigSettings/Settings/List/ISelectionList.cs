using System.Collections.Generic;

namespace ZenteVel.ConfigSettings.Settings.List
{
    /// <summary>
    /// The pairs of a selection list, each a key with its device value.
    /// </summary>
    public interface ISelectionList
    {
        string Key { get; }
        IEnumerable<ListPair> GetAllItems();
        IEnumerable<ListPair> GetItems(List<string> Keys);
    }
}
