/*
 * Drops a set of asteroids onto points along the stage path and pays out a bonus as they land.
 * Initialise creates the instances with staggered impact times, reports the whole bonus through
 * Game.NotifyBioMassIncome, and runs Update once so the visuals are placed before the first frame.
 * Each Update places every asteroid from its signed time to impact. On the landing frame it fires
 * effects and stage income, and it destroys the asteroid half a second later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rnd = UnityEngine.Random;

public class AsteroidBonus : MonoBehaviour
{
	[HideInInspector]
	public int BonusAmount;
	[HideInInspector]
	public Stage Stage;

	public Transform AsteroidPrefab;
	public int AsteroidCount = 5;

	public ParticleSystem HitParticles;

	public AudioSourceRandomizer Sound_Invoke;
	public AudioSourceRandomizer Sound_Pound;

	[HideInInspector]
	private List<Instance> instances = new List<Instance>();

	public Game Game
	{
		get { return Stage.Game; }
	}


	[ContextMenu("Test")]
	public void TestInit()
	{
		this.Initialise(Scene.Instance.Game.Stage);
	}


	public void Initialise(Stage stage)
	{
		this.Stage = stage;
		for (var i = 0; i < AsteroidCount; i++)
		{
			var grd = UnityExt.Instantiate(AsteroidPrefab, transform);

			// Slot i sits at (N-i-1)/(N+1) of the path with random jitter up to two slots wide, so
			// earlier asteroids land further along. With N=5, i=0 gets 0.67–1.0 and i=4 gets
			// 0–0.33 of the range from 4 to Length-4. Impacts follow 0.8 s after Initialise, then
			// every 0.25 s with up to 0.1 s of jitter.
			this.instances.Add(new Instance() {
				Visuals = grd,
				PathPosition = Mathf.Lerp(4, this.Stage.Path.Length - 4, ((AsteroidCount - i - 1) + Rnd.value * 2) / ((AsteroidCount - 1) + 2)),
				HitTime = Time.time + 0.8f + i * 0.25f + Rnd.Range(0f, 0.1f),
			});
		}

		// This is the estimated average base income times the production factor times 10, rounded
		// to an int.
		BonusAmount = Mathf.RoundToInt(Game.EstimateAverageBaseIncome() * Game.ProductionFactor * 5 * 2);
		Game.NotifyBioMassIncome(BonusAmount);
		Update();

		if (Sound_Invoke != null) Sound_Invoke.Play();
	}


	[Serializable]
	public class Instance
	{
		public Transform Visuals;
		public float PathPosition;
		public float HitTime;

		public float TimeSinceHit { get { return Time.time - HitTime; } }
	}

	public void Update()
	{
		for (var i = 0; i < instances.Count; i++)
		{
			var itm = instances[i];
			var t = itm.TimeSinceHit;

			var pos = this.Stage.Path.GetPositionAt(itm.PathPosition);
			// Before impact t is negative, so the asteroid hangs back along (5,15,3); at t=-0.8 it
			// is offset by (4,12,2.4). After impact it keeps moving along the same line.
			itm.Visuals.position = pos + new Vector3(5, 15, 3) * -t;


			if (t >= 0)
			{
				// This is true only on the first frame where t crosses zero, so the effects and
				// income fire once per asteroid.
				if (t >= 0 && t - Time.deltaTime < 0)
				{
					HitParticles.Emit(new ParticleSystem.EmitParams() { position = pos }, 1);
					foreach (var ps in itm.Visuals.GetComponentsInChildren<ParticleSystem>())
					{
						var e = ps.emission;
						e.enabled = false;
					}
					// Integer division gives each landing an equal truncated share, so a bonus of
					// 103 over 5 asteroids pays 20 per hit.
					this.Stage.NotifyIncome(BonusAmount / AsteroidCount, pos);
					for (var j = 0; j < 3; j++)
					{
						this.Stage.NotifyDeath(pos + Vector3.up * 0.3f + Vector3.Scale(Rnd.insideUnitSphere, new Vector3(0.5f, 0f, 0.5f)));
					}
					this.Stage.Camera.Shake(0.08f, 0.3f);

					if (Sound_Pound != null) Sound_Pound.Play();
				}

				if (t > 0.5f)
				{
					Destroy(itm.Visuals.gameObject);
					itm.Visuals = null;

					// Decrementing i keeps the loop from skipping the element that shifts into
					// this slot.
					instances.RemoveAt(i--);
				}
			}
		}
	}
}
