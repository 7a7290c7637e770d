/*
 * Holds a comma-separated list of modifier entries and parses each entry into a ModifyListItem
 * when enumerated. Parsing is deferred, so a malformed entry throws only when enumeration reaches
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.DataHandlers
{
    public class ModifySetListVal : Val, IEnumerable<ModifyListItem>
    {
        readonly List<string> _ModifierList;

        public ModifySetListVal(string ModifyList)
        {
            // A null or empty string gives an empty list, so enumeration yields nothing.
            if (!string.IsNullOrEmpty(ModifyList))
                _ModifierList = ModifyList.Split(',').ToList();
            else
                _ModifierList = new List<string>();
        }


        //Gets the enumeration of the type of data.
        public override ValType ValueType
        {
            get { return ValType.ModifyList; }
        }

        /// <summary>
        /// Gets this modifier list as an object
        /// </summary>
        public override object ValueObj
        {
            get { return this; }
        }

        public override string ToString()
        {
            return "ModifySetListVal " + _ModifierList.ToString();
        }


        public IEnumerator<ModifyListItem> GetEnumerator()
        {
            foreach (string s in _ModifierList)
            {
                yield return Create(s);
            }
            yield break;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Skips the first two characters, splits the text up to ')' on ';' and takes the rest as
        /// the key. For example, "ab1;2)Item" gives key "Item" with modifiers "1" and "2". An entry
        /// without ')' throws ArgumentOutOfRangeException.
        /// </summary>
        private ModifyListItem Create(string modifier)
        {
            int index = modifier.IndexOf(')');
            var mods = modifier.Substring(2, index - 2).Split(';').ToList();
            string setItem = modifier.Substring(index + 1);
            return new ModifyListItem(setItem, mods);
        }
    }
}
