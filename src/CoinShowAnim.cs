/*
 * Animates bonus coins in three timed phases. Each coin flies in to CoinShowPivot for 0.7 s,
 * wobbles there for 1.5 s while the glow quads and bonus text pulse, then flies off to
 * CoinEndPivot for 0.6 s and is destroyed. AddItem reparents the visual and records its start
 * pose, a random horizontal swing and an optional delay. Update rebuilds each coin's pose from its
 * elapsed time, and later phases override earlier ones through their weights. Stage makes each of
 * the four sounds play once. The glow quads and text are shared, so the last coin updated sets
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoinShowAnim : MonoBehaviour
{
	public Transform CoinShowPivot;
	public Transform CoinEndPivot;
	public Transform GlowQuad;
	public Transform Glow2Quad;
	public Transform TXT_Bonus;

	public AudioSourceRandomizer Sound_CoinFlyIn;
	public AudioSourceRandomizer Sound_CoinHit;
	public AudioSourceRandomizer Sound_CoinFlyOff;
	public AudioSourceRandomizer Sound_FlyOffEnd;

	/// <summary>
	/// Instance is a struct, so Update edits a copy and must write it back into the list.
	/// </summary>
	[Serializable]
	public struct Instance
	{
		public Transform Visuals;
		public TrailRenderer Trail;
		public Vector3 Swing;
		public Vector3 StartPosition;
		public float StartTime;
		public int Stage;
		public float TimeSinceStart { get { return Time.time - this.StartTime; } }
	}

	private List<Instance> instances = new List<Instance>();

	public void Update()
	{
		for (var i = 0; i < instances.Count; i++)
		{
			var itm = instances[i];

			var timeSinceStart = itm.TimeSinceStart;
			// Delayed coins are skipped until their StartTime arrives.
			if (timeSinceStart < 0)
				continue;


			var V_pos = itm.StartPosition;
			var V_rot = Quaternion.identity;
			Vector3 V_localScale = Vector3.one;
			float Glow1_size = 0f;
			float Glow2_size = 0f;
			float TXT_size = 0f;

			var localStartPos = itm.StartPosition - this.transform.position;
			// This is the start offset from this transform, projected onto its right/up plane.
			var out_dir = transform.right * Vector3.Dot(transform.right, localStartPos) + transform.up * Vector3.Dot(transform.up, localStartPos);

			
			var flyInEnd = 0.7f;
			// The unclamped phase time is negative before the phase and above 1 after it; at 0.35
			// s it is 0.5. Easings clamp it, while the sound checks use the raw value.
			var flyInTime = Mathf2.UnlerpUnclamped(0, flyInEnd, timeSinceStart);
			
			var bounceAmp = Easing.PowerOut(0, 1, 2, Easing.PowerIn(0, 1, 3, Mathf2.Unlerp(0, 1, flyInTime)));
			// The coin first swings sideways, then the swing blends toward the mirrored start
			// offset, and bounceAmp pulls the result onto the pivot.
			V_pos = Vector3.Lerp(
				V_pos + Vector3.Lerp(itm.Swing * Easing.PowerOut(0, 1, 3, Mathf2.Unlerp(0, 1, flyInTime)), -out_dir, Easing.PowerIn(0, 1, 3, Mathf2.Unlerp(0, 1, flyInTime))),
				CoinShowPivot.TransformPoint(0, 0, 0),
				bounceAmp);
			V_rot = Quaternion.Lerp(V_rot, CoinShowPivot.rotation, Easing.PowerOut(0, 1, 2, Mathf2.Unlerp(0.9f, 1.1f, flyInTime)));
			Glow1_size = Mathf.Lerp(Glow1_size, 1f, Mathf2.Unlerp(0, 0.6f, flyInTime));
			Glow1_size = Mathf.Lerp(Glow1_size, 2f, Mathf2.Unlerp(0.9f, 1.05f, flyInTime));

			
			var stickStart = flyInEnd;
			var stickDuration = 1.5f;
			var stickEnd = stickStart + stickDuration;
			// stickTime is 0 at 0.7 s and 1 at 2.2 s. Lerp clamps it, so it has no effect during
			// fly-in.
			var stickTime = Mathf2.UnlerpUnclamped(stickStart, stickEnd, timeSinceStart);

			V_pos = Vector3.Lerp(V_pos, CoinShowPivot.position, stickTime);
			V_rot = Quaternion.Lerp(V_rot, CoinShowPivot.rotation, stickTime);


			// Before this phase, Clamp01 makes t1 zero and so the wobble amplitude is zero. The
			// power 0.125 makes t1 race early, so the wobble slows as fadeFactor brings it to zero
			// at stickTime 1.
			if (stickTime < 1f)
			{				
				var t1 = 200 * (1 - Mathf.Pow(1 - Mathf.Clamp01(stickTime), 0.125f));
				var ampFactor = Mathf.Pow(Mathf.Abs(Mathf.Sin(t1)), 0.3f);
				// The wobble axis jumps to a new angle after every half period of sin(t1).
				var handleTurn = Mathf.Floor(t1 / Mathf.PI);
				var radZ = (handleTurn * 3.14f * 0.9f + 1.5f + stickTime * 5);
				var fadeFactor = Mathf.Pow(Mathf2.Unlerp(1, 0, Mathf.Max(0, stickTime)), 1.3f);
				var axis = Mathf.Sin(radZ) * CoinShowPivot.right + Mathf.Cos(radZ) * CoinShowPivot.up;
				var turnRad = 0.5f * ampFactor * fadeFactor;
				V_rot = Quaternion.AngleAxis(turnRad * Mathf.Rad2Deg, axis) * V_rot;
				V_pos += 0.4f * (2f * CoinShowPivot.forward * Mathf.Sin(turnRad) + CoinShowPivot.TransformDirection(new Vector3(Mathf.Cos(radZ), -Mathf.Sin(radZ), 0f)) * (1 - Mathf.Cos(turnRad)));
			}

			Glow1_size = Easing.PowerOut(Glow1_size, 1.5f, 2, Mathf2.Unlerp(0, 1, stickTime));
			Glow2_size = Easing.PowerOut(Glow2_size, 1f, 1, Mathf2.Unlerp(0.2f, 0.6f, stickTime));
			Glow2_size = Easing.PowerOut(Glow2_size, 0f, 1, Mathf2.Unlerp(0.6f, 1f, stickTime));
			TXT_size = Easing.BubbleEase(TXT_size, 1, 0.3f, 6, Mathf2.Unlerp(0f, 1f, stickTime));

			var flyOutStart = stickEnd;
			var flyOutDuration = 0.6f;
			var flyOutEnd = flyOutStart + flyOutDuration;
			// flyOutTime is 0 at 2.2 s and 1 at 2.8 s, which is when the coin is removed.
			var flyOutTime = Mathf2.UnlerpUnclamped(flyOutStart, flyOutEnd, timeSinceStart);

			V_pos = Vector3.Lerp(V_pos,
				CoinEndPivot.position + CoinEndPivot.up * Easing.PowerOut(-6f, 0f, 2, Mathf2.Unlerp(0f, 1f, flyOutTime)),
				Easing.PowerIn(0, 1, 4, Easing.PowerOut(0, 1, 3, Mathf2.Unlerp(0, 1, flyOutTime))));
			V_rot = Quaternion.Lerp(V_rot, CoinEndPivot.rotation, flyOutTime);

			Glow1_size = Easing.PowerIn(Glow1_size, 0, 2, Mathf2.Unlerp(0, 0.3f, flyOutTime));
			// The text starts shrinking 0.18 s (0.3 of 0.6 s) before fly-out begins.
			TXT_size = Easing.PowerIn(TXT_size, 0, 4, Mathf2.Unlerp(-0.3f, 0, flyOutTime));




			itm.Visuals.position = V_pos;
			itm.Visuals.rotation = V_rot;
			itm.Visuals.localScale = V_localScale;
			GlowQuad.localScale = Vector3.one * Glow1_size;
			GlowQuad.gameObject.SetActive(Glow1_size > 0);
			Glow2Quad.localScale = Vector3.one * Glow2_size;
			Glow2Quad.localRotation = Quaternion.AngleAxis(Mathf.Pow(Mathf.Max(0, stickTime), 0.5f) * 60f, Vector3.forward);
			Glow2Quad.gameObject.SetActive(Glow2_size > 0);
			TXT_Bonus.localScale = Vector3.one * TXT_size;
			TXT_Bonus.gameObject.SetActive(TXT_size > 0);

			// The glow sits 5% beyond the coin along the line from this transform's origin.
			GlowQuad.position = Vector3.LerpUnclamped(this.transform.position, V_pos, 1.05f);

			// The trail leads the coin by up to 10% of its offset, ramping in as flyInTime goes
			// from -0.1 to 0.1.
			itm.Trail.transform.position = Vector3.LerpUnclamped(this.transform.position, V_pos, Mathf.Lerp(1.0f, 1.1f, Mathf2.Unlerp(-0.1f, 0.1f, flyInTime)));


			if (itm.Stage == 0 && flyInTime > 0)
			{
				itm.Stage++;
				if (Sound_CoinFlyIn != null) Sound_CoinFlyIn.Play();
			}
			// The hit sound fires at stickTime -0.1, which is 0.15 s before the stick phase, at
			// 0.55 s.
			if (itm.Stage == 1 && stickTime > -0.1f)
			{
				itm.Stage++;
				if (Sound_CoinHit != null) Sound_CoinHit.Play();
			}
			if (itm.Stage == 2 && flyOutTime > 0)
			{
				itm.Stage++;
				if (Sound_CoinFlyOff != null) Sound_CoinFlyOff.Play();
			}
			// The end sound fires at 90% of fly-out, 2.74 s after start.
			if (itm.Stage == 3 && flyOutTime > 0.9f)
			{
				itm.Stage++;
				if (Sound_FlyOffEnd != null) Sound_FlyOffEnd.Play();
			}





			if (flyOutTime >= 1)
			{
				Destroy(itm.Visuals.gameObject);
				// Decrementing i keeps the next coin from being skipped after the removal.
				instances.RemoveAt(i--);
			}
			else
				instances[i] = itm;
		}
	}

	public void AddItem(Transform visuals, float delay = 0)
	{
		visuals.transform.SetParent(this.transform, true);
		instances.Add(new Instance() {
			Visuals = visuals,
			Trail = visuals.GetComponentInChildren<TrailRenderer>(),
			StartPosition = visuals.position,
			StartTime = Time.time + delay,
			Swing = new Vector3(UnityEngine.Random.value * 2 - 1, 0, UnityEngine.Random.value * 2 - 1).normalized * 1.5f,
		});

		// 2.8 s equals the combined length of the three phases, 0.7+1.5+0.6.
		Scene.Instance.TimeQuality.Require(0.0f, 2.8f);
	}
}
