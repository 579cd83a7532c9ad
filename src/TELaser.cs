/*
 * Animates laser beams from this object toward a target grunt in three timed phases: one second of
 * charge-in before the trigger time, one second of sustain, and a 0.2 s fade. LateUpdate scales
 * and aims each Visuals transform; UpdateMesh then builds one camera-facing ribbon strip per
 * active visual into a shared dynamic mesh. Vertex and index lists are static, so every laser
 * reuses them and each call clears the vertices.
 */
using UnityEngine;
using System.Collections.Generic;

public class TELaser : TEffect, ITE_Target
{
	public Transform[] Visuals;
	public float BeamWidthInitial = .2f;
	public float BeamWidthSustained = .2f;
	public float BeamWidthFadeInL = 10;
	public float BeamSpiralLength = 6;
	public float BeamSpiralRotateRate = -40;
	MeshFilter filter;
	float triggerTime;
	
	public Grunt Target { get; set; }

	public static readonly int[] _segInds = new[]{0, 2, 1, 1, 2, 3};
	static List<Vector3> vertices = new List<Vector3>();
	static List<int> indices = new List<int>();

	public override void Trigger(float time)
	{
		// Accepts a trigger time less than a second in the future; otherwise it drops the target.
		if(Time.time > time - 1)
			triggerTime = time;
		else Target = null;
		base.Trigger(time);
	}

	public void LateUpdate()
	{
		// The sound plays only in the frame that crosses triggerTime.
		if(Time.time - Time.deltaTime < triggerTime && Time.time >= triggerTime && ShootAudio != null) ShootAudio.Play(transform.position);

		var tt = triggerTime;
		var tChargeIn = Mathf2.Unlerp(tt-1, tt, Time.time);
		var tSustain = Mathf2.Unlerp(tt, tt+1, Time.time);
		var tFadeOut = Mathf2.Unlerp(tt+1, tt+1.2f, Time.time);
		var localScale = new Vector3(.3f, .3f, .1f);
		// Chained lerps: grow to 1 during charge, push toward 1.5 and then settle toward 0.8
		// during sustain, shrink to 0 during the fade.
		localScale = Vector2.Lerp(localScale.XY(), new Vector2(1.0f, 1.0f),				Easing.PowerOut (0, 1, 2, tChargeIn)).Z(localScale.z);
		localScale = Vector2.Lerp(localScale.XY(), new Vector2(1.5f, 1.5f),				Easing.PowerOut (0, 1, 4, tSustain)).Z(localScale.z);
		localScale = Vector2.Lerp(localScale.XY(), new Vector2(0.8f, 0.8f),				Easing.PowerIn  (0, 1, 1, tSustain)).Z(localScale.z);
		localScale = Vector2.Lerp(localScale.XY(), new Vector2(0.0f, 0.0f),				Easing.PowerIn  (0, 1, 1, tFadeOut)).Z(localScale.z);
		var activeScale = Easing.PowerInOut(localScale.z, .2f, 2, tChargeIn);

		var tgtPos = Vector3.zero;
		if(Target != null)
		{
			tgtPos = Target.GetPositionIn(0);
		}

		for(int i = 0; i < Visuals.Length; i++)
		{
			var v = Visuals[i];
			v.gameObject.SetActive(tChargeIn > 0 && tFadeOut < 1);
			if(v.gameObject.activeInHierarchy)
			{
				if(Target != null)
				{
					var p = tgtPos;
					// Per-beam jitter is seeded by triggerTime and index, so it stays fixed for
					// one shot.
					p += new Vector3(Mathf.Sin(triggerTime * 300 + i), Mathf.Cos(triggerTime * 180 + i), 0) * .2f;
					// Length eases from the charge value to the full target distance; each beam
					// starts 0.04 s after the previous one.
					localScale.z = Mathf.Lerp(activeScale, Vector3.Distance(transform.position, tgtPos), Mathf2.Unlerp(0, .2f+i*.04f, tSustain));
					v.LookAt(p);
				}
				else
				{
					// Without a target the beam keeps extending at 30 units per second.
					localScale.z = v.localScale.z + Time.deltaTime * 30;
				}
				v.localScale = localScale;
			}
		}

		UpdateMesh(tSustain, 1-tFadeOut);
	}

