/*
 * Works like the 2D path, but an arc bends from Direction toward the stored RDirection. Queries
 * locate a segment from the start distance with GetNode, with no cursor type. GetNearestPoint
 * returns a distance along the track rather than a position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Track3D : MonoBehaviour {

	[Serializable]
	public struct Node {
		public Vector3 Position;
		public Vector3 Direction;
		public float Distance;
		public float Radius;
		/// <summary>
		/// Second basis vector of the arc's plane. The arc always bends toward it, because GetAt
		/// and DirectionAt use only |Radius|.
		/// </summary>
		public Vector3 RDirection;

		public Vector3 GetAt(float dst) {
			if (Radius == 0) return Position + Direction * dst;
			Vector3 a = Direction;
			Vector3 b = RDirection;
			float r = Mathf.Abs(Radius);
			float t = dst / r;
			return Position + (a * Mathf.Sin(t) + b * (1 - Mathf.Cos(t))) * r;
		}

		public Vector3 DirectionAt(float dst) {
			if (Radius == 0) return Direction;
			Vector3 a = Direction;
			Vector3 b = RDirection;
			float t = dst / Mathf.Abs(Radius);
			return a * Mathf.Cos(t) + b * Mathf.Sin(t);
		}
	}

	public System.Action OnChanged; // notify that the track has changed

	public List<Node> nodes = new List<Node>();

	int hash;

	/// <summary>
	/// Gets the length of the track
	/// </summary>
	public float Length {
		get {
			float len = 0;
			for (int i = 0; i < nodes.Count; i++) {
				len += nodes[i].Distance;
			}
			return len;
		}
	}

	int GetNode (ref float distance) {
		int n = 0;
		for(; n < nodes.Count - 1; n++) {
			Node node = nodes[n];
			float len = node.Distance;
			if (distance <= len) break;
			distance -= len; // go to next node
		}
		return n;
	}

	public Vector3 GetPositionAt(float distance, float xOff = 0) {
		if (nodes.Count == 0) return transform.position;
		// GetNode does not clamp, so distances past the end continue the last segment's line or
		// circle and negative ones extend back from the first segment.
		int n = GetNode(ref distance);
		Node node = nodes[n];
		Vector3 pos = node.GetAt(distance);
		if (xOff != 0) {
			// Only x and y of the direction are used, so the sideways offset lies in the local XY
			// plane.
			Vector2 dir = node.DirectionAt(distance);
			pos += new Vector3(-dir.y, dir.x, 0) * xOff;
		}
		return transform.TransformPoint(pos);
	}

	public Vector3 GetDirectionAt(float distance) {
		if (nodes.Count == 0) return transform.up;
		int n = GetNode(ref distance);
		Node node = nodes[n];
		return transform.TransformDirection(node.DirectionAt(distance));
	}

	/// <summary>
	/// Same search as the 2D track: an arc returns its start, a straight segment its end, and from
	/// is returned unchanged past the end.
	/// </summary>
	public float GetNextInflecton(float from) {
		float dist = 0;
		for(int i = 0; i < nodes.Count; i++) {
			Node n = nodes[i];
			float d = n.Distance;
			if (dist + d > from) {
				if (n.Radius != 0)
					return dist;
				return dist + d;
			}
			dist += d;
		}
		return from;
	}

	public float GetModifier(float distance, float xPosition) {
		if (nodes.Count == 0) return 1;
		int n = GetNode(ref distance);
		Node node = nodes[n];
		if (node.Radius == 0) return 1;
		return node.Radius / (xPosition + node.Radius);
	}

	Vector2 Normal(Vector2 vec) {
		return new Vector2(vec.y, -vec.x);
	}

	Vector2 Collide(Vector2 t0p, Vector2 t0d, Vector2 t1p, Vector2 t1d) {
		Vector2 n = Normal(t0d);
		return t1p + t1d * Vector2.Dot(n, t0p - t1p) / Vector2.Dot(t1d, n);
	}

	public float GetNearestPoint(Vector3 position) {
		float distance = 0;
		float dist = 0;
		float closest = float.MaxValue;
		// Coarse pass in world space: each step advances by the current distance to the target and
		// keeps the closest sample. It stops within 1 unit or past Length; with no nodes the
		// result is 0.
		while(distance < Length) {
			Vector3 here = GetPositionAt(distance, 0);
			float d = Vector3.Distance(here, position);
			if (d < closest) {
				dist = distance;
				closest = d;
			}
			if (d < 1) break;
			distance += d;
		}
		// Five steps each move dist by the projection onto the world direction at dist. dist is
		// not clamped, so it can end below 0 or above Length.
		for (int i = 0; i < 5; i++) {
			Vector3 here = GetPositionAt(dist, 0);
			Vector3 dir = GetDirectionAt(dist);
			float dot = Vector3.Dot(position - here, dir);
			dist += dot;
		}
		return dist;
	}
}
