/*
 * Spawns a planet when the player taps during the black-hole stage, at most once per
 * MinSpawnInterval seconds, and defers the gesture once a second finger touches.
 */
using UnityEngine;
using System;

public class BlackHoleTap : MonoBehaviour, IInteractionValid
{
	public UIGame GameUI;
	public StageBlackHole BlackHoleStage;
	public float MinSpawnInterval = 2f;

	public bool IsInteractionValid
	{
		get
		{
			return BlackHoleStage == GameUI.Game.Stage;
		}
	}
	public void BeginInteraction(Performance performance)
	{
		if (BlackHoleStage.BlackHole.TimeSinceSpawn > MinSpawnInterval)
		{
			// The direction has a random x in [-1, 1] and y of -1, so after normalizing and
			// scaling, the spawn point lies on the lower half of a circle of radius 3.5.
			BlackHoleStage.BlackHole.SpawnPlanet(new Vector2(UnityEngine.Random.Range(-1f, 1f), -1f).normalized * 3.5f);
		}
	}
	public void UpdateInteraction(Performance performance)
	{
		if (performance.TouchCount > 1)
		{
			performance.Defer(true);
		}
	}
	public void EndInteraction(Performance performance)
	{
	}
}
