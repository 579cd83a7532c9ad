using UnityEngine;

/// <summary>
/// The component's callbacks also run in the editor.
/// </summary>
[ExecuteInEditMode]
public class LockSphere : MonoBehaviour
{
	public Transform Sphere;
	public float Radius = 10;

}
