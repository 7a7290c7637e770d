/*
 * A string-keyed list entry that passes all of its arguments to the generic base unchanged.
 */
using System;

namespace ZenteVel.GUI.Common
{
    public class CustomListItemString : CustomListItem<string>
    {
        public CustomListItemString(string key, string displayStr, Action<string, bool> changeCallback)
            : base(key, displayStr, changeCallback)
        {
        }
    }
}