	public void UpdateMesh(float time, float activation)
	{
		var filter = GetComponent<MeshFilter>();
		if(filter == null) return;
		var camera = Scene.Instance.CameraManager.MainCamera;

		// collect vertices
		for(int i = 0; i < Visuals.Length; i++)
		{
			var visual = Visuals[i];
			if(!visual.gameObject.activeInHierarchy) continue;
			var pos = transform.InverseTransformPoint(visual.position);
			var forward = transform.InverseTransformDirection(visual.forward);
			var up = transform.InverseTransformDirection(visual.up);
			var right = transform.InverseTransformDirection(visual.right);
			if(camera != null)
			{
				// Replaces right with a vector perpendicular to both the beam and the camera
				// offset, so the ribbon faces the viewer.
				var n = Vector3.Cross(forward, transform.position - camera.transform.position);
				right = n.normalized;
			}
			var scale = visual.localScale;

			var length = scale.z;
			// At full activation the width eases from initial to sustained; as activation drops it
			// moves toward twice the sustained width.
			var thickness = Easing.PowerIn(BeamWidthSustained*2, Easing.PowerOut(BeamWidthInitial, BeamWidthSustained, 6, time), 3, activation);
			var angle = Time.time * BeamSpiralRotateRate;
			// With several beams, duplicated end pairs join them into one strip through zero-area
			// triangles.
			if(Visuals.Length > 1) for(int j = 0; j < 2; j++)
			vertices.Add(pos);
			// Adds a vertex pair every 0.2 units. Width ramps in over BeamWidthFadeInL, and the
			// sine offset along right makes the spiral wobble.
			for(float l = 0; l < length; l += .2f)
			{
				var fadeOut = 1-Mathf.Clamp01(l / BeamWidthFadeInL);
				var th = thickness * (1-fadeOut*fadeOut*fadeOut*fadeOut);
				var a = angle + l * BeamSpiralLength;
				var r = new Vector2(Mathf.Sin(a), 0);
				var p = pos + forward * l + (right * r.x + up * r.y) * th;
				for(var j = 0; j < 2; j++)
				{
					// The two vertices of a pair sit activation² × 0.04 apart along right.
					var off = right * ((j-.5f) * activation * activation);
					vertices.Add(p+off*.04f);
				}
			}
			if(Visuals.Length > 1) for(int j = 0; j < 2; j++)
			vertices.Add(pos+forward*length);
		}

		if(filter.sharedMesh == null)
		{
			filter.sharedMesh = new UnityEngine.Mesh { name = "Laser" };
			filter.sharedMesh.MarkDynamic();
		}
		var m = filter.sharedMesh;
		// n pairs make n-1 quads, each with two triangles from _segInds shifted by 2 per segment.
		// Example: 4 vertices give indices 0,2,1,1,2,3.
		var segCount = Mathf.Max(vertices.Count/2-1, 0);
		// Triangles are rebuilt only when the segment count changes, by trimming or extending the
		// shared index list; otherwise positions are overwritten in place.
		if(m.triangles.Length != segCount*_segInds.Length)
		{
			var oldCount = indices.Count/_segInds.Length;
			if(segCount < oldCount) indices.RemoveRange(segCount*_segInds.Length, (oldCount-segCount)*_segInds.Length);
			else for(int i = oldCount; i < segCount; i++)
			{
				var u = i * 2;
				for(int j = 0; j < _segInds.Length; j++)
				    indices.Add(_segInds[j] + u);
			}
			m.Clear();
			m.vertices = vertices.ToArray();
			m.triangles = indices.ToArray();
		}
		else
		{
			var va = m.vertices;
			for(int i = 0; i < va.Length; i++)
				va[i] = vertices[i];
			m.vertices = va;
		}

		vertices.Clear();
	}
}
