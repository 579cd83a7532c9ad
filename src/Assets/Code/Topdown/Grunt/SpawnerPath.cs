/*
 * Keeps a steady stream of path grunts and reuses deactivated ones from a pool. Update first drops
 * grunts that are destroyed or past their estimated end time. It then spawns back-dated grunts,
 * each SpawnInterval plus random jitter after the last, until it catches up with the current time.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnerPath : Spawner
{

	public List<GruntPath> Grunts;
	public float SpawnInterval = 3;
	public float SpawnRandom = 1.0f;

	List<GruntPath> pool = new List<GruntPath> ();

	public override void Update ()
	{
		for (int i = 0; i < Grunts.Count; i++) {
			if (Grunts [i] == null || Time.time >= Grunts [i].EndTime) {
				if (Grunts [i] != null) {
					Return (Grunts [i]);
				}
				Grunts.RemoveAt (i--);
			}
		}

		// Grunts are appended in spawn order, so the last one holds the latest spawn time.
		// Catch-up reaches back at most 8 intervals: with interval 3 at time 100 and no grunts, it
		// starts from 76, so the first spawn is at 79 plus jitter.
		var lastSpawn = Grunts.Count > 0 ? Grunts [Grunts.Count - 1].SpawnTime : -1000;
		lastSpawn = Mathf.Max (lastSpawn, Time.time - SpawnInterval * 8);
		for (int i = 0; i < 10 && lastSpawn + SpawnInterval <= Time.time; i++) {
			var grunt = RequireGrunt (0);
			grunt.SpawnTime = lastSpawn + SpawnInterval + UnityEngine.Random.Range (0.0f, SpawnRandom);
			// Progress is back-dated so the grunt appears where it would be had it spawned on
			// time.
			grunt.PathProgress = (Time.time - grunt.SpawnTime) * grunt.Speed;
			grunt.PathX = UnityEngine.Random.Range (-0.4f, 0.4f);
			Grunts.Add (grunt);

			lastSpawn = grunt.SpawnTime;
		}
	}

	public void Return (GruntPath grunt)
	{
		// The active check keeps a grunt from entering the pool twice.
		if (grunt.gameObject.activeSelf) {
			grunt.gameObject.SetActive (false);
			pool.Add (grunt);
		}
	}

	GruntPath CreateGrunt ()
	{
		GruntPath item = null;
		while (pool.Count > 0) {
			item = pool [pool.Count - 1];
			pool.RemoveAt (pool.Count - 1);
			if (item != null) {
				item.gameObject.SetActive (true);
				return item;
			}
		}

		item = GruntTypes.SelectRandom ().Create (Stage) as GruntPath;
		item.Path = this;
		return item;
	}

	public GruntPath RequireGrunt (float pos, GruntType gruntType = null)
	{
		if (gruntType == null)
			gruntType = GruntTypes.SelectRandom ();
		for (int i = 0; i < pool.Count; i++) {
			var item = pool [i];
			if (item == null) {
				pool.RemoveAt (i--);
			} else {
				if (item.Type == gruntType || gruntType == null) {
					pool.RemoveAt (i--);
					item.PathProgress = pos;
					item.SpawnTime = Time.time;
					item.gameObject.SetActive (true);
					item.Update ();
					return item;
				}
			}
		}

		Grunt grunt = gruntType.Create (Stage);
		var res = grunt as GruntPath;
		res.Path = this;
		res.PathProgress = pos;
		res.SpawnTime = Time.time;
		res.Update ();
		return res;
	}
}
