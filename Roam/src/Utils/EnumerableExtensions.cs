/*
 * Two helpers for sequences: an emptiness test that accepts null, and AddRange for any
 * ICollection.
 */
using System.Collections.Generic;
using System.Linq;

namespace Roam.Utils
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            // Any stops after the first element, so a lazy sequence is only started, not
            // enumerated fully.
            return items == null || !items.Any();
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
