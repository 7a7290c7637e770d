using System;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// The base class for classes which wrap data and are used to pass data around.
    /// </summary>
    public abstract class Val : IEquatable<Val>
    {

        /// <summary>
        /// Gets the enumeration of the type of data.
        /// </summary>
        public abstract ValType ValueType { get; }

        /// <summary>
        /// Gets the data as an object.
        /// </summary>
        public abstract object ValueObj { get; }

        /// <summary>
        /// Checks to see if the value is valid.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                return true;
            }
        }

        ///<inheritdoc/>
        public override string ToString()
        {
            return ValueObj.ToString();
        }

        public static bool operator ==(Val object1, Val object2)
        {
            if (object1 is null)
            {
                return object2 is null;
            }
            // Casting to object makes the call virtual, so derived Equals overrides decide the
            // result.
            return object1.Equals((object)object2);
        }
        public static bool operator !=(Val object1, Val object2)
        {
            if (object1 is null)
            {
                return !(object2 is null);
            }
            return !object1.Equals((object)object2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Val);
        }
        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            // Depends only on ValueType, so every instance of a type hashes alike. That is
            // consistent with reference equality.
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }

        public bool Equals(Val other)
        {
            // Not virtual: called through Val-typed references it compares by reference, even on
            // types that override Equals(object).
            return ReferenceEquals(this, other);
        }
    }
}
