/*
 * Draws in-flight bullets as stretched quads in one dynamic mesh and spawns impact splats and
 * decals when each bullet's flight time runs out. AddItem works out the flight duration from where
 * the ray meets a ground plane, and it marks the hit as blood when the end point is near the
 * Track. LateUpdate scans the list from the front, fires impact effects once per newly expired
 * item, trims items 0.2 s after their end, and rebuilds the mesh when an item was added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BulletBatch : MonoBehaviour
{
	private bool dirty;
	public BulletDecal Decal;
	public ParticleSystem[] Splats;
	public ParticleSystem BloodSplats;
	public BulletDecal BloodDecal;
	public Track Track;
	public UIGame GameUI;

	public float StretchFactor = 0.1f;


	public struct Instance
	{
		public Vector3 Position;
		public Vector3 Direction;
		public float TimeAdded;
		public float Duration;
		public float Size;
		public bool Blood;
	}

	private List<Instance> items = new List<Instance>();

	public void AddItem(Vector3 pos, Vector3 dir, float size, float time = -1)
	{
		if (time < 0)
			time = Time.time;
		// dir is used as a per-second velocity, so length is the time taken to reach y=0.1, capped
		// at 1.5. For example, pos.y=1.1 and dir.y=-2 give 0.5 s.
		var length = Mathf.Min((0.100f - pos.y) / dir.y, 1.5f);
		var altPos = pos + dir * length;
		var blood = false;
		if (BloodSplats != null)
		{
			var nearest = Track.GetNearestPoint(altPos);
			var planeDist = (nearest.GetWorldPositionAt(0) - altPos).XZ().sqrMagnitude;
			// A hit counts as blood when its horizontal distance to the nearest track point is
			// under 0.45.
			if (planeDist < 0.45f * 0.45f)
				blood = true;
		}
		if (!blood)
			length = Mathf.Min((0 - pos.y) / dir.y + UnityEngine.Random.value * 0.01f, 1.5f);

		items.Add(new Instance()
		{
			Position = pos,
			Direction = dir,
			TimeAdded = time,
			Duration = length,
			Size = size,
			Blood = blood,
		});

		dirty = true;
	}

	/// <summary>
	/// invalidC is the number of leading items whose impact effects have already fired. It is
	/// reduced by the count of items trimmed from the front, so it keeps pointing past the same
	/// items.
	/// </summary>
	private int invalidC;

	public void LateUpdate()
	{
		var isGameVisible = (GameUI == null || GameUI.GetIsGameVisible());
		int deadC;

		for (deadC = 0; deadC < items.Count; deadC++)
		{
			var itm = items[deadC];
			// The scan stops at the first item still flying, so only a prefix of items ordered by
			// end time counts as expired.
			if (Time.time < itm.TimeAdded + itm.Duration) break;
		}
		while (this.invalidC < deadC)
		{
			var itm = items[this.invalidC];
			var endPos = itm.Position + itm.Direction * itm.Duration;
			if (BloodSplats != null && itm.Blood)
			{
				// Particle bursts are skipped while the game view is hidden, but decals are still
				// added.
				if (isGameVisible)
				{
					BloodSplats.transform.position = endPos;
					BloodSplats.Emit(5);
				}
				if (BloodDecal != null)
					BloodDecal.AddItem(endPos);
			}
			else
			{
				if (isGameVisible)
				{
					for (var i = 0; i < Splats.Length; i++)
					{
						var splat = Splats[i];
						// Splats are placed at the impact's XZ at height 0.1.
						splat.transform.position = endPos.XZ().Y(0.1f);
						splat.Emit(5);
					}
				}
				if (Decal != null)
					Decal.AddItem(endPos);
			}
			this.invalidC++;
		}
		if (invalidC > 0)
		{
			int deadC2;
			for (deadC2 = 0; deadC2 < items.Count; deadC2++)
			{
				var itm = items[deadC2];
				// Items stay 0.2 s past their end before removal. Every removed item has already
				// fired, so invalidC never goes below zero.
				if (Time.time < itm.TimeAdded + itm.Duration + 0.2f) break;
			}
			if (deadC2 > 0)
			{
				items.RemoveRange(0, deadC2);
			}
			invalidC -= deadC2;
		}

		if (dirty)
		{
			UpdateMesh();
			dirty = false;
		}
	}


	private Vector3[] vertices;
	private Vector3[] vnormals;
	private Vector2[] vuvs;
	private int[] indices;
	private int oldItemC;
	private static int[] _quadInds = new int[] { 0, 2, 1, 1, 2, 3 };

	public void UpdateMesh()
	{
		// The arrays grow with 10 spare quads. Resetting oldItemC forces every triangle index to
		// be rewritten into the new array.
		if (vertices == null || vertices.Length < items.Count * 4)
		{
			var quadC = items.Count + 10;

			this.vertices = new Vector3[quadC * 4];
			this.vnormals = new Vector3[quadC * 4];
			this.vuvs = new Vector2[quadC * 4];
			this.indices = new int[quadC * _quadInds.Length];
			oldItemC = 0;

			for (var i = 0; i < quadC; i++)
			{
				var o = i * 4;
				for (var y = 0; y < 2; y++)
					for (var x = 0; x < 2; x++)
						this.vuvs[o + x + y * 2] = new Vector2(x, y);
			}
		}
		var needsIndicesUpdate = (oldItemC != items.Count);

		while (oldItemC < items.Count)
		{
			var io = oldItemC * _quadInds.Length;
			var vo = oldItemC * 4;
			for (var i = 0; i < _quadInds.Length; i++)
				indices[io + i] = vo + _quadInds[i];

			oldItemC++;
		}
		// Zeroing the indices of removed quads collapses their triangles onto vertex 0, so they
		// draw nothing.
		while (oldItemC > items.Count)
		{
			var io = (oldItemC - 1) * _quadInds.Length;
			for (var i = 0; i < _quadInds.Length; i++)
				indices[io + i] = 0;

			oldItemC--;
		}

		for (var i = 0; i < items.Count; i++)
		{
			var vo = i * 4;
			var itm = items[i];
			var timeSinceFly = Time.time - itm.TimeAdded;
			// The head is the current flight point and the tail is StretchFactor seconds behind
			// it, both clamped to Duration. The quad shrinks to a point once the tail reaches the
			// end as well.
			var pos = itm.Position + itm.Direction * Mathf.Min(itm.Duration, timeSinceFly);
			var stretchPos = itm.Position + itm.Direction * Mathf.Min(itm.Duration, timeSinceFly - StretchFactor);

			if (!itm.Blood)
			{
				// Non-blood positions are mirrored to negative y.
				pos.y = -pos.y;
				stretchPos.y = -stretchPos.y;
			}
			// The side vector is horizontal and perpendicular to the flight direction, and it
			// spreads the quad to width Size. A purely vertical direction gives zero width.
			var sideDir3 = Vector3.Cross(Vector3.up, itm.Direction);
			var sideDir = sideDir3.normalized;
			for (var y = 0; y < 2; y++)
			{
				for (var x = 0; x < 2; x++)
				{
					var vi = vo + x + y * 2;
					vertices[vi] = (x == 0 ? pos : stretchPos) + sideDir * (y - 0.5f) * itm.Size;
					vnormals[vi] = itm.Direction;
				}
			}
		}

		var mf = GetComponent<MeshFilter>();
		if (mf.sharedMesh == null)
		{
			mf.sharedMesh = new Mesh() { name = "Bullets" };
			mf.sharedMesh.MarkDynamic();
		}
		var msh = mf.sharedMesh;
		// A changed vertex count means the arrays were regrown, so every buffer is reassigned.
		// Otherwise only positions and normals are re-sent, plus the triangles when the item count
		// changed.
		if (msh.vertexCount != vertices.Length)
		{
			msh.Clear();

			msh.vertices = vertices;
			msh.normals = vnormals;
			msh.uv = vuvs;
			msh.triangles = indices;
		}
		else
		{
			msh.vertices = vertices;
			msh.normals = vnormals;
			if (needsIndicesUpdate)
				msh.triangles = indices;
		}

		var mr = GetComponent<MeshRenderer>();
		// Reading .material gives this renderer its own material instance, and its _StartTime is
		// stamped with the rebuild time.
		mr.material.SetFloat("_StartTime", Time.time);
	}
}
