/*
 * Moves a ship along a track at Speed, waits a random DelayMin to DelayMax seconds between runs,
 * and keeps it on a sphere of Radius. Each frame it takes track points one unit behind and one
 * ahead, snaps both to the sphere, and places the visuals 60% of the way between them, facing
 * forward.
 */
using UnityEngine;
using System;

public class CargoShip : MonoBehaviour
{
	public Track Track;
	public Transform Visuals;
	public Transform SphereTransform;
	public float Speed = 0.5f;
	public float Radius = 22;
	public float DelayMin = 5;
	public float DelayMax = 15;
	
	float startTime;
	
	public float Height;
	
	public void Start()
	{
		// MinValue makes the first Update see a finished run, so it schedules a start after a
		// random delay.
		startTime = float.MinValue;
	}
	
	public void Update()
	{
		if (Time.time > startTime + Track.Length / Speed)
		{
			startTime = Time.time + UnityEngine.Random.Range(DelayMin, DelayMax);
		}
		
		Visuals.gameObject.SetActive(Time.time > startTime);
		if (Visuals.gameObject.activeSelf)
		{
			float t = Time.time - startTime;
			
			Track.TrackPosition pos1 = new Track.TrackPosition(Track, t * Speed - 1);
			
			Vector3 p1 = SnapToSurface(pos1.GetWorldPositionAt(0));
			
			pos1.Add(2);
			
			Vector3 p2 = SnapToSurface(pos1.GetWorldPositionAt(0));
			
			Visuals.position = Vector3.Lerp(p1, p2, 0.6f);
			// The up vector points from the sphere centre outwards.
			Visuals.LookAt(p2, p1 - SphereTransform.position);
		}
	}
	
	private Vector3 SnapToSurface(Vector3 pos)
	{
		pos = SphereTransform.InverseTransformPoint(pos).normalized * Radius;
		return SphereTransform.TransformPoint(pos);
	}
}
