/*
 * Wraps a double as a Val of ValType.Double with value equality: Equals compares the stored
 * numbers with ==, and the hash mixes the number's hash with the type tag.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class DoubleVal : Val, IEquatable<DoubleVal>
    {
        readonly double _value;

        public DoubleVal(double value)
        {
            _value = value;
        }

        public override ValType ValueType
        {
            get { return ValType.Double; }
        }

        public override object ValueObj
        {
            get { return _value; }
        }
        public double Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Other types, including null, fall back to Val's reference check.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DoubleVal))
                return base.Equals(obj);
            return Equals(obj as DoubleVal);
        }
        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + _value.GetHashCode();
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }
        /// <summary>
        /// Uses double ==, so 0.0 and -0.0 count as equal, while a NaN value is unequal even to
        /// itself.
        /// </summary>
        public bool Equals(DoubleVal other)
        {
            return !(other is null) &&
                   _value == other._value &&
                   ValueType == other.ValueType;
        }
    }
}
