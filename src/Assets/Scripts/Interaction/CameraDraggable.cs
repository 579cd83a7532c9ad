/*
 * Base for camera drag handlers that CameraActions forwards its update, cancel and end calls to.
 */
using UnityEngine;

public abstract class CameraDraggable : MonoBehaviour
{
	public abstract void UpdateInteraction(Performance performance);
	public abstract void CancelInteraction(Performance performance);
	public abstract void EndInteraction(Performance performance);
}
