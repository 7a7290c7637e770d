/*
 * Wraps a Visibility value as a Val of ValType.Visibility with value equality on the stored enum,
 * and a hash mixing it with the type tag.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class VisibilityVal : Val, IEquatable<VisibilityVal>
    {
        Visibility _Value;
        /// <summary>
        /// Only set here, so IsValid always returns true.
        /// </summary>
        bool _IsValid = true;

        public VisibilityVal(Visibility Value)
        {
            _Value = Value;
        }

        public override ValType ValueType
        {
            get { return ValType.Visibility; }
        }

        public override object ValueObj
        {
            get { return _Value; }
        }
        public Visibility Value
        {
            get { return _Value; }
        }

        public override bool IsValid
        {
            get { return _IsValid; }
        }

        /// <summary>
        /// Arguments that are not a VisibilityVal, null included, fall back to Val's reference
        /// check and compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is VisibilityVal))
                return base.Equals(obj);
            return Equals(obj as VisibilityVal);
        }
        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + _Value.GetHashCode();
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }
        /// <summary>
        /// Two separate instances holding the same Visibility member are equal.
        /// </summary>
        public bool Equals(VisibilityVal other)
        {
            return !(other is null) &&
                   _Value == other._Value &&
                   ValueType == other.ValueType;
        }
    }
}
