/*
 * Wraps a reference with a separate availability flag, so that "no value" and "an available null"
 * are distinct states. Equality, hashing and text all depend on that flag first.
 */
namespace customizerDriversLib.Utility
{
    using System;

    public class RefParam<T>
        where T : class
    {
        /// <summary>
        /// Gives the same unavailable state as the parameterless constructor.
        /// </summary>
        [Obsolete("NotAvailable is obsolete. Use the no argument constructor instead.")]
        public static RefParam<T> NotAvailable()
        {
            return new RefParam<T>(false, default);
        }

        public RefParam()
        {
            this._isAvailable = false;
            this._value = default;
        }

        /// <summary>
        /// When isAvailable is false, reference is dropped. When it is true, a null reference stays
        /// stored as an available null.
        /// </summary>
        public RefParam(bool isAvailable, T reference)
        {
            this._isAvailable = isAvailable;
            if (this._isAvailable == true)
            {
                this._value = reference;
            }
            else
            {
                this._value = default;
            }
        }

        /// <summary>
        /// Here a null reference means unavailable, unlike the two-argument constructor.
        /// </summary>
        public RefParam(T reference)
        {
            if (reference == null)
            {
                this._isAvailable = false;
                this._value = default;
            }
            else
            {
                this._isAvailable = true;
                this._value = reference;
            }
        }

        private readonly bool _isAvailable;

        private readonly T _value;

        public bool HasValue => this._isAvailable;

        public T Value => this._value;

        /// <summary>
        /// Two available instances are equal if both values are null or this value's Equals accepts
        /// the other value. Any two unavailable instances are equal. An available instance never
        /// equals an unavailable one.
        /// </summary>
        public override bool Equals(object obj)
        {
            var ret = false;
            if (obj is RefParam<T> other)
            {
                if (this._isAvailable == true && other._isAvailable == true)
                {
                    if (this._value == null && other._value == null)
                    {
                        ret = true;
                    }
                    else if (this._value != null && this._value.Equals(other._value))
                    {
                        ret = true;
                    }
                }
                else if (this._isAvailable == other._isAvailable)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Unavailable instances always store default, so they share one hash, which is consistent
        /// with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(this._isAvailable, this._value);
        }

        /// <summary>
        /// An available null prints as an empty string, because string.Format renders null that
        /// way; only unavailable instances print "none".
        /// </summary>
        public override string ToString()
        {
            if (this._isAvailable == true)
            {
                return string.Format("{0}", this._value);
            }
            else
            {
                return "none";
            }
        }
    }
}
