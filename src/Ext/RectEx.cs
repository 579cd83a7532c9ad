using UnityEngine;

namespace Ext
{
    public static class RectEx
    {
        public static Vector2 Clamp(Rect rect, Vector2 point)
        {
            return new Vector2(Mathf.Clamp(point.x, rect.xMin, rect.xMax), Mathf.Clamp(point.y, rect.yMin, rect.yMax));
        }

        // Grows the rect by the given amount on each side.
        public static Rect Expand(Rect rect, float left, float bottom, float right, float top)
        {
            return Rect.MinMaxRect(rect.xMin - left, rect.yMin - bottom, rect.xMax + right, rect.yMax + top);
        }

        // The point at normalised position (tx, ty) of the rect, unclamped.
        public static Vector2 Lerp(this Rect rect, float tx, float ty)
        {
            return new Vector2(rect.xMin + (rect.xMax - rect.xMin) * tx, rect.yMin + (rect.yMax - rect.yMin) * ty);
        }

        public static Vector2 Lerp(this Rect rect, Vector2 t)
        {
            return Lerp(rect, t.x, t.y);
        }

        public static Rect Lerp(Rect a, Rect b, float t)
        {
            return new Rect(
                a.x + (b.x - a.x) * t,
                a.y + (b.y - a.y) * t,
                a.width + (b.width - a.width) * t,
                a.height + (b.height - a.height) * t);
        }

        // Component-wise sum (for weighted sums of rects).
        public static Rect Add(Rect a, Rect b)
        {
            return new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height);
        }
    }
}
