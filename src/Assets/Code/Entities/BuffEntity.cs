/*
 * A draggable effect that buffs towers near it. UpdateDrag moves it and keeps it Powering. While
 * Powering, Update enlists each non-box tower within 4 units once the stage scale is near one.
 * After EndDrag, and once Duration has passed, Update asks the stage to end the buff. End releases
 * every tower, and two seconds later the object removes itself. LateUpdate drops towers that left
 * range and animates the rings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BuffEntity : MonoBehaviour
{
	/// <summary>
	/// Seconds for ring strength to ease from 0 to 1 after startTime; DepleteDuration is the fade
	/// after endTime.
	/// </summary>
	public const float PowerDuration = 0.5f;
	public const float DepleteDuration = 0.3f;

	public Stage Stage;

	public ParticleSystem BuffParticlesPrefab;

	public CircleRenderer[] Rings;

	/// <summary>
	/// Counted from the first drag, not from EndDrag, so after a long drag the buff can end on the
	/// first Depleting frame.
	/// </summary>
	public float Duration;

	public enum Modes
	{
		None,
		Powering,
		Depleting,
	}

	Modes mode;

	float startTime, endTime;

	public struct Instance
	{
		public Tower Tower;
		public ParticleSystem Particles;
	}

	List<Instance> buffedTowers = new List<Instance>();

	// Use this for initialization
	public void Initialise (Stage stage)
	{
		Stage = stage;
	}

	public void UpdateDrag (Vector3 pos)
	{
		this.transform.localPosition = pos;
		// Only the first drag sets startTime, so both the power-up ease and Duration count from
		// it.
		if (startTime == 0) {
			startTime = Time.time;
		}
		mode = Modes.Powering;
	}

	public void EndDrag ()
	{
		mode = Modes.Depleting;
	}

	public void Update ()
	{
		switch (mode) {
		case Modes.Powering:
			// Enlisting waits until the stage scale is within about 0.32 of one, which is a
			// squared distance under 0.1.
			if ((Stage.transform.localScale - Vector3.one).sqrMagnitude < 0.1f) {
				for (int i = 0; i < Stage.Towers.Count; i++) {
					Tower tower = Stage.Towers [i];
					var inRange = InRange (tower);
					if (inRange && IndexOf (tower) == -1) {
						AddTower (tower);
					}
				}
			}
			break;
		case Modes.Depleting:
			// The endTime check stops further end requests once End has run.
			if (endTime == 0 && Time.time - startTime > Duration) {
				Stage.EndBuff (this);
			}
			break;
		}

		if (endTime > 0 && Time.time - endTime > 2.0f) {
			OnDestroy ();
			Destroy (gameObject);
		}
	}

	void OnDestroy ()
	{
		for (int i = 0; i < buffedTowers.Count; i++) {
			// Passing i-- removes index 0 on each pass, so the list empties from front to back.
			RemoveTower (i--);
		}
	}

	public void LateUpdate ()
	{
		var strength = Easing.PowerOut (0.0f, 1.0f, 3.0f, Mathf.InverseLerp (0.0f, PowerDuration, Time.time - startTime));
		if (endTime > 0) {
			strength *= Easing.PowerIn (1.0f, 0, 3.0f, Mathf.InverseLerp (0, DepleteDuration, Time.time - endTime));
		}
		for (int i = 0; i < buffedTowers.Count; i++) {
			Instance instance = buffedTowers [i];
			Tower tower = instance.Tower;
			if (tower == null || !InRange (tower)) {
				RemoveTower (i--);
			}
		}


		for (int i = 0; i < Rings.Length; i++) {
			// Each ring gets its own phase in the 3-second cycle; with 3 rings the offsets are 0,
			// 1 and 2 seconds.
			var t0 = i / (float)Rings.Length;
			var t = (Time.time + t0 * 3) % 3;

			Rings [i].OuterRadius = Easing.PowerOut (1, 4.5f, 4, Mathf.InverseLerp (0, 3, t)) * strength;
			Rings [i].InnerRadius = Mathf.Max (0, Rings [i].OuterRadius - Easing.PowerOut (0, 1.2f, 2, Mathf.InverseLerp (0, 2, t)) * Easing.PowerIn (1, 0.5f, 3, Mathf.InverseLerp (2, 3, t)));

			Rings [i].transform.localRotation = Quaternion.AngleAxis (Time.time * 40 + t0 * 360, Vector3.forward);

			var renderer = Rings [i].GetComponent<MeshRenderer> ();
			renderer.material.color = new Color (1, 0.9f, 0.6f, 1) * Easing.PowerOut (0, 0.5f, 2, Mathf.InverseLerp (0, 1.8f, t) * Mathf.InverseLerp (3, 2, t)) * strength;
		}
	}

	int IndexOf (Tower tower)
	{
		for (int i = 0; i < buffedTowers.Count; i++) {
			if (buffedTowers [i].Tower == tower)
				return i;
		}
		return -1;
	}

	void AddTower (Tower tower)
	{
		var instance = new Instance {
			Tower = tower,
			Particles = BuffParticlesPrefab != null ? BuffParticlesPrefab.Instantiate (tower.transform) : null,
		};
		buffedTowers.Add (instance);

		if (instance.Particles != null) {
			instance.Particles.transform.localPosition = (Vector3.up * 0.5f + tower.Type.ShowOffOffset);
		}

		RegisterTower (tower, true);
	}

	void RemoveTower (int index)
	{
		var instance = buffedTowers [index];
		if (instance.Particles != null) {
			var emission = instance.Particles.emission;
			emission.enabled = false;
			// Emission stops at once, but the particle object lives 0.8 s longer so particles
			// already emitted can finish.
			Destroy (instance.Particles.gameObject, 0.8f);
		}
		if (instance.Tower != null) {
			RegisterTower (instance.Tower, false);
		}
		buffedTowers.RemoveAt (index);
	}

	void RegisterTower (Tower tower, bool enabled)
	{
		tower.SetBuffed (enabled);
	}

	bool InRange (Tower tower)
	{
		if (tower is TowerBox)
			return false;
		// A squared distance under 16 means within 4 world units; box towers are never in range.
		return (tower.transform.position - transform.position).sqrMagnitude < 16.0f;
	}

	public void End ()
	{
		if (endTime == 0)
			endTime = Time.time;
		OnDestroy ();
		var emitters = GetComponentsInChildren<ParticleSystem> ();
		for (int i = 0; i < emitters.Length; i++) {
			var emission = emitters [i].emission;
			emission.enabled = false;
		}
	}

	public bool IsBuffed (Tower tower)
	{
		return IndexOf (tower) >= 0;
	}

	public float EstimateAdditionalBaseIncome ()
	{
		var addition = 0.0f;
		for (int i = 0; i < buffedTowers.Count; i++) {
			addition += buffedTowers [i].Tower.EstimateIncomePerSecond ();
		}
		return addition;
	}

}
