/*
 * Fires a Count.X by Count.Y grid of shots across a Size rectangle, one row every RowInterval
 * seconds after a trigger. Each frame Update emits every row that has come due since the rows
 * counted by oldR. Each point goes to the particle system and the bullet batch, and the shoot
 * sound plays once per row.
 */
using UnityEngine;

public class TEBarrel6x6 : TEffect
{
	public Vector2 Size = Vector2.one;
	public Point2 Count = new Point2(6, 6);
	public ParticleSystem Particles;
	public BulletBatch Bullets;
	public float BulletSpeed = 20;
	public float BulletSize = .1f;
	public float RowInterval = .1f;
	float triggerTime;
	int oldR;

	public float TimeSinceTrigger { get { return Time.time - triggerTime; } }
	public bool IsTriggered { get { return triggerTime > 0; } }

	public override void Trigger(float time)
	{
		if(time < 0) time = Time.time;
		// A trigger more than 0.5 s from the previous one restarts the row count; a nearer one
		// keeps the rows already fired.
		if(Mathf.Abs(triggerTime - time) > .5f) oldR = 0;
		triggerTime = time;
		base.Trigger(time);
	}

	public void Update()
	{
		if(IsTriggered)
		{
			// Example: with RowInterval 0.1, at 0.25 s after the trigger ceil(2.5) = 3 rows are
			// due.
			var r = Mathf.Clamp( Mathf.CeilToInt(TimeSinceTrigger / RowInterval), 0, Count.Y);
			for(int i = oldR; i < r; i++)
			{
				for(int j = 0; j < Count.X; j++)
				{
					var p = GetLocalPosition(new Point2(j, i));
					if(Particles != null)
					{
						Particles.transform.position = transform.TransformPoint(p);
						Particles.transform.rotation = transform.rotation;
						Particles.Emit(1);
					}

					if(Bullets != null)
					{
						// Each bullet carries its row's scheduled time, not the frame time.
						Bullets.AddItem(transform.TransformPoint(p), transform.forward * BulletSpeed, BulletSize, triggerTime + i * RowInterval);
					}
				}
				if(ShootAudio != null)  ShootAudio.Play(transform.position);
			}
			oldR = r;
		}
	}

	/// <summary>
	/// Normalises the grid to [-0.5, 0.5] times Size, with row 0 at the top.
	/// </summary>
	Vector3 GetLocalPosition(Point2 item)
	{
		var p = new Vector3(item.X, item.Y, 0);
		if(Count.X > 1) p.x /= Count.X-1;
		if(Count.Y > 1) p.y /= Count.Y-1;
		p.x = (p.x - .5f) * Size.x;
		p.y = -(p.y - .5f) * Size.y;
		return p;
	}

	public void OnDrawGizmosSelected()
	{
		using(new GizmosExt.GizmosMatrix(transform.localToWorldMatrix))
			for(int i = 0; i < Count.Y; i++)
				for(int j = 0; j < Count.X; j++)
				{
					var p = GetLocalPosition(new Point2(j, i));
					Gizmos.DrawWireSphere(p, .02f);
				}
	}
}
