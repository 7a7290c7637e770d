/*
 * Pairs a setting item key with its modifier strings. Modifiers yields them one at a time on
 * demand, so a default instance, whose list is null, fails only once enumeration starts.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZenteVel.DataHandlers
{
    public struct ModifyListItem
    {
        readonly string _SettingItemKey;
        readonly List<string> _Modifiers;

        public ModifyListItem(string Key, List<string> Modifiers)
        {
            _SettingItemKey = Key;
            _Modifiers = Modifiers;
        }

        public string Key
        {
            get { return _SettingItemKey; }
        }

        public IEnumerable<string> Modifiers()
        {
            foreach (string s in _Modifiers)
            {
                yield return s;
            }
        }
    }
}
