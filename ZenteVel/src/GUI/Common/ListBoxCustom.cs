/*
 * Tracks selection state for a list of keyed items with display labels, in single or multiple
 * selection mode. Each CustomListItem is given SelectionChanged as its callback, which keeps
 * _selectedKeys in the order selections arrive and passes that list to the caller's callback.
 * MakeSelections and Clear work by setting each item's IsSelected rather than by editing
 * _selectedKeys.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.GUI.Common
{
    public class ListBoxCustom<T> where T : class
    {
        private readonly Action<List<T>> _selectionChangedCallback;

        private readonly ListBoxCustomMode _mode;
        private readonly List<CustomListItem<T>> _items = new List<CustomListItem<T>>();
        private readonly List<T> _selectedKeys = new List<T>();

        public ListBoxCustom(ICollection<KeyValuePair<T, string>> pairs, Action<List<T>> selectionChangedCallback, ListBoxCustomMode mode)
        {
            _selectionChangedCallback = selectionChangedCallback;
            _mode = mode;

            foreach (var cur in pairs)
            {
                _items.Add(new CustomListItem<T>(cur.Key, cur.Value, SelectionChanged));
            }
        }

        /// <summary>
        /// Without a mode argument, the list allows multiple selection.
        /// </summary>
        public ListBoxCustom(ICollection<KeyValuePair<T, string>> pairs, Action<List<T>> selectionChangedCallback)
        {
            _selectionChangedCallback = selectionChangedCallback;
            _mode = ListBoxCustomMode.MultipleSelection;

            foreach (var cur in pairs)
            {
                _items.Add(new CustomListItem<T>(cur.Key, cur.Value, SelectionChanged));
            }
        }

        public ListBoxCustom(ICollection<T> values, Action<List<T>> selectionChangedCallback)
        {
            _selectionChangedCallback = selectionChangedCallback;
            _mode = ListBoxCustomMode.MultipleSelection;

            foreach (var cur in values)
            {
                // Labels come from ToString, so a null value in the collection throws here.
                _items.Add(new CustomListItem<T>(cur, cur.ToString(), SelectionChanged));
            }
        }

        public List<CustomListItem<T>> Items
        {
            get { return _items; }
        }

        public List<T> SelectedKeys
        {
            get { return _selectedKeys; }
        }

        /// <summary>
        /// With doClear, every item is unselected first. Keys that match no item are skipped, and
        /// items already in the requested state are left alone.
        /// </summary>
        public void MakeSelections(List<T> keys, bool isSelected, bool doClear)
        {
            if (doClear)
            {
                Clear();
            }

            foreach (var cur in keys)
            {
                var item = FindItem(cur);
                if (item != null)
                {
                    if (item.IsSelected != isSelected)
                    {
                        item.IsSelected = isSelected;
                    }
                }
            }
        }

        public void Clear()
        {
            foreach (var cur in _items)
            {
                if (cur.IsSelected)
                {
                    cur.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// T is constrained only to class, so == compares references: a key that is equal in value
        /// but is a different instance is not found.
        /// </summary>
        private CustomListItem<T> FindItem(T key)
        {
            foreach (var cur in _items)
            {
                if (cur.Key == key)
                {
                    return cur;
                }
            }
            return null;
        }

        /// <summary>
        /// In single selection mode, selecting a key first unselects the previously selected items
        /// through QuietUnselect and then empties the list, so it ends up holding only the new key.
        /// Deselecting removes the first occurrence of the key, if it is present.
        /// </summary>
        private void SelectionChanged(T key, bool isSelected)
        {
            //if I have the multiple selection mode enabled from the constructor then just add/remove the items.
            //if I have the single selection mode enabled, then I need to unselect all the other items before adding this item. 
            if (isSelected)
            {
                if(_mode == ListBoxCustomMode.SingleSelection)
                {
                    QuietClear(_selectedKeys);
                    _selectedKeys.Clear();
                }
                _selectedKeys.Add(key);
            }
            else
            {
                _selectedKeys.Remove(key);
            }

            // The callback receives the live _selectedKeys list rather than a copy, so later
            // selections change what it holds.
            _selectionChangedCallback?.Invoke(_selectedKeys);
        }

        private void QuietClear(List<T> keys)
        {
            foreach (var cur in keys)
            {
                var item = FindItem(cur);
                item.QuietUnselect();
            }
        }
    }
}
