using UnityEngine;

namespace PowerTools
{
    public static class Easing
    {
        // t is clamped to 0..1 in every curve.
        public static float PowerIn(float from, float to, float power, float t)
        {
            return from + (to - from) * In(Mathf.Clamp01(t), power);
        }

        public static float PowerOut(float from, float to, float power, float t)
        {
            return from + (to - from) * Out(Mathf.Clamp01(t), power);
        }

        public static float PowerInOut(float from, float to, float power, float t)
        {
            return from + (to - from) * InOut(Mathf.Clamp01(t), power);
        }

        // The linear progress t for which PowerInOut(0, 1, power, t) gives `eased`.
        public static float LerpFromPowerInOut(float eased, float power)
        {
            eased = Mathf.Clamp01(eased);
            if (eased < 0.5f)
            {
                return 0.5f * Mathf.Pow(2 * eased, 1 / power);
            }
            return 1 - 0.5f * Mathf.Pow(2 - 2 * eased, 1 / power);
        }

        // The fraction k for this frame so that `x = Lerp(x, target, k)` each frame follows the eased curve
        // over `duration`: k = (E(t) - E(t - dt)) / (1 - E(t - dt)).
        public static float StatefulPowerIn(float time, float deltaTime, float duration, float power)
        {
            if (duration <= 0)
            {
                return 1f;
            }
            return Stateful(In(Mathf.Clamp01((time - deltaTime) / duration), power), In(Mathf.Clamp01(time / duration), power));
        }

        public static float StatefulPowerOut(float time, float deltaTime, float duration, float power)
        {
            if (duration <= 0)
            {
                return 1f;
            }
            return Stateful(Out(Mathf.Clamp01((time - deltaTime) / duration), power), Out(Mathf.Clamp01(time / duration), power));
        }

        public static float StatefulPowerInOut(float time, float deltaTime, float duration, float power)
        {
            if (duration <= 0)
            {
                return 1f;
            }
            return Stateful(InOut(Mathf.Clamp01((time - deltaTime) / duration), power), InOut(Mathf.Clamp01(time / duration), power));
        }

        // Moves current toward target so that the remaining distance raised to 1/power shrinks by `step`
        // each call (dist^(1/power) / speed is the time left); it moves by at least minStep.
        public static float PowerEase(float current, float target, float power, float step, float minStep = 0)
        {
            var diff = target - current;
            var distance = Mathf.Abs(diff);
            if (distance == 0 || power <= 0)
            {
                return target;
            }

            var left = Mathf.Min(Remaining(distance, power, step), distance - minStep);
            if (left <= 0)
            {
                return target;
            }
            return diff > 0 ? target - left : target + left;
        }

        public static Vector2 PowerEase(Vector2 current, Vector2 target, float power, float step)
        {
            var diff = target - current;
            var distance = diff.magnitude;
            if (distance == 0 || power <= 0)
            {
                return target;
            }

            var left = Remaining(distance, power, step);
            if (left <= 0)
            {
                return target;
            }
            return target - diff * (left / distance);
        }

        // Rises fast (an ease-out of `power`) and overshoots `to` by a bump that scales with amplitude,
        // then settles on `to` at t = 1.
        public static float BubbleEase(float from, float to, float amplitude, float power, float t)
        {
            t = Mathf.Clamp01(t);
            var p = Out(t, power) + amplitude * Mathf.Sin(Mathf.PI * t) * (1 - t);
            return from + (to - from) * p;
        }

        // Ease-out that swings past `to` and comes back; amount 1 is the usual back curve.
        public static float BackEase(float from, float to, float amount, float t)
        {
            t = Mathf.Clamp01(t);
            var s = amount * 1.70158f;
            var u = t - 1;
            var p = 1 + (s + 1) * u * u * u + s * u * u;
            return from + (to - from) * p;
        }

        // A ball dropped from `from` that lands on `to` and bounces three times, each lower.
        public static float Bounce(float from, float to, float t)
        {
            t = Mathf.Clamp01(t);
            const float k = 7.5625f;
            const float d = 2.75f;
            float p;
            if (t < 1 / d)
            {
                p = k * t * t;
            }
            else if (t < 2 / d)
            {
                t -= 1.5f / d;
                p = k * t * t + 0.75f;
            }
            else if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                p = k * t * t + 0.9375f;
            }
            else
            {
                t -= 2.625f / d;
                p = k * t * t + 0.984375f;
            }
            return from + (to - from) * p;
        }

        static float In(float t, float power)
        {
            return Mathf.Pow(t, power);
        }

        static float Out(float t, float power)
        {
            return 1 - Mathf.Pow(1 - t, power);
        }

        static float InOut(float t, float power)
        {
            if (t < 0.5f)
            {
                return 0.5f * Mathf.Pow(2 * t, power);
            }
            return 1 - 0.5f * Mathf.Pow(2 - 2 * t, power);
        }

        static float Stateful(float before, float now)
        {
            if (before >= 1)
            {
                return 1f;
            }
            return Mathf.Clamp01((now - before) / (1 - before));
        }

        // the distance left after one step of power easing
        static float Remaining(float distance, float power, float step)
        {
            var root = Mathf.Pow(distance, 1 / power) - step;
            return root > 0 ? Mathf.Pow(root, power) : 0f;
        }
    }
}
