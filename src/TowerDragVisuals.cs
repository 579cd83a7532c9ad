/*
 * Once FadeOut is called, waits 0.15 seconds, moves the object down local y by an eased amount
 * until 0.6 seconds, then destroys it.
 */
using UnityEngine;

public class TowerDragVisuals : MonoBehaviour
{
	public MeshRenderer Shadow;


	/// <summary>
	/// -1 marks that no fade has started.
	/// </summary>
	private float fadeOutTime = -1f;


	public float TimeSinceFadeOut
	{
		get
		{
			return Time.time - this.fadeOutTime;
		}
	}

	public bool IsFadingOut
	{
		get
		{
			return this.fadeOutTime != -1f;
		}
	}

	public void FadeOut()
	{
		this.fadeOutTime = Time.time;
	}

	public void Update()
	{
		if (this.IsFadingOut)
		{
			const float waitTime = 0.15f;
			const float time = 0.6f;
			const float power = 2f;

			float k0 = Mathf2.Unlerp(waitTime, time, this.TimeSinceFadeOut);
			transform.localPosition = new Vector3(0, -1, 0) * Easing.PowerIn(0f, 2f, power, k0);
			if (k0 >= 1f)
			{
				Destroy(gameObject);
			}
		}
	}
}
