/*
 * Optional string with an explicit availability flag, so an absent value can be told apart from an
 * available one. An unavailable instance always holds a null value whichever constructor made it,
 * and default(StringParam) equals NotAvailable().
 */
using System;

namespace customizerDriversLib.Entry
{
    public readonly struct StringParam: IEquatable<StringParam>
    {
        private readonly bool _isAvailable;

        private readonly string? _value;

        public static StringParam NotAvailable()
        {
            return new StringParam(false, null);
        }

        /// <summary>
        /// When isAvailable is true the value is kept even if null, giving an available null that
        /// is not equal to NotAvailable().
        /// </summary>
        public StringParam(bool isAvailable, string? value)
        {
            _isAvailable = isAvailable;

            if (_isAvailable)
            {
                _value = value;
            }
            else
            {
                _value = null;
            }

        }

        /// <summary>
        /// Here null means unavailable, so new StringParam(null) equals NotAvailable().
        /// </summary>
        public StringParam(string? value)
        {
            if (value == null)
            {
                _isAvailable = false;
                _value = null;
            }
            else
            {
                _isAvailable = true;
                _value = value;
            }
        }

        [Obsolete("IsAvailable is deprecated. Use HasValue instead.")]
        public bool IsAvaiable => _isAvailable;
        public bool HasValue => _isAvailable;

        public string? Value
        {
            get => _value;
        }

        public override bool Equals(object? obj)
        {
            var res = false;
            
            if (obj is StringParam)
            {
                var val = (StringParam)obj;
                res = Equals(val);
            }

            return res;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_isAvailable, _value);
        }

        /// <summary>
        /// Prints "none" when unavailable, and an empty string for an available null.
        /// </summary>
        public override string ToString()
        {
            if (_isAvailable)
            {
                return _value ?? "";    
            }
            return "none";
        }

        /// <summary>
        /// Compares both the flag and the value, using ordinal string equality, which matches the
        /// fields GetHashCode combines.
        /// </summary>
        public bool Equals(StringParam other)
        {
            var res = false;
            if (_isAvailable == other._isAvailable && _value == other._value)
            {
                res = true;
            }

            return res;
        }

        public static bool operator ==(StringParam left, StringParam right) => left.Equals(right);

        public static bool operator !=(StringParam left, StringParam right) => !(left == right);
    }
}
