/*
 * Unregisters itself from its Stage when destroyed, if it has one.
 */
using UnityEngine;

public class StageEntity : MonoBehaviour
{
	[HideInInspector]
	public Stage Stage;

	public void OnDestroy()
	{
		if(Stage != null) Stage.RemoveItem(this);
	}
}
