/*
 * Holds a bool as a Val of type Bool with value equality: two BoolVal objects are equal when their
 * bools match, and the hash combines the bool with ValueType.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class BoolVal : Val, IEquatable<BoolVal>
    {
        readonly bool _value;

        public BoolVal(bool value)
        {
            _value = value;
        }

        public override ValType ValueType
        {
            get { return ValType.Bool; }
        }

        public override object ValueObj
        {
            get { return _value; }
        }
        public bool Value
        {
            get { return _value; }
        }

        public override bool Equals(object obj)
        {
            // Objects that are not a BoolVal are left to the base class's Equals.
            if (!(obj is BoolVal))
                return base.Equals(obj);
            return Equals(obj as BoolVal);
        }
        public override int GetHashCode()
        {
            return HashCode.Combine(_value, ValueType);
        }
        public bool Equals(BoolVal other)
        {
            // A null BoolVal is never equal.
            return !(other is null) && _value == other._value;
        }
    }
}
