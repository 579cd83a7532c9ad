/*
 * Keeps one merged time window: Require covers now+delay to now+delay+duration, widening an
 * unexpired window or starting a new one, and Get tests the current time.
 */
using UnityEngine;

public class TimeQualityRange
{
	private float startTime;
	private float endTime = -1;
	
	public void Require(float delay, float duration)
	{
		if (Time.time > this.endTime)
		{
			this.startTime = float.MaxValue;
            this.endTime = float.MinValue;
		}

		this.endTime = Mathf.Max(this.endTime, Time.time + delay + duration);
		this.startTime = Mathf.Min(this.startTime, Time.time + delay);
	}

	public bool Get()
	{
		var now = Time.time;
		return now >= this.startTime && now <= this.endTime;
	}

}
