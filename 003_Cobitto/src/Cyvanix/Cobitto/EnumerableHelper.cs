using System.Collections.Generic;
using System.Linq;

namespace Cyvanix.Cobitto
{
    public static class EnumerableHelper
    {
        /// <summary>
        /// Returns the last count items, or all of them when there are fewer.
        /// </summary>
        public static IEnumerable<T> Last<T>(this IEnumerable<T> items, int count)
        {
            var list = items.ToList();
            return list.Skip(System.Math.Max(0, list.Count - count));
        }

        /// <summary>
        /// Pairs each item with its index.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, T>> ToIndexedKeyValuePairs<T>(this List<T> items)
        {
            return items.Select((item, index) => new KeyValuePair<int, T>(index, item));
        }
    }
}
