/*
 * Drops tower boxes into free tower slots on a timer. Step advances the Drop repeater and, while
 * drops are allowed, calls DropTower when it expires. The timer resets only when a slot was found,
 * so with no free slot a drop is retried on every Step.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BoxSpawner : MonoBehaviour
{
	public TowerType TowerBoxPrefab;
	public BoxDropIn BoxDropInPrefab;

	public Stage Stage;

	[HideInInspector]
	public int NextDropSlotId = -1;

	[HideInInspector]
	public int MaxTowerType = 1;

	public Repeater Drop = new Repeater (5, 0);

	public bool AllowDrop = true;

	public List<Tower> Towers {
		get {
			return Stage.Towers;
		}
	}

	public TowerSlot[] TowerSlots {
		get {
			return Stage.TowerSlots;
		}
	}

	public bool IsStopped ()
	{
		return Drop.Expired && GetNextSlotRandom () == null;
	}

	TowerSlot GetNextSlotRandom ()
	{
		TowerSlot slot = null;
		int count = 0;
		for (int i = 0; i < TowerSlots.Length; i++) {
			if (TowerSlots [i].Available) {
				count++;
				// Reservoir sampling: the k-th free slot replaces the pick with chance 1/k, so
				// with 3 free slots each one is chosen with chance 1/3.
				if (UnityEngine.Random.value <= 1.0f / count) {
					slot = TowerSlots [i];
				}
			}
		}
		return slot;
	}

	public void DropTower (float rot = -1, TowerSlot slot = null)
	{
		// A pending slot id is used once, only if no slot was passed in and that slot is free; it
		// is then cleared.
		if (NextDropSlotId >= 0) {
			if (slot == null && TowerSlots [NextDropSlotId].Available) {
				slot = TowerSlots [NextDropSlotId];
			}
			NextDropSlotId = -1;
		}
		if (slot == null)
			slot = GetNextSlotRandom ();
		if (slot != null && TowerBoxPrefab != null) {
			var tower = TowerBoxPrefab.Create (Stage, true) as TowerBox;
			slot.Bind (tower, false);
			// A negative rot picks a random angle.
			tower.transform.localRotation = Quaternion.AngleAxis (rot >= 0 ? rot : UnityEngine.Random.Range (-360, 360), Vector3.up);
			Stage.NotifySlotChanged (slot);
			if (Stage.isActiveAndEnabled) {
				var dropIn = BoxDropInPrefab.Instantiate (Stage.World);
				dropIn.Initialise (slot);
			}
			Drop.Reset ();
		}
	}

	public float GetTimeTillDrop ()
	{
		return Mathf.Max (Drop.TimeTill, 0);
	}

	public void Step (TimeSpan dt)
	{
		Drop.Update (dt);
		if (Drop.Expired && AllowDrop) {
			DropTower ();
		}
	}
}
