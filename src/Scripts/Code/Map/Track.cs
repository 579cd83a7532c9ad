/*
 * Describes a 2D path as a list of segments. Each segment is a straight line or a circular arc
 * starting at Position with heading Direction, running Distance along the path with a signed
 * Radius. TrackPosition walks the list by node index and offset, and the Track queries build one
 * from the start and map results through the transform. GetNearestPoint starts at the nearest node
 * start and refines by projecting onto the local tangent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public partial class Track : MonoBehaviour {

	[Serializable]
	public partial struct Node {
		public Vector2 Position;
		public Vector2 Direction;
		public float Distance;
		public float Radius;

		/// <summary>
		/// For an arc, t is the swept angle dst/|Radius|. b is Direction turned right for positive
		/// Radius and left for negative Radius, so at t = π/2 with radius 2 the point is Position +
		/// 2a + 2b.
		/// </summary>
		public Vector2 GetAt(float dst) {
			if (Radius == 0) return Position + Direction * dst;
			Vector2 a = Direction;
			Vector2 b = new Vector2(Direction.y, -Direction.x) * (Radius < 0 ? -1 : 1);
			float r = Mathf.Abs(Radius);
			float t = dst / r;
			return Position + (a * Mathf.Sin(t) + b * (1 - Mathf.Cos(t))) * r;
		}

		/// <summary>
		/// This is the derivative of GetAt along the arc, and it stays unit length when Direction
		/// is.
		/// </summary>
		public Vector2 DirectionAt(float dst) {
			if (Radius == 0) return Direction;
			Vector2 a = Direction;
			Vector2 b = new Vector2(Direction.y, -Direction.x) * (Radius < 0 ? -1 : 1);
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

	/// <summary>
	/// Subtracts whole segment lengths until distance falls inside one, and the last node takes any
	/// overshoot. With lengths 3, 4 and 5, a distance of 8 gives node 2 with distance 1.
	/// </summary>
	int GetNode(ref float distance) {
		int n = 0;
		for (; n < nodes.Count - 1; n++) {
			Node node = nodes[n];
			float len = node.Distance;
			if (distance <= len) break;
			distance -= len; // go to next node
		}
		return n;
	}

	/// <summary>
	/// A cursor made of a segment index and a distance into that segment. Add clamps only at the
	/// upper end and Sub only at the lower end, so a negative Add can leave NodePos below 0.
	/// </summary>
	public struct TrackPosition {
		public Track Track;
		public int NodeId;
		public float NodePos;

		public TrackPosition(Track track, float pos = 0) {
			Track = track;
			NodeId = 0;
			NodePos = 0;
			// A zero or negative pos leaves the cursor at the track start.
			if (pos > 0) Add(pos);
		}

		public bool AtEnd {
			get {
				// Being within 0.001 of the last node's end counts as the end.
				return NodeId == Track.nodes.Count - 1 && NodePos >= Track.nodes[NodeId].Distance - 0.001f;
			}
		}

		public void Add(float dist) {
			NodePos += dist;
			// The strict comparison keeps a position exactly at a node's end on that node instead
			// of moving it to the next node at 0.
			while (NodeId < Track.nodes.Count - 1 && NodePos > Track.nodes[NodeId].Distance) {
				NodePos -= Track.nodes[NodeId].Distance;
				NodeId++;
			}
			// Only matters on the last node: adding past the track stops at its end.
			NodePos = Mathf.Min(NodePos, Track.nodes[NodeId].Distance);
		}

		public void Sub(float dist) {
			NodePos -= dist;
			while (NodeId > 0 && NodePos < 0) {
				NodeId--;
				NodePos += Track.nodes[NodeId].Distance;
			}
			NodePos = Mathf.Max(NodePos, 0);
		}

		public void GetLocalPosDir(float xOff, out Vector2 pos, out Vector2 dir) {
			Track.nodes[NodeId].GetPosDirAt(NodePos, out pos, out dir);
			if (xOff != 0) {
				// Offsets along the left normal (-dir.y, dir.x), the same side GetLocalPositionAt
				// uses.
				pos.x += -dir.y * xOff;
				pos.y += dir.x * xOff;
			}
		}

		public Vector3 GetLocalPositionAt(float xOff = 0) {
			Node n = Track.nodes[NodeId];
			Vector2 pos = n.GetAt(NodePos);
			if (xOff != 0) {
				Vector2 dir = n.DirectionAt(NodePos);
				pos += new Vector2(-dir.y, dir.x) * xOff;
			}
			return pos;
		}

		public Vector3 GetLocalDirectionAt() {
			return Track.nodes[NodeId].DirectionAt(NodePos);
		}

		public Vector3 GetWorldPositionAt(float xOff = 0) {
			return Track.transform.TransformPoint(GetLocalPositionAt(xOff));
		}

		public Vector3 GetWorldDirectionAt() {
			return Track.transform.TransformDirection(GetLocalDirectionAt());
		}

		public float GetModifier(float xPosition) {
			Node node = Track.nodes[NodeId];
			if (node.Radius == 0) return 1;
			// For positive Radius the arc's center lies opposite the positive-offset side, so
			// Radius 10 and xPosition 2 give 10/12, about 0.83.
			return node.Radius / (xPosition + node.Radius);
		}
	}

	public Vector3 GetPositionAt(float distance, float xOff = 0) {
		if (nodes.Count == 0) return transform.position;
		TrackPosition pos = new TrackPosition(this);
		// Add clamps, so a distance past the end yields the end point and a negative distance
		// yields the start.
		pos.Add(distance);
		return transform.TransformPoint(pos.GetLocalPositionAt(xOff));
	}

	public Vector3 GetDirectionAt(float distance) {
		if (nodes.Count == 0) return transform.up;
		TrackPosition pos = new TrackPosition(this);
		pos.Add(distance);
		return transform.TransformDirection(pos.GetLocalDirectionAt());
	}

	/// <summary>
	/// Finds the segment containing from. An arc returns its start and a straight segment its end;
	/// with a straight of length 3 then an arc of length 4, from 5 returns 3. If from is at or past
	/// the total length, from is returned unchanged.
	/// </summary>
	public float GetNextInflecton(float from) {
		float dist = 0;
		for (int i = 0; i < nodes.Count; i++) {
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

	public TrackPosition GetNearestPoint(Vector3 position) {
		if (nodes.Count == 0) return new TrackPosition(this);
		float len = 0;
		int closest = -1;
		float closest_sq = float.MaxValue;
		Vector2 pos = (transform.InverseTransformPoint(position)).XY();
		// Seeds the search with the node whose start point is nearest, ignoring arc interiors.
		for (int i = 0; i < nodes.Count; i++) {
			Node node = nodes[i];
			Vector2 p = node.Position;
			float d_sq = (p - pos).sqrMagnitude;
			if (d_sq < closest_sq) {
				closest = i;
				closest_sq = d_sq;
			}
			len += node.Distance;
		}
		TrackPosition tpos = new TrackPosition(this);
		tpos.NodeId = closest;
		tpos.NodePos = 0;
		{
			Vector2 nodePosition;
			Vector2 nodeDirection;
			// Up to five steps move along the local tangent by the projected offset, stopping
			// within 0.05. Each step can cross node boundaries and is clamped at the track ends.
			for (int i = 0; i < 5; i++) {
				tpos.GetLocalPosDir(0, out nodePosition, out nodeDirection);
				float dot = Vector3.Dot(pos - nodePosition, nodeDirection);
				if (dot > 0.05f)
					tpos.Add(dot);
				else if (dot < -0.05f) {
					tpos.Sub(-dot);
				} else break;
			}
		}
		return tpos;
	}
}
