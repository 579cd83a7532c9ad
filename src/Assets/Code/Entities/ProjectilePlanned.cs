/*
 * A projectile that flies to EndPosition over Duration. On arrival it shakes the camera, plays hit
 * effects, gives the planned grunt a zero-damage hit and removes itself. Its forward progress is
 * lerp raised to ForwardPow, so it lingers near the start and rushes in at the end. Swing offsets
 * are added on top of that path.
 */
using UnityEngine;

public class ProjectilePlanned : Projectile
{

	public Vector3 SwingEarly;

	[HideInInspector]
	public float StartTime;

	[HideInInspector]
	public Vector3 EndPosition;

	[HideInInspector]
	public Vector3 Swing;

	[HideInInspector]
	public SpawnerPlanned.Plan.Item Plan;

	[HideInInspector]
	public float Duration = 1.0f;

	public float ForwardPow = 6.0f;

	public AudioSourceRandomizer HitAudio;

	public ParticleSystem HitParticles;

	public float TimeSinceStart {
		get {
			return Time.time - StartTime;
		}
	}

	public void Start ()
	{
		StartTime = Time.time;
	}

	public void OnDisable ()
	{
		if (StartTime > 0) {
			Destroy (gameObject);
		}
	}
	
	public void Update ()
	{
		var timeSinceStart = TimeSinceStart;
		if (timeSinceStart >= Duration) {
			var stage = GetComponentInParent<Stage> ();
			var camera = stage.Camera.GetComponent<CameraGame> ();
			camera.Shake (0.02f, 0.1f);

			if (HitAudio != null) {
				HitAudio.Play (transform.position);
			}
			if (HitParticles != null) {
				HitParticles.transform.position = transform.position;
				HitParticles.Emit (30);
			}

			if (Plan.Grunt != null) {
				// A zero amount still runs Damage, so the grunt can react to the hit without
				// losing health.
				Plan.Grunt.Damage (Source, 0);
			}
			Destroy (gameObject);
		} else {
			var lastTime = timeSinceStart - Time.deltaTime;
			var lerp = timeSinceStart / Duration;
			var lastLerp = Mathf.Clamp01 (lastTime / Duration);

			var swingLerp = GetSwingLerp (lastLerp, Swing, SwingEarly);
			var swingThisLerp = GetSwingLerp (lerp, Swing, SwingEarly);

			var lastForwardLerp = GetForwardLerp (lastLerp);
			var forwardLerp = GetForwardLerp (lerp);

			var rigid = transform;
			var pos = EndPosition;

			// No start point is stored. Removing last frame's swing and dividing by one minus last
			// frame's forward lerp recovers the start from the current position. lastLerp stays
			// below 1 in this branch, so the divisor is never zero.
			var endPos = rigid.position - swingLerp;
			var endForward = pos + (endPos - pos) / (1.0f - lastForwardLerp);
			var forwardPos = pos + (endForward - pos) * (1.0f - forwardLerp);

			rigid.position = forwardPos + swingThisLerp;
			// Aiming at forwardPos plus the offset from the start keeps the projectile facing
			// along its travel.
			rigid.LookAt (forwardPos * 2 - endForward);
		}
	}

	static Vector3 GetSwingLerp (float lerp, Vector3 swing, Vector3 swingEarly)
	{
		const float swingInDuration = 0.3f;
		var lerpSwing = Mathf2.Unlerp (swingInDuration, 1, lerp);
		return swing * (3 * Mathf.Sin (Mathf.Pow (lerpSwing, 3) * 3.14f * 2.0f) * Mathf.Pow (0.1f, lerpSwing))
			+ swingEarly * (2 * Easing.PowerInOut (0, 1, 2, Mathf2.Unlerp (0, 0.5f, lerp)) * (1 - lerp));
	}

	public float PredictTime (float distance)
	{
		// This inverts the forward curve: with ForwardPow 6, a distance of 10 and Speed 60, it
		// gives 1 s.
		return Mathf.Pow (distance * ForwardPow / Speed, 1 / ForwardPow);
	}

	float GetForwardLerp (float lerp)
	{
		return Mathf.Pow (lerp, ForwardPow);
	}

}
