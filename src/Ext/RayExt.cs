using UnityEngine;

namespace Ext
{
    public static class RayExt
    {
        // The point of the ray's line on the plane dot(planeNormal, x) = planeOffset
        // (the ray's origin when the ray runs parallel to the plane).
        public static Vector3 ProjectTo(this Ray ray, Vector3 planeNormal, float planeOffset = 0)
        {
            var facing = Vector3.Dot(planeNormal, ray.direction);
            if (facing == 0)
            {
                return ray.origin;
            }
            var distance = (planeOffset - Vector3.Dot(planeNormal, ray.origin)) / facing;
            return ray.origin + ray.direction * distance;
        }

        // The same for the plane through planePoint.
        public static Vector3 ProjectTo(this Ray ray, Vector3 planeNormal, Vector3 planePoint)
        {
            return ProjectTo(ray, planeNormal, Vector3.Dot(planeNormal, planePoint));
        }

        // Squared distance from point to the ray's line.
        public static float DistanceSqrTo(this Ray ray, Vector3 point)
        {
            var direction = ray.direction.normalized;
            var offset = point - ray.origin;
            var along = direction * Vector3.Dot(offset, direction);
            return (offset - along).sqrMagnitude;
        }
    }
}
