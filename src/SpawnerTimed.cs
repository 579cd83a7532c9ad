/*
 * Whenever a positive Interval expires, spawns one chance-selected grunt type, retriggers the
 * timer, then runs the base update.
 */
using UnityEngine;

public class SpawnerTimed : Spawner
{
	public Repeater Interval = new Repeater(1, 0);

	public override void Update()
	{
		if(Interval.Interval > 0 && Interval.Expired)
		{
			var gt = Stage.SelectChance(GruntTypes, 0, GruntTypes.Length, -1f);
			gt.Create(Stage);
			Interval.Trigger(0.5f);
		}
		base.Update();
	}
}
