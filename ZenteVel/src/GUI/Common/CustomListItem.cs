/*
 * A selectable list entry that pairs a key with display text. A change of selection reports the
 * key and the new state to a callback and raises a change notification, while QuietUnselect clears
 * the selection without the callback.
 */
using System;

namespace ZenteVel.GUI.Common
{
    public class CustomListItem<T> : ViewBase
    {
        private readonly T _key;
        private readonly string _displayStr;
        private bool _isSelected;
        private readonly Action<T, bool> _changeCallback;

        public CustomListItem(T key, string displayStr, Action<T, bool> changeCallback)
        {
            // The callback is required because the IsSelected setter invokes it without a null
            // check.
            if (changeCallback == null)
            {
                throw new ArgumentNullException("changeCallback");
            }

            _key = key;
            _displayStr = displayStr;
            _changeCallback = changeCallback;
        }

        public T Key
        {
            get { return _key; }
        }

        public string DisplayStr
        {
            get { return _displayStr; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            { 
                // Setting the current value again does nothing, so the callback fires only on real
                // changes.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    _changeCallback.Invoke(_key, value);
                    NotifyPropertyChanged(@"IsSelected");
                }
            }
        }

        public void QuietUnselect()
        {
            if (_isSelected)
            {
                _isSelected = false;
                NotifyPropertyChanged(@"IsSelected");
            }
        }
    }
}
