using UnityEngine;

namespace PowerTools
{
    public static class Mathf2
    {
        // Where v lies between a and b, clamped to 0..1; a may be greater than b.
        public static float Unlerp(float a, float b, float v)
        {
            if (a == b)
            {
                return v < a ? 0f : 1f;
            }
            return Mathf.Clamp01((v - a) / (b - a));
        }

        public static float UnlerpUnclamped(float a, float b, float v)
        {
            if (a == b)
            {
                return 0f;
            }
            return (v - a) / (b - a);
        }

        // The phase of value within interval, in [0, interval).
        public static float Fact(float value, float interval)
        {
            if (interval == 0)
            {
                return 0f;
            }

            var phase = value - Mathf.Floor(value / interval) * interval;
            if (phase < 0 || phase >= interval)
            {
                phase = 0f;
            }
            return phase;
        }

        // Applies delta to value; outside [min, max] the motion meets a rubber-band resistance, so the value
        // never gets further than `softness` past a bound. Moving back is free of that resistance.
        public static float SoftClamp(float value, float delta, float min, float max, float softness)
        {
            if (softness <= 0)
            {
                return Mathf.Clamp(value + delta, min, max);
            }

            var raw = Stretch(value, min, max, softness) + delta;
            return Squash(raw, min, max, softness);
        }

        public static Vector2 SoftClamp(Vector2 value, Vector2 delta, Rect bounds, float softness)
        {
            return new Vector2(
                SoftClamp(value.x, delta.x, bounds.xMin, bounds.xMax, softness),
                SoftClamp(value.y, delta.y, bounds.yMin, bounds.yMax, softness));
        }

        // The point where the ray crosses the horizontal plane at height y.
        public static Vector3 ProjectToY(Ray ray, float y)
        {
            var direction = ray.direction;
            if (direction.y == 0)
            {
                return ray.origin;
            }
            return ray.origin + direction * ((y - ray.origin.y) / direction.y);
        }

        // from the free ("raw") position to the shown one: past a bound, o becomes softness * o / (o + softness)
        static float Squash(float raw, float min, float max, float softness)
        {
            if (raw > max)
            {
                var over = raw - max;
                return max + softness * over / (over + softness);
            }
            if (raw < min)
            {
                var under = min - raw;
                return min - softness * under / (under + softness);
            }
            return raw;
        }

        // the inverse of Squash
        static float Stretch(float shown, float min, float max, float softness)
        {
            var limit = softness * 0.999f;
            if (shown > max)
            {
                var over = Mathf.Min(shown - max, limit);
                return max + over * softness / (softness - over);
            }
            if (shown < min)
            {
                var under = Mathf.Min(min - shown, limit);
                return min - under * softness / (softness - under);
            }
            return shown;
        }
    }
}
