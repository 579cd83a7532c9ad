/*
 * Manages one stage's towers, gift boxes and effects. Towers are spawned into free slots or random
 * spots in an area, and two towers merge into the next entry of TowerTypes, or into a tower on the
 * Next stage once the last type is reached. Tower state is saved to and rebuilt from StageMeta,
 * kill income is computed and shown through pooled displays, and weighted random and
 * nearest-object lookups are offered. Update steps the box dropper, prunes destroyed entries from
 * Towers and Gifts, then emits particles over golden towers. Game is found lazily among the
 * parents and receives most notifications.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Stage : MonoBehaviour
{
	/// <summary>
	/// Filled on first read of the Game property; NonSerialized keeps Unity from storing it with
	/// the stage.
	/// </summary>
	[NonSerialized] private Game game;
	public CameraGame Camera;
	public Stage Next;
	public MultiLang Name;
	public Transform GiftPivot;
	public TowerType[] TowerTypes;
	public TowerSlot[] TowerSlots;
	public StageArea TowerArea;
	public Transform SphereArea;
	public Spawner Spawner;
	public BoxSpawner BoxDropper;
	public TowerDragVisuals TowerDragVisuals;
	public IncomeDisplay IncomePrefab;
	public Transform BloodSplatPrefab;
	public ParticleSystem SmokeParticles;
	public ParticleSystem BuffedParticles;
	public TowerMerge MergePrefab;
	public DLG_MessageBox DLG_MergeFailed;
	public Track Path;
	[HideInInspector] public List<Tower> Towers = new List<Tower>();
	[HideInInspector] public List<GoldenTurretGift> Gifts = new List<GoldenTurretGift>();
	public Transform World;
	public Transform Transition;
	public float Size = 1f;
	public BuffEntity BuffEntityPrefab;
	[HideInInspector] public BuffEntity BuffEntity;

	#region Fart
	/// <summary>
	/// Next particle time for each tower, indexed in step with Towers; it starts with room for 16
	/// and Update replaces it with a larger array when there are more towers.
	/// </summary>
	float[] towerEmit = new float[16];
	/// <summary>
	/// Hidden income displays waiting for reuse; filled by ReturnIncomeDisplay and drained by
	/// RequireIncomeDisplay.
	/// </summary>
	Stack<IncomeDisplay> POOL_incomeDisplay = new Stack<IncomeDisplay>();
	#endregion

	/// <summary>
	/// Searches this object and its parents for Game on first use; the lookup repeats whenever the
	/// cached reference compares equal to null.
	/// </summary>
	public Game Game {
		get {
			if (game == null) {
				game = GetComponentInParent<Game>();
			}
			return game;
		}
	}
	
	public GruntType[] GruntTypes { get { return Spawner.GruntTypes; } }

	public void Start() {
	}

	public void Update() {
		if (BoxDropper != null && BoxDropper.AllowDrop) {
			BoxDropper.Step(TimeSpan.FromSeconds(Time.deltaTime));
		}

		// Pruning runs before the loop below so that the indices into towerEmit match live towers.
		CleanupTowers();

		if (BuffedParticles != null) {
			if (Towers.Count > towerEmit.Length) {
				// The new array holds zeros, so every golden tower emits on the next check;
				// removing a tower also shifts later towers onto their neighbour's timer.
				towerEmit = new float[Towers.Count];
			}

			for (int i = 0; i < Towers.Count; i++) {
				Tower tower = Towers[i];
				if (tower == null) continue;
				if (tower.Type.GoldenState != 0 && Time.time > towerEmit[i]) {
					BuffedParticles.Emit(new ParticleSystem.EmitParams() {position = BuffedParticles.transform.InverseTransformPoint(tower.transform.position)},1);
					// Next emission after 1/rate seconds, with rate drawn from the emitter's
					// range; for example, a draw of 4 gives the next particle 0.25 s later.
					towerEmit[i] = Time.time + 1f/UnityEngine.Random.Range(BuffedParticles.emission.rate.constantMin, BuffedParticles.emission.rate.constantMax);
				}
			}
		}
	}

	/// <summary>
	/// Drops entries that compare equal to null, which is the case for destroyed Unity objects. The
	/// i-- after RemoveAt re-checks the element that moved into index i. Only null towers are
	/// logged.
	/// </summary>
	private void CleanupTowers() {
		for (int i = 0; i < Towers.Count; i++) {
			Tower tower = Towers[i];
			if (tower == null) {
				Debug.LogError("Removing null tower from towers list! In stage(" + name + ")[" + i + "] at " + Time.time);
				Towers.RemoveAt(i--);
				continue;
			}
		}

		for (int i = 0; i < Gifts.Count; i++) {
			if (Gifts[i] == null) {
				Gifts.RemoveAt(i--);
				continue;
			}
		}
	}

	/// <summary>
	/// Chance-weighted mean income, sum(income*chance)/sum(chance). For example, chances 1 and 3
	/// with incomes 10 and 2 give (10+6)/4 = 4. If all chances are zero, the float division gives
	/// NaN.
	/// </summary>
	public virtual float GetAverageIncomePerShot(StageMeta.TowerMeta meta) {
		float sum = 0;
		float income = 0;

		var grunts = meta.Type.GruntTypes;
		for (int i = 0; i < grunts.Length; i++) {
			float chance = grunts[i].Chance;
			sum += chance;
			income += grunts[i].Grunt.Income*chance;
		}
		return income/sum;
	}

	/// <summary>
	/// Type defaults to TowerTypes[0]. A stage with slots needs a free slot (the given one or a
	/// random one) and returns null without it. A slotless stage refuses a 17th tower unless force
	/// is set.
	/// </summary>
	public virtual Tower Spawn(TowerType type = null, TowerSlot slot = null, bool force = false) {
		if (type == null) {
			type = TowerTypes[0];
		}

		if (TowerSlots.Length > 0) {
			if (slot == null) {
				slot = GetAvailableSlotRandom();
			}

			if (slot == null) {
				return null;
			}
		}
		else if (!force) {
			if (Towers.Count >= 16) {
				return null;
			}
		}

		var tower = type.Create(this);
		if (slot != null) {
			slot.Bind(tower);
		}
		else {
			tower.transform.SetParent(TowerArea.transform, true);
			// Slotless towers are placed at a random point of TowerArea, picked from two random
			// fractions.
			tower.transform.localPosition = TowerArea.Area.Lerp(UnityEngine.Random.value, UnityEngine.Random.value).Y(0);
		}
		return tower;
	}

	/// <summary>
	/// Reuses the first existing gift, so at most one new gift is created per call.
	/// </summary>
	public GoldenTurretGift RequireGift() {
		if (Gifts.Count > 0) return Gifts[0];
		return Game.GiftPrefab.Create(this);
	}

	/// <summary>
	/// For example, 4 income per shot with Interval 2 gives 2 per second.
	/// </summary>
	public float GetAverageIncomePerSecond(StageMeta.TowerMeta meta) {
		return GetAverageIncomePerShot(meta) / meta.Interval;
	}
	

	/// <summary>
	/// Destroyed entries are skipped rather than counted.
	/// </summary>
	public int GetTowerCount(TowerType towerType) {
		int c = 0;
		for (int i = 0; i < Towers.Count; i++) {
			if (Towers[i] != null && Towers[i].Type == towerType)
				c++;
		}
		return c;
	}

	public void NotifySlotChanged(TowerSlot towerSlot=null) {
		Game.NotifySlotChanged(this, towerSlot);
	}

	enum MergeFailReasons {
		None,
		NoSpace,
		NoTower,
	}

	/// <summary>
	/// Unlike GetTowerCount, this does not skip null entries.
	/// </summary>
	private float EstimateIncomePerSecond() {
		float total = 0;
		foreach (var t in Towers) {
			total += t.EstimateIncomePerSecond();
		}
		return total;
	}

	/// <summary>
	/// Roulette selection: subtract chances from a value in [0,sum] until it reaches zero or below.
	/// rnd, if given, scales sum. For chances 1,2,1 and rnd 0.5, rng = 2, which becomes 1 then -1,
	/// so index 1 wins. If rng never reaches zero, index ends at Length and null is returned.
	/// </summary>
	public static GruntType SelectChance(TowerType.GruntTarget[] grunts, float rnd=-1) {
		float sum = 0;
		int start = 0;
		int end = grunts.Length;

		for (int i = start; i < end; i++) {
			sum += grunts[i].Chance;
		}

		float rng = rnd < 0 ? UnityEngine.Random.Range(0, sum) : rnd*sum;
	
		int index = start;
		for (; index < end; index++) {
			rng -= grunts[index].Chance;
			if (rng <= 0) {
				break;
			}
		}

		if (index >= grunts.Length) {
			Debug.LogError("Index out of bounds! " + index + " >= " + grunts.Length);
			return null;
		}

		return grunts[index].Grunt;
	}

	/// <summary>
	/// Works on [start,end). The loop stops at end-1, so the last element in range is picked
	/// whenever the earlier ones don't use up rng; for example, chances 1,1 with rng 1.5 pick the
	/// second.
	/// </summary>
	public static GruntType SelectChance(GruntType[] grunts, int start, int end, float rnd=-1) {
		float sum = 0;

		for (int i = start; i < end; i++)
			sum += grunts[i].Chance;

		float rng = rnd < 0 ? UnityEngine.Random.Range(0, sum) : rnd*sum;
	
		int index = start;
		for (; index < end - 1; index++) {
			rng -= grunts[index].Chance;
			if (rng <= 0) {
				break;
			}
		}

		if (index >= grunts.Length) {
			Debug.LogError("Index out of bounds! " + index + " >= " + grunts.Length);
			return null;
		}

		return grunts[index];
	}

	/// <summary>
	/// The result type is the entry after tower1's type in TowerTypes. When that type is last, or
	/// not listed, i+1 runs off the end, and the merge instead spawns a default tower on Next.
	/// </summary>
	public Tower Merge(Tower tower1, Tower tower2) {
		TowerSlot slot = GetSlotForTower(tower1);
		
		//Find next tower type
		int i = 0;
		for (; i < TowerTypes.Length; i++) {
			if (TowerTypes[i] == tower1.Type) {
				break;
			}
		}
		TowerType mergedTowerType = i+1 < TowerTypes.Length ? TowerTypes[i+1] : null;
		
		//Unbind first tower
		if (slot != null) {
			// Taken out first so that the slot no longer holds tower1 when the merged tower is
			// bound into it; the failure path below binds it back.
			slot.Unbind(tower1);
		}

		// Runs at most once. Every break leads to the failure handling after the loop; success
		// returns from inside.
		while (true) {
			Tower mergedTower = null;
			bool nextStage = false;

			//Spawn max tower in next level.
			if (mergedTowerType == null) {
				if (Next == null) {
					break;
				}

				// Not forced, so this fails when Next has no free slot or, if slotless, already
				// has 16 towers.
				mergedTower = Next.Spawn(null, null, false);
				if (mergedTower == null) {
					break;
				}

				nextStage = true;
			}
			else {
				// force lifts the 16-tower cap on slotless stages. If tower1 had no slot, a
				// slotted stage picks a random free one.
				mergedTower = Spawn(mergedTowerType, slot, true);
				if (mergedTower != null) {
					mergedTower.transform.position = tower1.transform.position;
					mergedTower.Pivot.transform.rotation = tower1.Pivot.transform.rotation;
					// Position, pivot rotation and target are copied so the new tower carries on
					// from where tower1 was.
					mergedTower.CloneTarget(tower1);
				}
				else {
					//Fail
					break;
				}
			}

			if (MergePrefab != null) {
				var merge = MergePrefab.Instantiate(World);
				// The last argument tells the merge effect that the result went to the next stage;
				// without a merge prefab, both towers are destroyed at once.
				merge.Initialise(mergedTower, tower1, tower2, mergedTowerType==null);
			}
			else {
				tower1.Destroy();
				tower2.Destroy();
				Destroy(tower1.gameObject);
				Destroy(tower2.gameObject);
			}

			Game.NotifyMerge(mergedTower, slot, nextStage);

			//Reset booleans
			if (nextStage) {
				// Next is refreshed with a null slot, since the new tower's slot there is not
				// known here.
				Next.NotifySlotChanged();
			}
			NotifySlotChanged(slot);

			return mergedTower;
		}

		//Fail
		if (slot != null) {
			// tower1 goes back into its slot; tower2 was never moved.
			slot.Bind(tower1);
		}

		if (DLG_MergeFailed != null)
			if (Next is StageBlackHole) {
				DLG_MergeFailed.Show("Fuse failed", "Black hole is too unstable! You must create singularity.");
			}
			else {
				string stageName = Next != null ? (string)Next.Name : string.Empty;
				// "on" is used only for a stage named Earth, and "in" for every other name.
				DLG_MergeFailed.Show("Fuse failed", "Fuse some turrets" + (stageName == "Earth" ? " on " : " in ") + stageName + " to make room for this turrets!");
			}

		return null;
	}

	/// <summary>
	/// The first slot in array order whose occupant has type T.
	/// </summary>
	public TowerSlot GetSlotForTower<T>() {
		for (int i = 0; i < TowerSlots.Length; i++) {
			if (TowerSlots[i].Tower is T) {
				return TowerSlots[i];
			}
		}

		return null;
	}

	public TowerSlot[] GetSlotsForTower<T>() where T : Tower {
		 var slots = new List<TowerSlot>();
		for (int i = 0; i < TowerSlots.Length; i++) {
			if (TowerSlots[i].Tower is T) {
				slots.Add(TowerSlots[i]);
			}
		}
		return slots.ToArray();
	}

	/// <summary>
	/// Matches by reference; returns null on a slotless stage or for a tower outside every slot.
	/// </summary>
	public TowerSlot GetSlotForTower(Tower tower) {
		for (int i = 0; i < TowerSlots.Length; i++) {
			if (TowerSlots[i].Tower == tower) {
				return TowerSlots[i];
			}
		}
		
		return null;
	}

	public T GetTower<T>() where T : Tower {
		for (int i = 0; i < Towers.Count; i++) {
			if (Towers[i] is T) {
				return (T)Towers[i];
			}
			
		}
		
		return null;
	}

	public T[] GetTowers<T>() where T : Tower {
		var ts = new List<T>();
		for (int i = 0; i < Towers.Count; i++) {
			if (Towers[i] is T) {
				ts.Add((T)Towers[i]);
			}
		}
		
		return ts.ToArray();
	}

	/// <summary>
	/// Reservoir sampling: the k-th free slot replaces the pick with chance 1/k, so each of n free
	/// slots ends up chosen with chance 1/n. For three free slots, the second survives with 1/2 ×
	/// 2/3 = 1/3. Returns null if none are free.
	/// </summary>
	public TowerSlot GetAvailableSlotRandom() {
		//Reservoir sampling random
		TowerSlot slot = null;
		int s = 0;
		for (int i = 0; i < TowerSlots.Length; i++) {
			if (!TowerSlots[i].Available) continue;

			s++;
			if (UnityEngine.Random.Range(0, s) == 0) {
				slot = TowerSlots[i];	
			}
		}
		return slot;
	}

	/// <summary>
	/// Deterministic: the first free slot in array order.
	/// </summary>
	public TowerSlot GetAvailableSlot() {
		for (int i = 0; i < TowerSlots.Length; i++) {
			if (TowerSlots[i].Available)
				return TowerSlots[i];
		}
		return null;
	}

	/// <summary>
	/// The box prefab is checked first; then each type matches on FileId or Name, and the earliest
	/// entry wins.
	/// </summary>
	public TowerType GetTowerType(string fileId) {
		if (BoxDropper != null && BoxDropper.TowerBoxPrefab != null && BoxDropper.TowerBoxPrefab.FileId == fileId) {
			return BoxDropper.TowerBoxPrefab;
		}

		for (int i = 0; i < TowerTypes.Length; i++) {
			if (TowerTypes[i].FileId == fileId) {
				return TowerTypes[i];
			}
			if (TowerTypes[i].Name == fileId) {
				return TowerTypes[i];
			}
		}

		return null;
	}

	public bool IsBuffed() {
		return BuffEntity != null;
	}

	public bool IsBuffed(Tower tower) {
		return BuffEntity != null && BuffEntity.IsBuffed(tower);
	}

	public void NotifyDeath(Tower killer, Grunt grunt) {
		// Base income × ProductionFactor, doubled if the killer is buffed and again if it is
		// golden; for example, 5 × 1 × 2 × 2 = 20.
		float income = grunt.Type.Income * Game.ProductionFactor;
		
		if (killer != null && killer.Stage != null) {
			if (killer.Stage.IsBuffed(killer)) {
				income *= 2;
			}

			if (killer.Type != null && killer.Type.GoldenState != 0) {
				income *= 2;
			}
		}

		Game.NotifyBioMassIncome(income);
		NotifyDeath(grunt.transform.position);
		// The popup is raised 0.25 and pulled 0.5 toward the camera so it shows in front of the
		// splat.
		NotifyIncome(income, grunt.transform.position + Vector3.up*0.25f + Camera.transform.forward*-0.5f);
	}

	public void NotifyDeath(Vector3 pos) {
		if (BloodSplatPrefab != null) {
			var bloodSplat = BloodSplatPrefab.Instantiate(World);
			bloodSplat.transform.position = pos;
			Destroy(bloodSplat.gameObject, 1f);
		}
	}

	public void NotifyIncome(float amount, Vector3 position, float delay = 0) {
		if (IncomePrefab != null) {
			var income = RequireIncomeDisplay();
			income.Initialise("+" + UIGame.StringifyCost(amount), position, delay);
			income.Stage = this;

			if (Game.BioMassPrefab != null) {
				// Spawns ceil(1 + log3(amount)) biomass items: 9 gives 3 and 10 gives 4. Amounts
				// of 1/3 or less give none.
				for (int i = 0; i < 1f+Mathf.Log(amount, 3); i++) {
				
					var instance = Game.BioMassPrefab.Instantiate(World);
					instance.transform.position = position;

					Game.IncomeAnimator.AddItem(instance, 1, delay);
				}
			}
		}
	}
	

	#region Path
	public Vector3 GetPath(float pathProgress) {
		return Path.GetPositionAt(pathProgress);
	}

	/// <summary>
	/// Progress is plain distance along Path, finished once it reaches Path.Length.
	/// </summary>
	public float IncrementPath(float pathProgress, float dist) {
		return pathProgress + dist;
	}

	public bool IsPathFinished(float pathProgress) {
		return pathProgress >= Path.Length;
	}
	#endregion

	#region Serialisation
	public virtual StageMeta GetMeta(StageMeta meta) {
		// Slotted stages store one entry per slot, in slot order, empty slots included; the array
		// is reused when its length already fits.
		if (TowerSlots.Length > 0) {
			if (meta.Towers == null || meta.Towers.Length != TowerSlots.Length) {
				meta.Towers = new StageMeta.TowerMeta[TowerSlots.Length];
			}
			for (int i = 0; i < TowerSlots.Length; i++) {
				var slot = TowerSlots[i];
				
				meta.Towers[i] = slot.GetMeta();
			}
		}
		else {
			// Cleanup errors are ignored so that saving still goes ahead.
			try {
				CleanupTowers();
			}
			catch {
			}

			if (meta.Towers == null || meta.Towers.Length != Towers.Count) {
				meta.Towers = new StageMeta.TowerMeta[Towers.Count];
			}

			for (int i = 0; i < Towers.Count; i++) {
				var tower = Towers[i];
				if (tower == null) {
					meta.Towers[i] = default(StageMeta.TowerMeta);
				}

				meta.Towers[i] = tower.GetMeta();
			}
		}

		return meta;
	}

	public virtual void RestoreMeta(StageMeta meta) {
		try { 
			// Existing drop-in pods are removed before towers are rebuilt.
			var pods = GetComponentsInChildren<BoxDropIn>();
			foreach (var pod in pods) {
				Destroy(pod.gameObject);
			}
		}
		catch {
		}

		
		if (TowerSlots.Length > 0) {
			for (int i = 0; i < TowerSlots.Length; i++) {
				var slot = TowerSlots[i];
				var tmeta = meta.Towers != null && i < meta.Towers.Length ? meta.Towers[i] : default(StageMeta.TowerMeta);
				// A slot is rebuilt only when its saved type differs from the current one; a slot
				// with a matching type keeps its tower as-is. Missing entries count as default,
				// which empties the slot.
				if (tmeta.Type != (slot.Tower != null ? slot.Tower.Type : null)) {
					// Removal and creation each have their own try, so a failure is logged and the
					// other slots still restore.
					try {
						if (slot.Tower != null) {
							var tower = slot.Tower;
							slot.Unbind(tower);
							tower.Destroy();
							Destroy(tower.gameObject);
						}
					}
					catch {
						Debug.LogError("Failed to delete tower: " + i);
					}

					try {
						if (tmeta.Type != null) {
							var tower = Spawn(tmeta.Type, slot, false);
							if (tower != null) {
								tower.RestoreMeta(tmeta);
							}
						}
					}
					catch {
						Debug.LogError("Failed to create tower: " + i);
					}
				}
			}
		}
		else {
			//Kill all towers
			try {
				// Iterates a copy so that changes to Towers while towers are destroyed don't
				// disturb the loop.
				var tar = Towers.ToArray();
				for (int i = 0; i < tar.Length; i++) {
					tar[i].Destroy();
					Destroy(tar[i].gameObject);
				}
			}
			catch {
			}
			try {
				if (meta.Towers != null) {
					for (int i = 0; i < meta.Towers.Length; i++) {
						var tmeta = meta.Towers[i];
						var type = tmeta ? tmeta.Type : null;
						if (type != null) {
							// Not forced, so at most 16 saved towers come back on a slotless
							// stage.
							var tower = Spawn(type, null, false);
							if (tower != null) {
								tower.RestoreMeta(tmeta);
							}
						}
					}
				}
			}
			catch {
			}
		}
	}
	#endregion

	public virtual float EstimateAverageIncome(StageMeta meta) {
		var ts = meta.Towers;
		float income = 0;
		if (ts != null) {
			for (int i = 0; i < ts.Length; i++) {
				var t = ts[i];
				if (t.Type == null) continue;
				// Doubles only for GoldenStates.Enabled, while NotifyDeath doubles for any nonzero
				// GoldenState.
				income += t.Type.EstimateAverageIncome() * (t.Type.GoldenState == TowerType.GoldenStates.Enabled ? 2 : 1);
			}
		}
		return income;
	}

	/// <summary>
	/// Registers by runtime type, and an entity that is both a Tower and a GoldenTurretGift lands
	/// in both lists.
	/// </summary>
	public void AddItem(StageEntity entity) {
		entity.Stage = this;
		if (entity is Tower) {
			Towers.Add((Tower)entity);
		}
		if (entity is GoldenTurretGift) {
			Gifts.Add((GoldenTurretGift)entity);
		}
	}

	public void RemoveItem(StageEntity entity) {
		if (entity is Tower) {
			Towers.Remove((Tower)entity);
		}
		if (entity is GoldenTurretGift) {
			Gifts.Remove((GoldenTurretGift)entity);
		}
	}

	#region Select Utils
	/// <summary>
	/// Selectors are structs passed as generic parameters, so Match is called without boxing.
	/// </summary>
	public struct AlwaysSelector : ISelector {
		public bool Match(MonoBehaviour obj) {
			return true;
		}
	}
	public struct TypeSelector<T> : ISelector {
		public bool Match(MonoBehaviour obj) {
			return obj is T;
		}
	}
	/// <summary>
	/// Matches type T, then defers to the nested selector.
	/// </summary>
	public struct TypeSelector<T, TS> : ISelector where TS : ISelector {
		public TS Then;
		public bool Match(MonoBehaviour obj) {
			return obj is T && Then.Match(obj);
		}
	}

	public interface ISelector {
		bool Match(MonoBehaviour obj);
	}

	public T GetNearest<T>(Vector3 pos, float maxDist = float.MaxValue) where T : MonoBehaviour {
		return GetNearest<T, AlwaysSelector>(pos, maxDist);
	}

	/// <summary>
	/// Only Tower and TowerSlot are supported; any other T throws NotSupportedException.
	/// </summary>
	public T GetNearest<T, S>(Vector3 pos, float maxDist = float.MaxValue, S selector = default(S)) where T : MonoBehaviour where S : ISelector {
		if (typeof(T) == typeof(Tower))  {
			return (T)(object)GetNearest(pos, Towers, maxDist, selector);
		}
		if (typeof(T) == typeof(TowerSlot))  {
			return (T)(object)GetNearest(pos, TowerSlots, maxDist, selector);
		}
		throw new NotSupportedException();
	}
	
	public T GetWhere<T, S>(S selector) where T : MonoBehaviour where S : ISelector {
		if (typeof(T) == typeof(Tower))  {
			return (T)(object)GetWhere(Towers, selector);
		}
		if (typeof(T) == typeof(TowerSlot))  {
			return (T)(object)GetWhere(TowerSlots, selector);
		}
		throw new NotSupportedException();
	}

	T GetNearest<T>(Vector3 pos, List<T> source, float maxDist) where T : MonoBehaviour{
		return GetNearest<T, AlwaysSelector>(pos, source, maxDist, default(AlwaysSelector));
	}

	/// <summary>
	/// Compares squared horizontal (XZ) distance with maxDist². A later object must be strictly
	/// closer, so ties keep the earlier one. float.MaxValue squared becomes infinity, which accepts
	/// any finite distance.
	/// </summary>
	T GetNearest<T, S>(Vector3 pos, List<T> source, float maxDist, S selector) where T : MonoBehaviour where S : ISelector {
		float nearestDist = maxDist*maxDist;
		T nearest = null;
		for (int i = 0; i < source.Count; i++) {
			if (!selector.Match(source[i])) continue;

			float dist = (source[i].transform.position - pos).XZ().sqrMagnitude;

			if (dist >= nearestDist) continue;
		
			nearestDist = dist;
			nearest = source[i];
		}
		
		return nearest;
	}

	T GetNearest<T>(Vector3 pos, T[] source, float maxDist) where T : MonoBehaviour {
		return GetNearest<T, AlwaysSelector>(pos, source, maxDist, default(AlwaysSelector));

	}

	T GetNearest<T, S>(Vector3 pos, T[] source, float maxDist, S selector) where T : MonoBehaviour where S : ISelector {
		float nearestDist = maxDist*maxDist;
		T nearest = null;
		for (int i = 0; i < source.Length; i++) {
			if (!selector.Match(source[i])) continue;

			float dist = (source[i].transform.position - pos).XZ().sqrMagnitude;

			if (dist >= nearestDist) continue;
		
			nearestDist = dist;
			nearest = source[i];
		}
		
		return nearest;
	}

	/// <summary>
	/// The first match in list order, or null.
	/// </summary>
	T GetWhere<T, S>(List<T> source, S selector) where T : MonoBehaviour where S : ISelector {
		for (int i = 0; i < source.Count; i++) {
			if (!selector.Match(source[i])) continue;

			return source[i];
		}
		
		return null;
	}

	T GetWhere<T, S>(T[] source, S selector) where T : MonoBehaviour where S : ISelector {
		for (int i = 0; i < source.Length; i++) {
			if (!selector.Match(source[i])) continue;

			return source[i];
		}
		
		return null;
	}
	#endregion

	public void NotifyPodOpened(TowerBox box) {
		Game.NotifyPodOpened(box);
	}

	public void NotifyGiftOpened(GoldenTurretGift gift) {
		Game.NotifyGiftOpened(gift);
	}

	/// <summary>
	/// A pooled display is reactivated; a new one gets the prefab's rotation and is parented under
	/// World.
	/// </summary>
	public IncomeDisplay RequireIncomeDisplay() {
		var rot = IncomePrefab.transform.rotation;
		IncomeDisplay income = null;
		if (POOL_incomeDisplay.Count > 0) {
			income = POOL_incomeDisplay.Pop();
			income.gameObject.SetActive(true);
		}
		if (income == null) {
			income = IncomePrefab.Instantiate(World);
			income.transform.rotation = rot;
		}
		return income;
	}

	public void ReturnIncomeDisplay(IncomeDisplay income) {
		income.gameObject.SetActive(false);
		POOL_incomeDisplay.Push(income);
	}

	/// <summary>
	/// The buff entity is created once, then re-initialised and moved to pos on every call.
	/// </summary>
	public BuffEntity BuffArea(Vector3 pos) {
		if (BuffEntity == null && BuffEntityPrefab != null) {
			BuffEntity = BuffEntityPrefab.Instantiate(World);
		}
		if (BuffEntity != null) {
			BuffEntity.Initialise(this);
			BuffEntity.UpdateDrag(pos);
		}
		return BuffEntity;
	}

	public void EndBuff(BuffEntity buffEntity) {
		BuffEntity.End();
		BuffEntity = null;
	}

	/// <summary>
	/// Zero when no buff is active.
	/// </summary>
	public float GetBaseBuffedIncome() {
		if (BuffEntity == null)
			return 0;
		
		return BuffEntity.EstimateAdditionalBaseIncome();
	}
}
