// Stand-in for Unity's Random (engine stand-in): one shared random stream for floats, ints and points in the unit circle and sphere.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random();

        // 0..1, both ends included.
        public static float value
        {
            get { return s_Random.Next(0, (1 << 24) + 1) / (float)(1 << 24); }
        }

        // min..max, both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // min..max-1: max is excluded; min when the range is empty; (max, min] when max < min.
        public static int Range(int min, int max)
        {
            if (max > min)
            {
                return min + (int)(s_Random.NextDouble() * ((long)max - min));
            }
            if (max < min)
            {
                return min - (int)(s_Random.NextDouble() * ((long)min - max));
            }
            return min;
        }

        // A point inside the circle of radius 1, evenly spread over its area.
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    float x = (float)(s_Random.NextDouble() * 2.0 - 1.0);
                    float y = (float)(s_Random.NextDouble() * 2.0 - 1.0);
                    if (x * x + y * y <= 1f)
                    {
                        return new Vector2(x, y);
                    }
                }
            }
        }

        // A point inside the sphere of radius 1, evenly spread over its volume.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    float x = (float)(s_Random.NextDouble() * 2.0 - 1.0);
                    float y = (float)(s_Random.NextDouble() * 2.0 - 1.0);
                    float z = (float)(s_Random.NextDouble() * 2.0 - 1.0);
                    if (x * x + y * y + z * z <= 1f)
                    {
                        return new Vector3(x, y, z);
                    }
                }
            }
        }
    }
}
