/*
 * Turns collisions of the particle system on this GameObject into hit effects. For each reported
 * collision it moves HitParticles to the intersection, emits five particles there, and adds a
 * decal at that point.
 */
using UnityEngine;

public class BulletHit : MonoBehaviour
{
	private ParticleCollisionEvent[] collisionEvents;
	private ParticleSystem particles;
	public ParticleSystem HitParticles;
	public BulletDecal Decals;

	public void Awake()
	{
		this.particles = this.GetComponent<ParticleSystem>();
	}

	public void OnParticleCollision(GameObject other)
	{
		var colCount = particles.GetSafeCollisionEventSize();
		// The event buffer is reused across calls and replaced only when it is too small for this
		// collision's events.
		if (collisionEvents == null || collisionEvents.Length < colCount)
			collisionEvents = new ParticleCollisionEvent[colCount];
		var eCount = particles.GetCollisionEvents(other, collisionEvents);
		for (var i = 0; i < eCount; i++)
		{
			var point = collisionEvents[i].intersection;
			if (HitParticles != null)
			{
				this.HitParticles.transform.position = point;
				this.HitParticles.Emit(5);
			}
			if (Decals != null)
			{
				Decals.AddItem(point);
			}
		}
	}
}
