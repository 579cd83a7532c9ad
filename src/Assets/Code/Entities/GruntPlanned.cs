/*
 * An enemy run by a plan, whose death is animated rather than immediate. Die records the death
 * time and notifies the stage but does not destroy the grunt. Update then pulls the body toward
 * the stage sphere's centre, spinning and stretching it. When it reaches the surface it splashes
 * and is destroyed. A shake offset after hits or death is layered over the position.
 */
using UnityEngine;

public class GruntPlanned : Grunt
{

	public SpawnerPlanned.Plan Plan;
	public AudioSourceRandomizer DeathSound;

	public Vector3 Knock;

	public Transform SplashPrefab;
	public AudioSourceRandomizer Sound_Splash;

	float deathTime, hitTime;

	public bool IsDead {
		get {
			return deathTime != 0;
		}
	}

	public float TimeSinceDeath {
		get {
			return Time.time - deathTime;
		}
	}

	public float TimeSinceHit {
		get {
			return Time.time - hitTime;
		}
	}

	public override void Update ()
	{
		// Last frame's shake is removed before movement and this frame's shake is added after it,
		// so shake never builds up in the real position.
		transform.localPosition -= GetShake (Time.time - Time.deltaTime);

		if (IsDead) {
			var timeSinceDeath = TimeSinceDeath;
			if (Stage.SphereArea != null) {
				var sphere = Stage.SphereArea;
				var localPos = sphere.InverseTransformPoint (transform.position);
				// The pull grows with the cube of time since death; at 1 s it moves 0.2 units per
				// frame at 60 fps.
				localPos -= localPos.normalized * 0.2f * (timeSinceDeath * timeSinceDeath * timeSinceDeath) * Time.deltaTime * 60;
				transform.position = sphere.TransformPoint (localPos);
				transform.Rotate (Vector3.right, Time.deltaTime * -200 * timeSinceDeath * timeSinceDeath, Space.Self);
				transform.localScale = new Vector3 (1, 1, Mathf2.Unlerp (18, 24, localPos.magnitude));
				// 420.25 is 20.5 squared, the radius at which the body is snapped to the surface.
				if (localPos.sqrMagnitude <= 420.25f) {
					transform.position = Stage.SphereArea.TransformPoint (localPos.normalized * 20.5f);
					if (Sound_Splash != null) {
						Sound_Splash.Play (transform.position);
					}
					if (SplashPrefab != null) {
						var splash = SplashPrefab.Instantiate (Stage.World);
						splash.transform.position = transform.position;
						Destroy (splash.gameObject, 1.5f);
					}
					Destroy ();
				}
			} else {
				Destroy ();
			}
		}

		transform.localPosition += GetShake (Time.time);

		base.Update ();
	}

	public Vector3 GetLocalOffset (float time)
	{
		return GetShake (time) + Knock;
	}

	Vector3 GetShake (float time)
	{
		// Hit shake starts at 0.7 and fades over 0.5 s; death shake starts at 1 and fades over 0.8
		// s.
		var strength = IsDead ? Mathf2.Unlerp (0.8f, 0, time - deathTime) : Mathf2.Unlerp (0.5f, 0, time - hitTime) * 0.7f;
		if (strength == 0)
			return Vector3.zero;
		return new Vector3 (Mathf.Sin (time * 60) * 0.1f, Mathf.Sin (time * 70) * 0.1f, Mathf.Sin (time * 80) * 0.1f) * strength;
	}

	public override void Damage (Tower killer, float amount)
	{
		hitTime = Time.time;
		base.Damage (killer, amount);
	}

	public override void Die (Tower killer)
	{
		if (DeathSound != null) {
			DeathSound.Play (transform.position);
		}
		Stage.Camera.Shake (0.05f, 0.3f);
		deathTime = Time.time;
		var anim = GetComponentInChildren<Animation> ();
		if (anim != null) {
			anim.Stop ();
		}
		Stage.NotifyDeath (killer, this);
			
	}

	public override Vector3 GetPositionIn (float dtime)
	{
		return transform.position + Vector3.back * dtime * Speed;
	}

}
