/*
 * Animates a TowerBox dropping into its TowerSlot. Initialise unbinds the box, locks the slot and
 * starts the Fall clip. Update then slides the box down a diagonal over Duration seconds, and
 * phase steps 0→3 so the Land clip, slam notification and particle shut-offs each fire once and in
 * order. When Duration elapses, OnDestroy rebinds the box to the unlocked slot at its local origin
 * and clears Box, so the rebinding and further movement happen only once.
 */
using UnityEngine;
using Rnd = UnityEngine.Random;

public class BoxDropIn : MonoBehaviour
{
	public ParticleSystem FlameParticles;
	public ParticleSystem SmokeParticles;

	public AudioSourceRandomizer Sound_Fall;
	public AudioSourceRandomizer Sound_Land;

	private int phase;
	private float startTime;
	[HideInInspector]
	public TowerSlot Slot;
	[HideInInspector]
	public TowerBox Box;

	private float Duration = 0.5f;

	public float TimeSinceStart { get { return Time.time - startTime; } }

	public void Initialise(TowerSlot slot)
	{
		this.Slot = slot;
		this.Box = this.Slot.Tower as TowerBox;
		this.Slot.Unbind(Box);
		this.Slot.Lock();

		this.phase = 0;
		this.startTime = Time.time;

		this.transform.localRotation = Box.transform.localRotation;
		Update();

		var anim = this.Box.GetComponentInChildren<Animation>();
		anim.clip = anim.GetClip("Fall");
		anim.Play();

		if (Sound_Fall != null) Sound_Fall.Play(transform.position);
	}


	public void Update()
	{
		// fallTime equals landTime and deathTime equals Duration. With Duration 0.5, phases 1 and
		// 2 both trigger at 0.47 s, and phase 3 triggers on the same frame as the end check.
		var fallTime = Duration - 0.03f;
		var landTime = Duration - 0.03f;
		var deathTime = Duration;

		if (Box != null)
		{
			// The offset along this object's (0.3,1,0) direction scales from 24 to 0 over
			// Duration, so the box starts 24 units out and lands exactly on the slot.
			Box.transform.position = Slot.transform.position + transform.TransformDirection(new Vector3(0.3f, 1f, 0)) * Easing.PowerIn(24, 0, 1, Mathf2.Unlerp(0, Duration, TimeSinceStart)) + Vector3.zero;
			this.transform.position = Box.transform.position;

			if (TimeSinceStart >= fallTime && phase == 0)
			{
				phase = 1;
				var anim = this.Box.GetComponentInChildren<Animation>();
				anim.clip = anim.GetClip("Land");
				anim.Play();
				// NotifySlam receives true when this component has no landing sound assigned.
				Slot.NotifySlam(Sound_Land == null);
				if (Sound_Land != null) Sound_Land.Play(transform.position);
			}
			if (TimeSinceStart >= landTime && phase == 1)
			{
				phase = 2;
				var e = FlameParticles.emission;
				e.enabled = false;
			}
			if (TimeSinceStart >= deathTime && phase == 2)
			{
				phase = 3;
				var e = SmokeParticles.emission;
				e.enabled = false;
			}
			if (TimeSinceStart >= Duration)
			{
				// Calling OnDestroy here reattaches the box at once rather than after the 0.5 s
				// delay. Clearing Box makes the later real OnDestroy and every further Update do
				// nothing.
				OnDestroy();
				Destroy(gameObject, 0.5f);
			}
		}
	}

	/// <summary>
	/// If the object is disabled mid-drop while a slot is assigned, it is destroyed, and its
	/// OnDestroy still rebinds the box.
	/// </summary>
	public void OnDisable()
	{
		if (Slot != null)
		{
			Destroy(gameObject);
		}
	}

	public void OnDestroy()
	{
		if (Box != null)
		{
			var anim = this.Box.GetComponentInChildren<Animation>();
			if (anim != null) anim.clip = anim.GetClip("Land");

			Slot.Unlock();
			Slot.Bind(Box, true);
			Box.transform.localPosition = Vector3.zero;
			Box = null;
		}
	}
}
