/*
 * Pans the camera across the XZ plane by the finger movement projected onto y = 0. The position is
 * limited so the view stays over ContentArea. After release, Update lets the camera glide for up
 * to one second with decaying velocity while easing it back into bounds. Cancelling snaps the
 * camera back to where the drag began. A non-zero startPos marks a drag as active.
 */
using UnityEngine;

public class WorldDrag : CameraDraggable
{
	public Camera Camera;
	public Rect ContentArea = new Rect(0, 0, 10, 10);
	public float ContentHeight = 0.5f;

	private Vector2 startPos;
	private Vector2 velocity;

	private float dragActiveTime;

	public bool DragActive
	{
		get
		{
			return this.startPos != Vector2.zero;
		}
	}

	public float TimeSinceDrag
	{
		get
		{
			return Time.time - this.dragActiveTime;
		}
	}

	public override void UpdateInteraction(Performance performance)
	{
		Camera mainCamera = Camera.main;
		if (mainCamera == null)
            return;

		Vector3 post1 = mainCamera.ScreenPointToRay(performance.OldPosition).ProjectTo(Vector3.up, 0f);
		Vector3 post2 = mainCamera.ScreenPointToRay(performance.CurrentPosition).ProjectTo(Vector3.up, 0f);

		this.dragActiveTime = Time.time;

		if (!this.DragActive)
			this.startPos = this.Camera.transform.position.XZ();

		// The camera moves opposite to the finger, so the world point under the finger stays put.
		Vector2 delta = (post2 - post1).XZ();
		Vector2 oldPos = this.Camera.transform.position.XZ();
		Rect rect = this.GetWorldRect(oldPos);

		oldPos = Mathf2.SoftClamp(oldPos, -delta, rect, 3f);

		// A faster new sample replaces the stored velocity, and a slower one is blended 70% in.
		// This keeps a flick from being lost in a slow last frame.
		Vector2 newVelocity = -delta / Time.deltaTime;
		if (newVelocity.sqrMagnitude > this.velocity.sqrMagnitude)
		{
			this.velocity = newVelocity;
		}
		else
		{
			this.velocity = Vector2.Lerp(this.velocity, newVelocity, 0.7f);
		}
		this.Camera.transform.position = oldPos.Y(this.Camera.transform.position.y);
	}

	public override void CancelInteraction(Performance performance)
	{
		if (this.startPos != Vector2.zero)
		{
			this.Camera.transform.position = this.startPos.Y(this.Camera.transform.position.y);
			this.startPos = new Vector2(0f, 0f);
			this.dragActiveTime = Time.time;
		}
	}

	public override void EndInteraction(Performance performance)
	{
		if (this.startPos != Vector2.zero)
		{
			this.startPos = new Vector2(0f, 0f);
			this.dragActiveTime = Time.time;
		}
	}

	public void Update()
	{
		// Gliding runs only within one second of the last drag activity.
		if (!this.DragActive && this.TimeSinceDrag < 1f)
		{
			if (!this.Camera.isActiveAndEnabled)
				return;

			
			Vector2 pos = this.Camera.transform.position.XZ();
			Rect rect = this.GetWorldRect(pos);
			// The in-bounds target is taken before the velocity step, and the position eases
			// toward it.
			Vector2 clamped = new Vector2(Mathf.Clamp(pos.x, rect.xMin, rect.xMax), Mathf.Clamp(pos.y, rect.yMin, rect.yMax));
			pos = Mathf2.SoftClamp(pos, this.velocity * Time.deltaTime, rect, 2f);
			this.velocity = Easing.PowerEase(this.velocity, Vector2.zero, 5f, Time.deltaTime * 6f);
			pos = Easing.PowerEase(pos, clamped, 3f, Time.deltaTime * 5f);
			this.Camera.transform.position = pos.Y(this.Camera.transform.position.y);
		}
	}

	/// <summary>
	/// Midpoints of the four viewport edges.
	/// </summary>
	private static Vector2[] _vdirs = new Vector2[]
	{
		new Vector2(0f, 0.5f),
		new Vector2(0.5f, 0f),
		new Vector2(1f, 0.5f),
		new Vector2(0.5f, 1f)
	};

	/// <summary>
	/// Projects the edge midpoints onto the ContentHeight plane as offsets from relativeTo. It then
	/// shrinks ContentArea by those offsets, so the view edges stay inside the content. For
	/// example, content x 0..10 with view offsets −3..3 gives camera x 3..7. Offsets of −6..6 give
	/// 6..4, which collapses to 5.
	/// </summary>
	private Rect GetWorldRect(Vector2 relativeTo)
	{
		float xMin = float.MaxValue;
		float yMin = float.MaxValue;
		float xMax = float.MinValue;
		float yMax = float.MinValue;
		
		for (int i = 0; i < 4; i++)
		{
			Vector2 offset = Mathf2.ProjectToY(Camera.ViewportPointToRay(_vdirs[i]), this.ContentHeight).XZ() - relativeTo;
			xMin = Mathf.Min(xMin, offset.x);
			yMin = Mathf.Min(yMin, offset.y);
			xMax = Mathf.Max(xMax, offset.x);
			yMax = Mathf.Max(yMax, offset.y);

		}
		Rect rect = this.ContentArea;
		xMin = rect.xMin - xMin;
		xMax = rect.xMax - xMax;
		yMin = rect.yMin - yMin;
		yMax = rect.yMax - yMax;
		if (xMin > xMax)
			xMin = xMax = (xMin + xMax) / 2f;
		if (yMin > yMax)
			yMin = yMax = (yMin + yMax) / 2f;

		return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
	}

	private Vector3 ProjectToY(Vector3 origin, Vector3 direction, float yConst)
	{
		return origin + direction * (yConst - origin.y) / direction.y;
	}

	private Vector3 ProjectToY(Ray ray, float yConst)
	{
		return this.ProjectToY(ray.origin, ray.direction, yConst);
	}

	/// <summary>
	/// Draws ContentArea in the XZ plane at y 0, with a height of 0.2.
	/// </summary>
	public void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireCube(ContentArea.center.Y(0f), ContentArea.size.Y(0.2f));
	}
}
