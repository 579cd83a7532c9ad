/*
 * Type checks over non-generic sequences: Any stops at the first match, while CountWhere walks
 * every item.
 */
using System.Collections;

namespace Ext
{
    public static class ListExt
    {
        // Whether any item is a T.
        public static bool Any<T>(this IEnumerable items)
        {
            foreach (var item in items)
            {
                // A null item is never a T, so both methods skip nulls.
                if (item is T)
                {
                    return true;
                }
            }
            return false;
        }

        // How many items are a T.
        public static int CountWhere<T>(this IEnumerable items)
        {
            var count = 0;
            foreach (var item in items)
            {
                if (item is T)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
