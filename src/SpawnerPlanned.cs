/*
 * Schedules grunts for each tower's plan and moves them along set paths. Each plan's items hold a
 * grunt, an arrival time and a location, and are appended in rising time order. LateUpdate first
 * retires items that are due, then tops up each plan until its schedule reaches Duration seconds
 * ahead, then slides every grunt in +z toward its location. RemovePlan hands a removed tower's
 * grunts to the unallocated list, where they curve off sideways and are destroyed past the stage
 * edge.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SpawnerPlanned : Spawner
{
	public Vector3 SpawnOffset;
	public float Duration = 5;
	public List<Plan> Plans = new List<Plan>();

	/// <summary>
	/// Items of removed plans, frozen at their removal position and time, animated off-stage in
	/// LateUpdate.
	/// </summary>
	List<Plan.Item> unallocated = new List<Plan.Item>();

	/// <summary>
	/// Approach time: InDuration seconds before arrival, a grunt sits Speed * InDuration units in
	/// +z from its Location.
	/// </summary>
	const float InDuration = 10;

	public void OnEnable()
	{
		CleanItems(false);
	}

	/// <summary>
	/// Relies on time-ordered items and stops at the first one not yet due; die true credits the
	/// kill to the plan's tower, false removes the grunt silently.
	/// </summary>
	void CleanItems(bool die = true)
	{
		for(int i = 0; i < Plans.Count; i++)
		{var plan = Plans[i];
			while(plan.Items.Count > 0)
			{
				var item = plan.Items[0];
				if(Time.time < item.Time) break;
				if(die) item.Grunt.Die(plan.Tower);
				else Destroy(item.Grunt.gameObject);
				plan.Items.RemoveAt(0);
			}
		}
	}

	public void LateUpdate()
	{
		CleanItems(true);

		for(int ip = 0; ip < Plans.Count; ip++)
		{var plan = Plans[ip];
			var endTime = plan.Items.Count > 0 ? plan.Items[plan.Items.Count-1].Time : Time.time;

			while(Time.time + Duration > endTime)
			{
				var tower = plan.Tower;
				var type = tower.SelectGruntTarget();
				var minInterval = 5;
				// The first item in an empty plan gets a random 0–5 s offset so new plans don't
				// arrive in step; later items are spaced exactly 5 s apart.
				endTime += minInterval * (plan.Items.Count == 0 ? UnityEngine.Random.value : 1f);
				{
					var grunt = (GruntPlanned)type.Create(Stage);
					grunt.transform.rotation = tower.transform.rotation;
					var location = tower.transform.position + Vector3.forward * 2 * tower.Range + SpawnOffset;
					location.z = Mathf.Lerp(location.z, 17f, 0.6f);
					// Example: tower at x = 5 with Range 2 gives lx = 3 and ux = 5.5 (clamped from
					// 7).
					var lx = Mathf.Clamp(location.x - tower.Range, -5.5f, 5.5f);
					var ux = Mathf.Clamp(location.x + tower.Range, -5.5f, 5.5f);
					var bloc = Vector3.zero;
					var bdist = 0f;
					for(int i = 0; i < 10; i++)
					{
						var r = Vector3.Scale(UnityEngine.Random.insideUnitSphere, new Vector3(1,0,.5f)) * tower.Range;
						var loc = location + r;
						// Maps r.x from [-Range, Range] onto [lx, ux] so samples stay inside the
						// clamped strip.
						loc.x = (lx + ux) / 2 + r.x * (ux - lx) / tower.Range / 2;
						// Keeps the sample farthest from every planned grunt at that arrival time
						// and stops early once the squared distance exceeds 4; with no items the
						// distance is float.MaxValue, so the first sample wins.
						var d = GetNearestEnemyDistance2(endTime, loc);
						if(d > bdist)
						{
							bdist = d;
							bloc = loc;
						}
						if(d > 4) break;
					}
					plan.Items.Add(new Plan.Item
					{
						Grunt = grunt,
						Time = endTime,
						Location = bloc,
					});
				}
			}

			for(int i = 0; i < plan.Items.Count; i++)
			{
				var item = plan.Items[i];
				var grunt = item.Grunt;
				var lpos = GetPosition(Time.time - 0.1f, item);
				var pos = GetPosition(Time.time, item);
				grunt.transform.position = pos + grunt.GetLocalOffset(Time.time);
				// Heading comes from the negated step taken since 0.1 s earlier.
				grunt.transform.rotation = Quaternion.LookRotation(-(pos - lpos));
			}
		}

		for(int i = 0; i < unallocated.Count; i++)
		{
			var item = unallocated[i];
			var grunt = item.Grunt;
			var prevPos = grunt.transform.position - grunt.GetLocalOffset(Time.time - Time.deltaTime);
			var tgtPos = item.Location;
			var dif = prevPos - tgtPos;
			// Exit side is away from the target x; when nearly aligned it uses the side of the
			// stage the grunt is on.
			var sign = dif.x < -0.001f ? -1 : dif.x > 0.001f ? 1 : prevPos.x < 0 ? -1 : 1;
			// Within 4 units laterally, the grunt follows a radius-4 arc where x = 4(1 - cos u); u
			// advances by distance / radius. Example: dif.x = 2 gives u1 = acos(0.5) ≈ 1.05 rad.
			if(dif.x * sign < 4)
			{
				var u1 = Mathf.Acos(1 - Mathf.Abs(dif.x) / 4);
				var u2 = u1 + Time.deltaTime * grunt.Speed / 4;
				dif -= GetCurveOffset(u1, sign, 4);
				dif += GetCurveOffset(u2, sign, 4);
			}
			else dif.x += sign * Time.deltaTime * grunt.Speed;
			var curPos = tgtPos + dif;
			grunt.transform.rotation = Quaternion.LookRotation(Vector3.Lerp(grunt.transform.forward, -(curPos - prevPos), Time.deltaTime * 30));
			grunt.transform.position = curPos + grunt.GetLocalOffset(Time.time);
			if(Mathf.Abs(curPos.x) > 7)
			{
				Destroy(item.Grunt.gameObject);
				// Decrementing i keeps the next item from being skipped after RemoveAt.
				unallocated.RemoveAt(i--);
			}
		}

		base.Update();
	}

	/// <summary>
	/// Returns the squared XZ distance to the nearest item over all plans, or float.MaxValue when
	/// there are none.
	/// </summary>
	float GetNearestEnemyDistance2(float time, Vector3 pos)
	{
		var dh = float.MaxValue;
		for(int i = 0; i < Plans.Count; i++)
		{
			var plan = Plans[i];
			for(int j = 0; j < plan.Items.Count; j++)
			{
				var item = plan.Items[j];
				var h = (GetPosition(time, item) - pos).XZ().sqrMagnitude;
				if(h < dh) dh = h;
			}
		}
		return dh;
	}

	/// <summary>
	/// Linear in time: equals Location at item.Time and lies Speed units further along +z for each
	/// second before it.
	/// </summary>
	Vector3 GetPosition(float time, Plan.Item item)
    {
		var grunt = item.Grunt;
		var inP = Mathf.Pow((item.Time - time) / InDuration, 1f);
		var pos = item.Location + new Vector3(0, 0, grunt.Speed * InDuration) * inP + Vector3.zero;
		return pos;
	}
	
	/// <summary>
	/// Point on a circle: t = 0 gives the origin, t = π/2 gives (sign * radius, 0, -radius).
	/// </summary>
	Vector3 GetCurveOffset(float time, float sign, float radius)
	{
		return new Vector3(sign * (1 - Mathf.Cos(time)) * radius, 0, -Mathf.Sin(time) * radius);
	}

	Vector3 Uncurve(Vector3 pos)
	{
		if(Stage.SphereArea == null) return pos;
		pos -= Stage.SphereArea.position;
		var h = pos.YZ().magnitude;
		var angle = Mathf.Atan2(pos.z, pos.y);
		pos.y = h;
		pos.z = angle * h;
		return Stage.SphereArea.position + pos;
	}

	/// <summary>
	/// Wraps z around SphereArea as arc length at radius |y|; Uncurve inverts this through atan2.
	/// Without SphereArea both return pos unchanged.
	/// </summary>
	public Vector3 Curve(Vector3 pos)
	{
		if(Stage.SphereArea == null) return pos;
		pos -= Stage.SphereArea.position;
		var h = Mathf.Abs(pos.y);
		var x = pos.z / h;
		pos.y = Mathf.Cos(x) * h;
		pos.z = Mathf.Sin(x) * h;
		return Stage.SphereArea.position + pos;
	}

	internal Plan CreatePlan(TowerPlanned tower)
	{
		var plan = new Plan { Tower = tower };
		Plans.Add(plan);
		return plan;
	}

	/// <summary>
	/// Removes only the last plan of that tower; does nothing if there is none.
	/// </summary>
	internal void RemovePlan(TowerPlanned tower)
	{
		var index = Plans.Count-1;
		for(; index >= 0; index--) if(Plans[index].Tower == tower) break;
		if(index >= 0)
		{
			var plan = Plans[index];
			for(int i = 0; i < plan.Items.Count; i++)
			{
				var item = plan.Items[i];
				item.Location = GetPosition(Time.time, item);
				item.Time = Time.time;
				unallocated.Add(item);
			}
			Plans.RemoveAt(index);
		}
	}

	public Plan PortPlan(Plan plan, TowerPlanned tower)
	{
		plan.Tower = tower;
		return plan;
	}

	[Serializable]
	public class Plan
	{
		public TowerPlanned Tower;
		public List<Item> Items = new List<Item>();

		public bool IsValid { get { return Tower != null; } }

		[Serializable]
		public struct Item
		{
			public float Time;
			public Vector3 Location;
			public GruntPlanned Grunt;
		}
	}
}
