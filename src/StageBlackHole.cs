/*
 * A stage whose only tower is a black hole. Each Spawn call raises its level, up to the game's
 * maximum critical mass. BeginSpawnAnimation starts a big-bang and grow animation. The level is
 * saved as the single tower meta's Offset, which restore and income estimates read back.
 */
using UnityEngine;

public class StageBlackHole : Stage
{
	public TowerBlackHole BlackHole;
	public ParticleSystem BigBangParticles;
	
	public AudioSourceRandomizer Sound_BlackHoleOpen;
	
	public int Level
	{
		get
		{
			return BlackHole.Level;
		}
	}
	
	public bool IsBlackHole { get { return true; } }
	
	float spawnTime;
	
	public float TimeSinceSpawn
	{
		get
		{
			return Time.time - spawnTime;
		}
	}
	
	public void Start()
	{
		BlackHole.Stage = this;
		base.Start();
	}
	
	public void BeginSpawnAnimation(float delay = 0)
	{
		spawnTime = Time.time + delay;
		// Holds back planet spawning until 4 seconds after the animation starts.
		BlackHole.PreventSpawnFor(delay + 4);
	}
	
	public void LateUpdate()
	{
		// spawnTime stays 0 until BeginSpawnAnimation sets it, so nothing animates before then.
		if (spawnTime > 0)
		{
			BigBangParticles.gameObject.SetActive(TimeSinceSpawn < 2);
			if (BigBangParticles.gameObject.activeSelf)
			{
				float p = Mathf2.Unlerp(0, 2, TimeSinceSpawn);
				// True only on the frame where TimeSinceSpawn crosses zero, so the particles play
				// once.
				if (TimeSinceSpawn - Time.deltaTime < 0 && TimeSinceSpawn >= 0)
				{
					BigBangParticles.Play();
				}
				BigBangParticles.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 2, p);
				var meshRenderer = BigBangParticles.GetComponentInChildren<MeshRenderer>();
				meshRenderer.material.color = meshRenderer.material.color.SetA(Easing.PowerIn(1, 0, 2, p));
			}
			
			// The black hole grows in scale from 0.5 s to 6 s after spawn.
			BlackHole.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 2, Mathf2.Unlerp(0.5f, 6, TimeSinceSpawn));
		}
	}
	
	public override Tower Spawn(TowerType type = null, TowerSlot slot = null, bool force = false)
	{
		if (BlackHole.Level >= Game.GameStats.MaximumCriticalMass) {
			return null;
		}
		
		BlackHole.Level++;
		
		// Reaching level 1 is the first spawn: it registers the tower and plays the opening sound.
		if (BlackHole.Level == 1)
		{
			if (!Towers.Contains(BlackHole))
			{
				Towers.Add(BlackHole);
			}
			if (Sound_BlackHoleOpen != null)
			{
				Sound_BlackHoleOpen.Play();
			}
		}
		
		return BlackHole;
	}
	
	public override StageMeta GetMeta(StageMeta meta)
	{
		if (meta.Towers == null || meta.Towers.Length != 1)
		{
			meta.Towers = new StageMeta.TowerMeta[1];
		}
		// The integer level goes into the float Offset; RestoreMeta rounds it back.
		meta.Towers[0] = new StageMeta.TowerMeta() { Offset = this.Level, Type = BlackHole.Type };
		return meta;
	}
	
	public override void RestoreMeta(StageMeta meta)
	{
		BlackHole.Level = (meta.Towers == null || meta.Towers.Length == 0 ? 0 : Mathf.RoundToInt(meta.Towers[0].Offset));
		
		if (Towers.Count == 0 && BlackHole.Level > 0)
		{
			Towers.Add(BlackHole);
		}
		else if (BlackHole.Level == 0)
		{
			Towers.Remove(BlackHole);
		}
	}
	
	public override float GetAverageIncomePerShot(StageMeta.TowerMeta meta)
	{
		return meta.Offset * BlackHole.IncomePerLevel;
	}

	public override float EstimateAverageIncome(StageMeta meta)
	{
		if (meta.Towers == null || meta.Towers.Length == 0) {
			return 0;
		}
		var meta0 = meta.Towers[0];
		// At level 3 with an interval of 2, the income per second is 3 * IncomePerLevel / 2.
		return GetAverageIncomePerShot(meta0) / meta0.Interval;
	}
}
