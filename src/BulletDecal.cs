/*
 * Keeps flat decal quads at impact points in one dynamic mesh, and each decal expires Duration
 * seconds after it is added. AddItem appends a decal sized between Size and twice Size and forces
 * a rebuild on the next LateUpdate. Otherwise LateUpdate prunes and rebuilds only every 25 s.
 * Rebuilds are skipped while the game view is hidden, and on even frames while tab activation
 * exceeds 0.1. lastUpdateTime is then left unchanged, so the rebuild is retried on a later frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rnd = UnityEngine.Random;

public class BulletDecal : MonoBehaviour
{
	public AudioSourceRandomizer Sound_Create;

	public UIGame GameUI;
	public float Size = 0.15f;
	public float Duration = 5f;

	public struct Instance
	{
		public Vector3 Position;
		public float TimeAdded;
		public float Size;
	}

	private List<Instance> items = new List<Instance>();

	public void AddItem(Vector3 pos)
	{
		var size = Size * (Rnd.value + 1);
		items.Add(new Instance()
		{
			Position = pos,
			TimeAdded = Time.time,
			Size = size,
		});

		// The value -1 marks a pending rebuild that bypasses the 25 s interval.
		lastUpdateTime = -1;
		if (Sound_Create != null) Sound_Create.Play();
	}

	private float lastUpdateTime;

	public void LateUpdate()
	{
		var shouldGenerate = true;
		if (GameUI != null)
		{
			if (!GameUI.GetIsGameVisible())
				shouldGenerate = false;
			else if (Time.frameCount % 2 == 0 && GameUI.GetTabActivation() > 0.1f)
				shouldGenerate = false;
		}

		// Pruning runs even when generation is skipped, so the list can shrink without the mesh
		// changing.
		if (lastUpdateTime == -1 || Time.time > lastUpdateTime + 25)
		{
			int deadC;
			for (deadC = 0; deadC < items.Count; deadC++)
			{
				var itm = items[deadC];
				// Items are appended in time order with a shared Duration, so the expired ones
				// always form a prefix.
				if (Time.time < itm.TimeAdded + Duration) break;
			}
			if (deadC > 0)
				items.RemoveRange(0, deadC);
			if (shouldGenerate)
			{
				UpdateMesh();
				lastUpdateTime = Time.time;
			}
		}
	}

	private Vector3[] vertices;
	private Vector2[] vuvs;
	private int[] indices;
	private int oldItemC;
	private static int[] _quadInds = new int[] { 0, 2, 1, 1, 2, 3 };

	public void UpdateMesh()
	{
		if (vertices == null || vertices.Length < items.Count * 4)
		{
			// Capacity gets 10 spare quads, so several additions fit before the next reallocation.
			var quadC = Mathf.Max(10, items.Count + 10);

			this.vertices = new Vector3[quadC * 4];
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
		while (oldItemC > items.Count)
		{
			var io = (oldItemC - 1) * _quadInds.Length;
			for (var i = 0; i < _quadInds.Length; i++)
				indices[io + i] = 0;

			oldItemC--;
		}

		for (var i = 0; i < items.Count; i++)
		{
			var itm = this.items[i];
			var vo = i * 4;

			var pos = itm.Position;
			// Height is replaced with the fraction of TimeAdded over a 50 s cycle. Decals added at
			// 120 s and 170 s both get y=0.4.
			pos.y = itm.TimeAdded / 50f % 1;
			for (var y = 0; y < 2; y++)
			{
				for (var x = 0; x < 2; x++)
				{
					// Unlike the uv layout, y here steps along world X and x along world Z.
					var vi = vo + y + x * 2;
					vertices[vi].x = pos.x + (y - 0.5f) * itm.Size;
					vertices[vi].y = pos.y;
					vertices[vi].z = pos.z + (x - 0.5f) * itm.Size;
				}
			}
		}

		var mf = GetComponent<MeshFilter>();
		if (mf.sharedMesh == null)
		{
			mf.sharedMesh = new Mesh() { name = "Decals" };
			mf.sharedMesh.MarkDynamic();
		}
		var msh = mf.sharedMesh;
		// A changed vertex count means the arrays were regrown, so uvs and triangles must be
		// reassigned along with the positions.
		if (msh.vertexCount != vertices.Length)
		{
			msh.Clear();

			msh.vertices = vertices;
			msh.uv = vuvs;
			msh.triangles = indices;
		}
		else
		{
			msh.vertices = vertices;
			if (needsIndicesUpdate)
				msh.triangles = indices;
		}
	}
}
