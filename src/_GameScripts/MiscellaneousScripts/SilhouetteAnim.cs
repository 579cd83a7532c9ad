/*
 * Animates a scene in UI space where enemies drift sideways across their parent rect and turrets
 * turn toward the nearest enemy. The turrets fire bullet bursts that curve onto that enemy. Each
 * frame Update first moves the enemies, then aims the turrets and spawns bullets at the enemies'
 * new positions, then advances and removes bullets. Every position comes from the time since spawn
 * rather than from per-frame steps, so motion does not depend on frame rate.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SilhouetteAnim : MonoBehaviour {

	public const float FlyDuration = 35f;
	public RectTransform BulletPrefab;

	[Serializable]
	public class EnemyInstance {
		public RectTransform Visuals;
		public Vector2 SpawnPosition;
		public float SpawnTime;
	}

	[Serializable]
	public class BulletInstance {
		public RectTransform Visuals;
		public Vector3 SpawnPosition;
		public Vector3 SpawnForward;
		public Vector3 TargetPosition;
		public Vector3 Swing;
		public float SpawnTime;
	}

	public List<MenuAnim_Turret> Turrets;
	public List<EnemyInstance> enemies = new List<EnemyInstance>();
	
	List<BulletInstance> bullets = new List<BulletInstance>();

	/// <summary>
	/// Hides the template so only instantiated bullets show.
	/// </summary>
	public void Start() {
		BulletPrefab.gameObject.SetActive(false);
	}
	
	public void Update () {
		for (int i = 0; i < enemies.Count; i++) {
			EnemyInstance enemy = enemies[i];
			float time = Time.time - enemy.SpawnTime;
			RectTransform trans = (RectTransform)enemy.Visuals.parent;
			Rect from = RectEx.Expand(trans.rect, 100, 0, 100, 0);
			Vector2 s = enemy.SpawnPosition;
			// Enemies spawned in the left half move right, and the others move left. The offset
			// grows from 0 to 1 over FlyDuration seconds, then wraps.
			int dir = s.x < 0.5f ? 1 : -1;
			enemy.Visuals.anchoredPosition = RectEx.Lerp(from, s + new Vector2(dir * Mathf.Repeat(time / FlyDuration, 1), 0));
		}
		
		for (int i=0; i<Turrets.Count; i++) {
			var turret = Turrets[i];
			
			var nearestDist = float.MaxValue;
			EnemyInstance nearestEnemy = null;
			for (int j=0; j<enemies.Count; j++) {
				// Uses squared distance, which ranks enemies the same way as distance without a
				// square root.
				float distSqr = (enemies[j].Visuals.position-turret.Pivot.position).sqrMagnitude;
				if (distSqr < nearestDist) {
					nearestDist = distSqr;
					nearestEnemy = enemies[j];
				}
			}
			
			// Turns the pivot's up axis toward the enemy at no more than 120 degrees per second.
			turret.Pivot.rotation = Quaternion.RotateTowards(turret.Pivot.rotation, Quaternion.LookRotation(Vector3.forward, nearestEnemy.Visuals.position - turret.Pivot.position), Time.deltaTime*120);

			var turretOffset = i*0.8f;
			// Each turret fires during the first second of a 4-second cycle, and each turret's
			// cycle is shifted by 0.8 s. For example, turret 1 at time 9.0 gets floor(9.8/4)*4 -
			// 0.8 = 7.2.
			var turretBurstBegin = Mathf.Floor((Time.time+turretOffset)/4)*4 - turretOffset;
			
			float burstTimeMin = Time.time - Time.deltaTime - turretBurstBegin;
			float burstTimeMax = Time.time - turretBurstBegin;
			
			// Five shots per burst, one every 0.2 s. Shot b is spawned when its time b/5 falls in
			// this frame's window (min, max]. For a window of 0.15 to 0.32, ceil gives 1 and 2, so
			// only b=1 spawns.
			var bulletMin = Mathf.Clamp(Mathf.CeilToInt(burstTimeMin*5), 0, 5);
			var bulletMax = Mathf.Clamp(Mathf.CeilToInt(burstTimeMax*5), 0, 5);
			
			for (int b=bulletMin; b<bulletMax; b++) {
				var instance = new BulletInstance();
				instance.Visuals = UnityExt.Instantiate(BulletPrefab, transform, true, false);
				instance.SpawnTime = turretBurstBegin + b/5f;
				instance.SpawnPosition = turret.FirePoint.position;
				instance.SpawnForward = turret.FirePoint.up;
				instance.TargetPosition = nearestEnemy.Visuals.position;
				instance.Swing = UnityEngine.Random.insideUnitCircle*0.15f + new Vector2(0, -0.2f);
				bullets.Add(instance);
			}
		}
		
		for (int i=0; i<bullets.Count; i++) {
			var bullet = bullets[i];
			var lifeTime = Time.time - bullet.SpawnTime;
			var dist = bullet.TargetPosition - bullet.SpawnPosition;
			// Bullets travel 3 units per second, so a target 6 units away takes 2 s.
			var travelTime = dist.magnitude / 3;
			var time = lifeTime / travelTime;
			if (time >= 1f) {
				Destroy(bullet.Visuals.gameObject);
				// The decrement makes the next pass test the element that moved into this index.
				bullets.RemoveAt(i--);
			} else {
				var pos1 = GetPositionAt(bullet, time + 0f);
				var pos2 = GetPositionAt(bullet, time + 0.1f);
				bullet.Visuals.position = pos1;
				// Samples a point 0.1 ahead on the curve and sets the sprite's up axis
				// perpendicular to the direction of travel. The cross product with forward turns
				// that direction by 90 degrees in the screen plane.
				bullet.Visuals.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.Cross(Vector3.forward, pos2-pos1));
			}
		}
	}
	
	/// <summary>
	/// Blends from a point moving along the fire direction toward the target plus a swing offset.
	/// Easing.PowerIn of timeN scales the swing, and Easing.PowerInOut of timeN sets the blend
	/// weight. Clamping keeps samples past the end at t=1.
	/// </summary>
	Vector3 GetPositionAt(BulletInstance bullet, float timeN) {
		timeN = Mathf.Clamp01(timeN);
		return Vector3.Lerp(bullet.SpawnPosition + bullet.SpawnForward*timeN*1f, bullet.TargetPosition + bullet.Swing*Easing.PowerIn(1, 0, 6, timeN), Easing.PowerInOut(0, 1, 2f, timeN));
	}
}
