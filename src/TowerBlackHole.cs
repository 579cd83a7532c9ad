/*
 * Animates the black hole's swirling planes and level rings, and spawns a planet near it each
 * Interval seconds. When a planet dies, it pays IncomePerLevel times Level times the production
 * factor at the planet's position. GetMeta and RestoreMeta throw; the stage saves the level
 * instead.
 */
using System;
using UnityEngine;

public class TowerBlackHole : Tower
{
	public BlackHoleEntity[] PlanetPrefabs;
	public MeshRenderer[] Planes;
	public Transform[] LevelVisuals;
	public Color[] PlaneColours;
	public float TurnSpeed = 30;
	public int Level;
	
	public float IncomePerLevel = 393206;
	
	float lastSpawnTime = 0;
	public float TimeSinceSpawn
	{
		get
		{
			return Time.time - lastSpawnTime;
		}
	}
	
	public AudioSourceRandomizer Sound_PlanetConsume;
	public AudioSourceRandomizer Sound_PlanetPop;
	
	public void PreventSpawnFor(float duration)
	{
		// Lets TimeSinceSpawn reach Interval exactly duration seconds from now: with Interval 3
		// and duration 4, lastSpawnTime = now + 1.
		lastSpawnTime = Time.time + duration - Interval;
	}
	
	public void SpawnPlanet()
	{
		SpawnPlanet(Vector2.zero);
	}
	
	public void SpawnPlanet(Vector2 pos)
	{
		if (Stage == null) {
			return;
		}
		if (Time.time < lastSpawnTime) {
			return;
		}
		
		BlackHoleEntity prefab = PlanetPrefabs.SelectRandom();
		BlackHoleEntity planet = UnityExt.Instantiate(prefab, Stage.World, true, false);
		planet.BlackHole = this;
		// Zero picks a random point on a 3.5-unit circle; a point with y above 0.3 is stretched
		// upward, so y 0.5 becomes 0.5*1.2 = 0.6.
		if (pos == Vector2.zero)
		{
			pos = UnityEngine.Random.insideUnitCircle.normalized * 3.5f;
			if (pos.y > 0.3f)
			{
				pos.y *= .7f + pos.y;
			}
		}
		planet.transform.position = transform.TransformPoint(pos);
		
		lastSpawnTime = Time.time;
	}
	
	public void Update()
	{
		if (Stage == null) {
			return;
		}
		
		for (int i = 0; i < Planes.Length; i++)
		{
			var plane = Planes[i];
			var pTr = plane.transform;
			// Each plane runs a 3-second cycle offset by its index: it shrinks from scale 18 to 6,
			// fading in over the first half and out over the second.
			var t = (Time.time / 3 + (float)i / Planes.Length) % 1;
			pTr.localScale = Vector3.one * Easing.PowerOut(18, 6, 3, t);
			pTr.localRotation = Quaternion.AngleAxis(Time.time * TurnSpeed + i * 360 / Planes.Length, Vector3.forward);
			var col = plane.material.color;
			col.a = Easing.PowerInOut(0, 1, 2, Mathf2.Unlerp(0, 0.5f, t)) * Easing.PowerInOut(1, 0, 2, Mathf2.Unlerp(0.5f, 1, t));
			var mat = plane.material;
			mat.color = col;
			mat.SetColor("_Color1", Color.Lerp(PlaneColours[0], PlaneColours[1], 0.5f + 0.5f * Mathf.Sin(i * 4 + Time.time * 0.6f)));
			mat.SetColor("_Color2", Color.Lerp(PlaneColours[1], PlaneColours[2], 0.5f + 0.5f * Mathf.Sin(i * 4 + Time.time * 1.0f)));
			mat.SetColor("_Color3", Color.Lerp(PlaneColours[2], PlaneColours[0], 0.5f + 0.5f * Mathf.Sin(i * 4 + Time.time * 0.2f)));
		}
		
		for (int i = 0; i < LevelVisuals.Length; i++)
		{
			Transform tr = LevelVisuals[i];
			if (tr != null)
			{
				// Visual i shows from level i+2 upward, so level 1 shows none.
				tr.gameObject.SetActive(Level > i + 1);
				if (tr.gameObject.activeInHierarchy)
				{
					tr.localRotation *= Quaternion.AngleAxis(Time.deltaTime * 60, Vector3.forward);
				}
			}
		}
		
		if (TimeSinceSpawn >= Interval)
		{
			SpawnPlanet();
		}
	}
	
	public override StageMeta.TowerMeta GetMeta()
	{
		throw new Exception("Illegal call to TowerBlackHole.GetMeta()");
	}
	
	public override void RestoreMeta(StageMeta.TowerMeta tmeta)
	{
		throw new Exception("Illegal call to TowerBlackHole.RestoreMeta()");
	}
	
	public void NotifyDeath(BlackHoleEntity entity)
	{
		Vector3 pos = transform.InverseTransformPoint(entity.transform.position);
		// Clearing local z moves the planet's position onto the black hole's plane before income
		// is reported there.
		pos.z = 0;
		pos = transform.TransformPoint(pos);
		float amount = IncomePerLevel * Level * Stage.Game.ProductionFactor;
		Stage.Game.NotifyBioMassIncome(amount);
		Stage.NotifyIncome(amount, pos, 0.8f);
		Stage.NotifyDeath(pos);
		if (Sound_PlanetPop != null)
		{
			Sound_PlanetPop.PlayDelayed(0.7f);
		}
	}
}
