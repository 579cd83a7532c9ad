/*
 * An enemy that walks the stage path. Each Update advances PathProgress by Speed, scaled by the
 * path's modifier, and places the grunt from the track. Once the path is finished, the grunt goes
 * back to its spawner's pool, or is destroyed if it has no spawner.
 */
using UnityEngine;

public class GruntPath : Grunt
{

	public float PathProgress;

	public float PathX;

	public SpawnerPath Path;

	[HideInInspector]
	public float SpawnTime = -100.0f;

	public AudioSourceRandomizer DeathSound;

	public bool Grounded = true;

	public float TimeSinceSpawn {
		get {
			return Time.time - SpawnTime;
		}
	}

	public float EndTime {
		get {
			// The path modifier is ignored here: with 6 units left at Speed 2, the result is now
			// plus 3 s.
			return Time.time + (Stage.Path.Length - PathProgress) / Speed;
		}
	}

	public override void Update ()
	{
		if (Stage != null) {
			var path = Stage.Path;
			PathProgress += Time.deltaTime * Speed * path.GetModifier (PathProgress, PathX);
			UpdatePosition ();

			if (Stage.IsPathFinished (PathProgress)) {
				if (Path != null) {
					Path.Return (this);
				} else {
					Destroy (gameObject);
				}
			}
		}
	}

	public override void Die (Tower killer)
	{
		UpdatePosition ();
		Stage.NotifyDeath (killer, this);
		if (DeathSound != null) {
			DeathSound.Play (transform.position);
		}
		if (Path != null) {
			Path.Return (this);
		} else {
			Destroy (gameObject);
		}
	}

	public void UpdatePosition ()
	{
		var track = Stage.Path;
		var pos = new Track.TrackPosition (track, PathProgress);
		// Scale eases from 0 to 1 over the first 1.3 s after spawning.
		var scale = Easing.PowerOut (0.0f, 1, 2.0f, Mathf2.Unlerp (0.0f, 1.3f, TimeSinceSpawn));
		Vector2 localPos, dir;
		pos.GetLocalPosDir (PathX, out localPos, out dir);
		transform.position = track.transform.TransformPoint (localPos);
		transform.localScale = Vector3.one * scale;

		var worldDir = track.transform.TransformDirection (dir);
		// This is perpendicular to the heading in the horizontal plane and drives the sideways
		// wobble of grounded grunts.
		var right = new Vector3 (-worldDir.z, 0, worldDir.x);
		transform.LookAt (transform.position + worldDir + (!Grounded ? Vector3.zero : 0.1f * Mathf.Sin (TimeSinceSpawn * 6 * 3) * right + 0.1f * Mathf.Cos (TimeSinceSpawn * 6 * 6) * Vector3.up));
	}

	public override Vector3 GetPositionIn (float dtime)
	{
		return Stage.Path.GetPositionAt (Stage.IncrementPath (PathProgress, Speed * dtime), PathX);
	}

}
