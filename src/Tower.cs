/*
 * A stage tower that tracks when it was powered and depowered, picks grunt targets and income
 * through its Stage, and tints its renderers. Powered state comes from comparing the two
 * timestamps that NotifyPowered sets. UpdateSheen builds normal, boosted and golden material sets
 * once per TowerType, shared by every tower of that type, and then swaps each renderer's materials
 * according to golden state, forceGolden or buff.
 */
using UnityEngine;


public class Tower : StageEntity
{
	public TowerType Type;
	public Transform Pivot;
	public TEffect LaserEffect;
	/// <summary>
	/// Start values leave the tower unpowered, because -101 &lt; -100.
	/// </summary>
	protected float poweredTime = -101, depoweredTime = -100;
	bool buffed;
	Renderer[] renderers;
	
	public TowerType.GruntTarget[] GruntTargets { get { return Type.GruntTypes; } }
	public float TimeSincePowered { get { return Time.time - poweredTime; } }
	public float TimeSinceDepowered { get { return Time.time - depoweredTime; } }
	public float Interval { get { return Type.Interval; } }
	public bool IsPowered { get { return poweredTime >= depoweredTime; } }
	public bool IsBuffed { get { return Type.GoldenState == TowerType.GoldenStates.Enabled || buffed; } }

	/// <summary>
	/// inv and outv ramp from 0 to 1 over inTime and outTime; the 0.01 floor avoids division by
	/// zero. When powered it returns inv + 1 - outv; when depowered it returns inv - outv, so just
	/// after depowering 1 - 0 falls to 0.
	/// </summary>
	public float GetPowered(float inTime = 1, float outTime = 1, float inDelay = 0, float outDelay = 0)
	{
		var inv = Mathf.Clamp01((TimeSincePowered-inDelay) / Mathf.Max(inTime, 0.01f));
		var outv = Mathf.Clamp01((TimeSinceDepowered-outDelay) / Mathf.Max(outTime, 0.01f));
		return IsPowered ? inv + (1 - outv) : inv + 0 - outv;
	}

	public void Start()
	{
		UpdateSheen();
	}

	public virtual void AttemptShoot() {}
	public virtual void NotifyPowered(bool value)
	{
		if(value)
		{
			poweredTime = Time.time;
		}
		else
		{
			depoweredTime = Time.time;
			// Keeps poweredTime strictly before depoweredTime, so IsPowered is false even when
			// both change in the same frame.
			poweredTime = Mathf.Min(poweredTime, depoweredTime-0.01f);
		}
	}

	public GruntType SelectGruntTarget(float rnd = -1)
	{
		return Stage.SelectChance(GruntTargets, rnd);
	}

	public virtual float EstimateIncomePerSecond()
	{
		return Stage.GetAverageIncomePerSecond(GetMeta());
	}

	public virtual StageMeta.TowerMeta GetMeta()
	{
		return new StageMeta.TowerMeta
		{
			Type = Type,
		};
	}

	public virtual void RestoreMeta(StageMeta.TowerMeta tmeta) {}
	public virtual void NotifyDragging(bool dragging, Vector3 velocity) {}
	public virtual void CloneTarget(Tower tower) {}

    /// <summary>
    /// Unregisters from the Stage, then removes only this component.
    /// </summary>
    public void Destroy()
	{
		OnDestroy();
		Destroy(this);
	}

	public void SetBuffed(bool enabled)
	{
		buffed = enabled;
		UpdateSheen();
	}

	public void UpdateSheen(bool forceGolden = false)
	{
		if(renderers == null || renderers.Length == 0) renderers = GetComponentsInChildren<Renderer>();
		// Materials are collected once per type from the first tower's renderers, skipping the
		// NoGold tag and duplicates; each gets boosted and golden copies with their own shaders
		// and keywords.
		if(Type.sheenMaterials == null)
		{
			var mats = new System.Collections.Generic.List<Material>();
			for(int i = 0; i < renderers.Length; i++)
			{
				var rend = renderers[i];
				if(rend == null || rend.CompareTag("NoGold")) continue;
				for(int j = 0; j < rend.sharedMaterials.Length; j++)
					if(!mats.Contains(rend.sharedMaterials[j]))
						mats.Add(rend.sharedMaterials[j]);
			}
			Type.sheenMaterials = new TowerType.MaterialSet[mats.Count];
			for(int i = 0; i < Type.sheenMaterials.Length; i++)
			{
				var set = new TowerType.MaterialSet();
				set.Normal = mats[i];
				set.Boosted = new Material(mats[i]);
				set.Golden = new Material(mats[i]);
				var game = Stage != null ? Stage.Game : Scene.Instance.Game;
				if(game != null)
				{
					if(game.BoostedShader != null)
						set.Boosted.shader = game.BoostedShader;
					if(game.GoldenShader != null)
						set.Golden.shader = game.GoldenShader;
				}
				set.Boosted.EnableKeyword("ENABLE_SHEEN");
				set.Golden.EnableKeyword("ENABLE_GOLDEN");
				Type.sheenMaterials[i] = set;
			}
		}
		for(int i = 0; i < renderers.Length; i++)
		{
			var rend = renderers[i];
			if(rend == null || rend.CompareTag("NoGold")) continue;
			var m = rend.sharedMaterials;
			for(int j = 0; j < rend.sharedMaterials.Length; j++)
			{
				var mat = m[j];
				for(int k = 0; k < Type.sheenMaterials.Length; k++)
				{
					var set = Type.sheenMaterials[k];
					// Uses the first set whose Match accepts the material; golden takes priority
					// over buffed.
					if(set.Match(mat))
					{
						m[j] = Type.GoldenState == TowerType.GoldenStates.Enabled || forceGolden ? set.Golden : buffed ? set.Boosted : set.Normal;
						break;
					}
				}
			}
			rend.sharedMaterials = m;
		}
	}
}
