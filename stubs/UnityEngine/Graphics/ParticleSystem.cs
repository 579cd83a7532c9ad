// Stand-in for Unity's ParticleSystem (engine stand-in): holds its start colour and emission settings; particles are
// neither simulated nor drawn, so playing, emitting and clearing change nothing that can be seen and none ever collides.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        Color startColorValue = Color.white;
        bool emissionEnabled = true;
        // Unity's default emission rate: 10 particles a second.
        MinMaxCurve emissionRate = new MinMaxCurve(10f);

        public Color startColor
        {
            get { return startColorValue; }
            set { startColorValue = value; }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Clear()
        {
        }

        public void Emit(int count)
        {
        }

        public void Emit(EmitParams emitParams, int count)
        {
        }

        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
        }

        public int GetSafeCollisionEventSize()
        {
            return 0;
        }

        // Copies this system's collisions with `other` into `collisionEvents` and returns how many; with no
        // simulated particles there are none.
        public int GetCollisionEvents(GameObject other, ParticleCollisionEvent[] collisionEvents)
        {
            return 0;
        }

        // What one Emit call overrides for the particles it makes.
        public struct EmitParams
        {
            Vector3 positionValue;

            public Vector3 position
            {
                get { return positionValue; }
                set { positionValue = value; }
            }
        }

        // A view of the system's emission settings: changes go to the system, as in Unity.
        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            // Particles emitted per second.
            public MinMaxCurve rate
            {
                get { return system.emissionRate; }
                set { system.emissionRate = value; }
            }
        }

        // A value that is a constant or picked between two constants.
        public struct MinMaxCurve
        {
            float min;
            float max;

            public MinMaxCurve(float constant)
            {
                min = constant;
                max = constant;
            }

            public float constantMin
            {
                get { return min; }
            }

            public float constantMax
            {
                get { return max; }
            }
        }
    }
}
