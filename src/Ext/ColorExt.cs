// Ext (the game's own helpers): a colour with another alpha.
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
