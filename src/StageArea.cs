/*
 * Draws Area as a thin wire box in the object's local XZ plane.
 */
using UnityEngine;

public class StageArea : MonoBehaviour
{
	public Rect Area;

	public void OnDrawGizmos()
	{
		using(new GizmosExt.GizmosMatrix(transform.localToWorldMatrix))
		{
			Gizmos.DrawWireCube(Area.center.Y(0), Area.size.Y(.1f));
		}
	}
}
