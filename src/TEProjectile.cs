/*
 * Emits bullets at a fixed Interval from each fire point, or from itself when there are none. It
 * fires for Duration seconds after a trigger, or continuously when Duration is zero. Update counts
 * the intervals elapsed and emits bullets for every index after oBullet. Each bullet is stamped
 * with its exact scheduled time and sent to the batch and the particle system.
 */
using UnityEngine;

public class TEProjectile : TEffect
{
	public Transform[] FirePoints;
	public BulletBatch BulletBatch;
	public ParticleSystem BulletParticles;
	public float Duration = .6f;
	public float Interval = .1f;
	public float Speed = 20;
	public float Size = .15f;
	float triggerTime = -1000;
	int oBullet = -1;

	const float InvalidTriggerTime = -1000;

	public float TimeSinceTrigger { get { return Time.time - triggerTime; } }
	public bool IsTriggered { get { return triggerTime != InvalidTriggerTime; } }

	public override void Trigger(float time)
	{
		if(Duration > 0)
		{
			if(Mathf.Abs(triggerTime - time) >= .5f) oBullet = -1;
			triggerTime = time;
		}
		base.Trigger(time);
	}

    public void Update()
	{
		// The trigger is cleared only a full frame past Duration, so the last bullet still gets
		// emitted.
		if(IsTriggered && Duration > 0 && (TimeSinceTrigger - Time.deltaTime) > Duration) triggerTime = InvalidTriggerTime;

		if(IsTriggered || Duration == 0)
		{
			int b;
			if(Duration > 0)
			{
				var t = Mathf.Min(Duration, TimeSinceTrigger);
				b = Mathf.FloorToInt(t / Interval);
			}
			else
			{
				// In continuous mode the first frame starts the clock, shifted by TriggerOffset.
				if(triggerTime == InvalidTriggerTime) triggerTime = Time.time + TriggerOffset;
				var t = TimeSinceTrigger;
				b = Mathf.FloorToInt(t / Interval);
			}
			// Catch-up is capped: after a long frame at most two intervals' bullets are emitted.
			if(oBullet < b-2) oBullet = b-2;
			if(oBullet != b && ShootAudio != null) ShootAudio.Play(transform.position);

			for(int i = oBullet + 1; i <= b; i++)
			{
				var t = triggerTime + i * Interval;
				if(FirePoints.Length == 0) AddItem(transform.position, transform.forward * Speed, Size, t);
				else for(int j = 0; j < FirePoints.Length; j++)
				{
					AddItem(FirePoints[j].position, FirePoints[j].forward * Speed, Size, t);
				}
			}
			oBullet = b;
		}
	}

	void AddItem(Vector3 position, Vector3 velocity, float size, float time)
	{
		if(BulletBatch != null) BulletBatch.AddItem(position, velocity, size, time);

		if(BulletParticles != null)
		BulletParticles.Emit(position, velocity, size, .5f, Color.white);
	}
}
