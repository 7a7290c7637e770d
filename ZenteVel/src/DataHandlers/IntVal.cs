/*
 * Wraps an int as a Val of ValType.Integer with value equality. Its own == and != operators and
 * both Equals overloads all end in Equals(IntVal), which compares the stored numbers.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class IntVal : Val, IEquatable<IntVal>
    {
        int _Value;

        public IntVal(int Value)
        {
            _Value = Value;
        }

        public override ValType ValueType
        {
            get { return ValType.Integer; }
        }

        public override object ValueObj
        {
            get { return _Value; }
        }
        public int Value
        {
            get { return _Value; }
        }

        /// <summary>
        /// These are chosen over Val's operators when both operands are typed IntVal. Two nulls are
        /// equal; a single null is not.
        /// </summary>
        public static bool operator ==(IntVal object1, IntVal object2)
        {
            if (object1 is null)
            {
                return object2 is null;
            }
            return object1.Equals(object2);
        }
        public static bool operator !=(IntVal object1, IntVal object2)
        {
            if (object1 is null)
            {
                return !(object2 is null);
            }
            return !object1.Equals(object2);
        }
        /// <summary>
        /// Unlike the other wrappers, any argument that is not an IntVal becomes null here and
        /// yields false without reaching Val.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as IntVal);
        }
        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + _Value.GetHashCode();
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }
        /// <summary>
        /// For example, new IntVal(5) equals another new IntVal(5), but not new IntVal(6).
        /// </summary>
        public bool Equals(IntVal other)
        {
            return !(other is null) &&
                   _Value == other._Value &&
                   ValueType == other.ValueType;
        }
    }
}
