// Stand-in for Unity's ParticleCollisionEvent (engine stand-in): where a particle hit something.
namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
    }
}
