using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.Utility
{
    public static class ListSearch
    {
        /// <summary>
        /// True when every item of B is in A.
        /// </summary>
        public static bool ContainsAll<T>(IEnumerable<T> A, IEnumerable<T> B)
        {
            return B.All(x => A.Contains(x));
        }

        /// <summary>
        /// True when some item of B is in A.
        /// </summary>
        public static bool ContainsAny<T>(IEnumerable<T> A, IEnumerable<T> B)
        {
            return B.Any(x => A.Contains(x));
        }

        /// <summary>
        /// True when both hold the same items, in any order.
        /// </summary>
        public static bool IsEqual<T>(IEnumerable<T> A, IEnumerable<T> B)
        {
            return A.OrderBy(x => x).SequenceEqual(B.OrderBy(x => x));
        }
    }
}
