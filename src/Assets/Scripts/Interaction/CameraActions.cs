/*
 * Turns multi-touch gestures into camera changes. A pinch rescales the stage by the ratio of
 * finger spreads. Drag updates, cancels and ends are forwarded to the stage camera's WorldDrag,
 * but only when one exists and is active. Ending or cancelling the gesture turns stage id lerping
 * back on.
 */
using UnityEngine;

public class CameraActions : MonoBehaviour
{
	public UIGame GameUI;
	public Game Game
	{
		get
		{
			return this.GameUI.Game;
		}
	}
	public Stage Stage
	{
		get
		{
			return this.Game.Stage;
		}
	}
	public void UpdateInteraction(Performance performance)
	{
		float averageDistance = performance.AverageDistance;
		float oldAverageDistance = performance.OldAverageDistance;
		// A zero spread on either frame would make the ratio zero or infinite, so scaling is
		// skipped for that frame.
		if (averageDistance != 0f && oldAverageDistance != 0f)
		{
			// For example, a spread that grows from 100 to 120 gives a factor of 1.2.
			this.Game.ScaleStage(averageDistance / oldAverageDistance);
		}
		CameraDraggable worldDrag = this.Stage.Camera.WorldDrag;
		if (worldDrag != null && worldDrag.isActiveAndEnabled)
		{
			worldDrag.UpdateInteraction(performance);
		}
	}
	public void CancelInteraction(Performance performance)
	{
		CameraDraggable worldDrag = this.Stage.Camera.WorldDrag;
		if (worldDrag != null && worldDrag.isActiveAndEnabled)
		{
			worldDrag.CancelInteraction(performance);
		}
		this.Game.SetStageIdLerpEnable(true);
	}
	public void EndInteraction(Performance performance)
	{
		CameraDraggable worldDrag = this.Stage.Camera.WorldDrag;
		if (worldDrag != null && worldDrag.isActiveAndEnabled)
		{
			worldDrag.EndInteraction(performance);
		}
		// A press shorter than half a second passes 0.003 to DeltaStage. A longer press passes
		// 0.5.
		this.Game.DeltaStage((performance.TimeDown < 0.5f) ? 0.003f : 0.5f);
		this.Game.SetStageIdLerpEnable(true);
	}
}
