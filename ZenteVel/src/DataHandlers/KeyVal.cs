using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.Utility;

namespace ZenteVel.DataHandlers
{
    public class KeyVal : Val, IEquatable<KeyVal>, IValListSearch
    {
        readonly List<string> _Value;
        readonly bool _IsValid = true;

        public KeyVal(string Value)
        {
            // A single key becomes a one-element list.
            _Value = new List<string> { Value };
        }

        public KeyVal(List<string> Value)
        {
            // The caller's list is stored, not copied, so later changes to it show through Value.
            _Value = Value;
        }


        //Gets the enumeration of the type of data.
        public override ValType ValueType
        {
            get { return ValType.Key; }
        }

        /// <summary>
        /// Gets the key list as an object
        /// </summary>
        public override object ValueObj
        {
            get { return _Value; }
        }
        public List<string> Value
        {
            get { return _Value; }
        }
        public override bool IsValid
        {
            get { return _IsValid; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is KeyVal))
                return base.Equals(obj);
            return Equals(obj as KeyVal);
        }
        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
            // Combined without regard to order, as Equals compares the keys in any order.
            hashCode = hashCode * -1521134295 + _Value.Aggregate(0, (h, k) => h ^ EqualityComparer<string>.Default.GetHashCode(k));
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }
        public bool Equals(KeyVal other)
        {
            if (other is null)
                return false;

            // Equal when both hold the same keys, in any order, so a.Equals(b) is b.Equals(a).
            return ListSearch.IsEqual(_Value, other.Value);
        }

        public bool EqualToAny(Val desiredItems)
        {
            var other = desiredItems as KeyVal;

            // A null or non-KeyVal argument gives false, and so NotEqualToAny gives true.
            if (other is null)
                return false;

            return ListSearch.ContainsAny(_Value, other.Value);
        }

        public bool NotEqualToAny(Val desiredItems)
        {
            return !EqualToAny(desiredItems);
        }
    }
}
