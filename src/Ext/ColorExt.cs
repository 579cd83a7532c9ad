/*
 * Adds a Color extension that returns a copy with only alpha replaced.
 */
using UnityEngine;

namespace Ext
{
    public static class ColorExt
    {
        public static Color SetA(this Color color, float a)
        {
            color.a = a;
            return color;
        }
    }
}
