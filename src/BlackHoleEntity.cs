/*
 * Pulls an object into a TowerBlackHole. Each frame it eases the object's distance in the hole's
 * local XY plane toward a ring of radius MinDist, swirls it around the hole's axis, sinks it along
 * local Z and shrinks it. When the remaining distance reaches zero it destroys itself and calls
 * BlackHole.NotifyDeath. Start runs Update once so the first rendered frame already has the
 * pulled-in pose.
 */
using UnityEngine;

public class BlackHoleEntity : MonoBehaviour
{
	public TowerBlackHole BlackHole;
	public float FallSpeed = 5;
	public float FallPower = 0.5f;
	private bool hasPlayedSuckSound;

	public void Start()
	{
		Update();
	}


	private const float MinDist = 0.3f;

	public void Update()
	{
		var localPos = BlackHole.transform.InverseTransformPoint(transform.position);
		var pos = localPos.XY();
		// Distance is measured from the MinDist ring, so the object is finished 0.3 units from the
		// centre rather than at it.
		var dist = pos.magnitude - MinDist;

		dist = Easing.PowerEase(dist, 0, FallPower, FallSpeed * Time.deltaTime);

		var origDist = Mathf.Pow(dist, 1 / FallPower) / FallSpeed;


		var angle = Mathf.Atan2(pos.x, pos.y);
		// The object orbits at a third of the hole's TurnSpeed, converted from degrees to radians.
		angle += BlackHole.TurnSpeed * Time.deltaTime * Mathf.Deg2Rad / 3;
		pos = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * (dist + MinDist);

		transform.position = BlackHole.transform.TransformPoint(pos.Z(Easing.PowerIn(-0.2f, 0.1f, 5, Mathf2.Unlerp(MinDist, 0, origDist))));
		transform.LookAt(BlackHole.transform.TransformPoint(new Vector3(0, 0, 0.4f)));

		var scale = Easing.PowerInOut(0, 1, 2, Mathf2.Unlerp(0.9f, 0.15f, origDist)) * Easing.PowerIn(1, 0.1f, 4, Mathf2.Unlerp(MinDist, 0, origDist));
		var dforward = 1 / Easing.PowerIn(1f, 0.5f, 2, Mathf2.Unlerp(0.4f, 0f, origDist));
		transform.localScale = new Vector3(1, 1, dforward) * scale;

		// The flag makes the consume sound play once per entity.
		if (origDist < MinDist && !hasPlayedSuckSound)
		{
			hasPlayedSuckSound = true;
			if (BlackHole.Sound_PlanetConsume != null) BlackHole.Sound_PlanetConsume.Play();
		}

		if (dist <= 0)
		{
			// Destroy only takes effect at the end of the frame, so NotifyDeath still receives a
			// live object.
			Destroy(gameObject);
			BlackHole.NotifyDeath(this);
		}
	}
}
