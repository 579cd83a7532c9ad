/*
 * Swizzles between Vector3 and Vector2: XY, XZ and YZ drop one axis, while Y and Z put one back.
 */
using UnityEngine;

namespace Ext
{
    public static class VectorExt
    {
        public static Vector2 XY(this Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static Vector2 XZ(this Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public static Vector2 YZ(this Vector3 v)
        {
            return new Vector2(v.y, v.z);
        }

        // (v.x, y, v.y): a ground-plane point lifted to height y
        public static Vector3 Y(this Vector2 v, float y)
        {
            // Y undoes XZ: for p = (1, 2, 3), p.XZ() is (1, 3), and Y of that with height 2
            // rebuilds (1, 2, 3).
            return new Vector3(v.x, y, v.y);
        }

        // (v.x, v.y, z)
        public static Vector3 Z(this Vector2 v, float z)
        {
            return new Vector3(v.x, v.y, z);
        }
    }
}
