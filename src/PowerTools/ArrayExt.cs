/*
 * Array and List helpers: a random pick from a leading slice, and an index search by default
 * equality.
 */
using System.Collections.Generic;

namespace PowerTools
{
    public static class ArrayExt
    {
        // A random element among the first `count` ones (at least the first); default when empty.
        public static T SelectRandom<T>(this T[] items, int count = int.MaxValue)
        {
            // n is the smaller of length and count; five items with count 3 give n = 3, and
            // Range(0, 3) picks index 0, 1 or 2, since the int Range excludes its max.
            var n = items.Length < count ? items.Length : count;
            if (items.Length == 0)
            {
                return default(T);
            }
            // A count of zero or less makes n < 1, which falls back to index 0.
            return items[UnityEngine.Random.Range(0, n < 1 ? 1 : n)];
        }

        public static T SelectRandom<T>(this List<T> items, int count = int.MaxValue)
        {
            var n = items.Count < count ? items.Count : count;
            if (items.Count == 0)
            {
                return default(T);
            }
            return items[UnityEngine.Random.Range(0, n < 1 ? 1 : n)];
        }

        // -1 when the item is not in the array.
        public static int IndexOf<T>(this T[] items, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (var i = 0; i < items.Length; i++)
            {
                if (comparer.Equals(items[i], item))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
