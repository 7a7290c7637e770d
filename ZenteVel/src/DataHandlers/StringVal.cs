/*
 * Wraps a string as a Val of ValType.String with value equality on the text, and a hash built with
 * HashCode.Combine from the text and the type tag.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class StringVal : Val, IEquatable<StringVal>
    {
        readonly string _value;

        public StringVal(string value)
        {
            _value = value;
        }

        public override ValType ValueType
        {
            get { return ValType.String; }
        }

        public override object ValueObj
        {
            get { return _value; }
        }
        public string Value
        {
            get { return _value; }
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_value, ValueType);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is StringVal))
                return base.Equals(obj);
            return Equals(obj as StringVal);
        }

        /// <summary>
        /// String == is ordinal and case-sensitive, so "Abc" and "abc" are unequal, while two null
        /// values are equal.
        /// </summary>
        public bool Equals(StringVal other)
        {
            return !(other is null) &&
                   _value == other._value &&
                   ValueType == other.ValueType;
        }

    }
}
