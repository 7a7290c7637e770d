/*
 * Wraps a list of action strings as a Val of type Actions. The list passed in is kept as given,
 * not copied, so Value hands out the same list the caller and ValueObj hold.
 */
using System.Collections.Generic;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// A list of action strings; ValueObj is the list itself.
    /// </summary>
    public class ActionsVal : Val
    {
        readonly List<string> _value;

        public ActionsVal()
            : this(new List<string>())
        {
        }

        /// <summary>
        /// A single action becomes a one-item list, and a null action becomes a null item.
        /// </summary>
        public ActionsVal(string action)
            : this(new List<string> { action })
        {
        }

        public ActionsVal(List<string> actions)
        {
            _value = actions;
        }

        public override ValType ValueType
        {
            get { return ValType.Actions; }
        }

        public override object ValueObj
        {
            get { return _value; }
        }
        public List<string> Value
        {
            get { return _value; }
        }
    }
}
