/*
 * Compares objects by identity, ignoring any overridden Equals or GetHashCode, so that distinct
 * but equal-valued objects stay separate keys.
 */
namespace customizerDriversLib.Utility
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public sealed class ReferenceEqualityComparer : IEqualityComparer, IEqualityComparer<object>
    {
        /// <summary>
        /// Holds no state, so one shared instance serves every caller.
        /// </summary>
        public static ReferenceEqualityComparer Default { get; } = new ReferenceEqualityComparer();

        public bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(object obj)
        {
            // Returns the identity-based hash, which stays consistent with ReferenceEquals even
            // when the type overrides GetHashCode.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
