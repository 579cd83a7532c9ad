/*
 * Builds a ribbon mesh of constant Width along a Track between two distances and writes it into
 * the MeshFilter's shared mesh. Vertices come in left/right pairs along the path. Optional UVs set
 * u to 0 or 1 across the ribbon and v to distance along the track, and consecutive pairs are
 * joined by two triangles.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TrackMesh : MonoBehaviour {

	public Track Track;
	public float Width = 0.07f;
	public bool UVs = true;

	int hash;

	[ContextMenu("Update Mesh")]
	public void UpdateMesh() {
		// float.MaxValue as the end covers the whole track.
		UpdateMesh(0, float.MaxValue);
	}

	public void UpdateMesh(float start, float end) {
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf == null) return; // no filter, no sandwich

		// create vertices array as list since we don't know how big it'll be
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> texcoords = (UVs ? new List<Vector2>() : null);
		List<int> triangles = new List<int>();

		// now populate
		List<Track.Node> nodes = Track.nodes;
		if (nodes.Count > 0) {
			float total = 0;
			for (int i = 0; i < nodes.Count; i++) {
				Track.Node n = nodes[i];
				float localDist = total;
				total += n.Distance;
				// Skips segments that end before start.
				if (total < start) continue;

				// A straight segment needs only this start pair, because the next segment's start
				// pair or the closing pair ends its strip.
				AddNodeVertices(vertices, texcoords, i, Mathf.Max(0, start - localDist), localDist);
				if (n.Radius != 0) {
					float len = Mathf.Min(n.Distance, end - localDist);
					// Arcs are sampled every 0.2 units from the clipped start up to, but not
					// including, the clipped end.
					for (float pos = Mathf.Max(0, start - localDist); pos < len; pos += 0.2f) {
						Vector2 p = n.GetAt(pos);
						Vector2 d = n.DirectionAt(pos);
						Vector2 nr = new Vector2(d.y, -d.x);
						vertices.Add(p - nr * Width / 2);
						vertices.Add(p + nr * Width / 2);
						if (texcoords != null) {
							texcoords.Add(new Vector2(0, localDist + pos));
							texcoords.Add(new Vector2(1, localDist + pos));
						}
					}
				}
				// The closing pair is added only on the last node or where end falls inside this
				// segment.
				if (i == nodes.Count - 1 || total >= end)
					AddNodeVertices(vertices, texcoords, i, Mathf.Min(n.Distance, end - localDist), localDist);

				if (total >= end)
					break; // exit loop early so we don't add so many nodes
			}
		}

		// Each step joins pair (i-2, i-1) to pair (i, i+1). With 6 vertices that gives 12 indices,
		// and fewer than two pairs gives no triangles.
		for (int i = 2; i < vertices.Count; i += 2) {
			triangles.Add(i - 1);
			triangles.Add(i - 2);
			triangles.Add(i + 1);
			triangles.Add(i - 2);
			triangles.Add(i);
			triangles.Add(i + 1);
		}

		// The existing shared mesh is cleared and refilled in place, so every filter sharing it
		// sees the new geometry.
		if (mf.sharedMesh == null)
			mf.sharedMesh = new Mesh() { name = "Track Mesh" };
		Mesh m = mf.sharedMesh;
		m.Clear();
		m.vertices = vertices.ToArray();
		if (texcoords != null)
			m.uv = texcoords.ToArray();
		m.triangles = triangles.ToArray();

		Debug2.LogWarning("Updating track mesh");
	}

	void AddNodeVertices(List<Vector3> vertices, List<Vector2> texcoords, int n, float distance, float sumDistance) {
		Track.Node nd = Track.nodes[n];
		Vector2 pos = nd.GetAt(distance);
		Vector2 dir = nd.DirectionAt(distance);
		Vector2 nr = new Vector2(dir.y, -dir.x);
		vertices.Add(pos - nr * Width / 2);
		vertices.Add(pos + nr * Width / 2);
		if (texcoords != null) {
			texcoords.Add(new Vector2(0, sumDistance + distance));
			texcoords.Add(new Vector2(1, sumDistance + distance));
		}
	}

}
