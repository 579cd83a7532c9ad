/*
 * Counts elapsed time against an Interval: the owner advances Timer through Update, polls Expired
 * or TimeTill, and rewinds it with Reset or Trigger.
 */
using UnityEngine;
using System;

[Serializable]
public struct Repeater {
    public float Interval;
    public TimeSpan Timer;
    public Repeater(float interval, float t=0f) {
        this.Interval = interval;
        this.Timer = TimeSpan.FromSeconds(t);
    }

    public float TimeSince {
        get { return (float)Timer.TotalSeconds; }
        set { Timer = TimeSpan.FromSeconds(value); }
    }

    public float TimeTill {
        get { return Interval - TimeSince; }
    }

    public bool Expired { get { return TimeSince >= Interval; } }

    public void Reset() {
        Timer = TimeSpan.Zero;
    }

    /// <summary>
    /// Rewinds after firing but keeps the overshoot, capped at Interval times minTime: with
    /// Interval 2, a Timer of 2.3 becomes 0.3 and a Timer of 5 becomes 1.
    /// </summary>
    public void Trigger(float minTime=0.5f) {
        Timer = TimeSpan.FromSeconds(Mathf.Min(Interval * minTime, (float)Timer.TotalSeconds - Interval));
    }

    public void SetTimeN(float t) {
        SetTime(t * Interval);
    }

    public void SetTime(float t) {
        Timer = TimeSpan.FromSeconds(t);
    }

    public void Expire() {
        Timer = TimeSpan.FromSeconds(Interval);
    }

    /// <summary>
    /// True only in the frame whose Time.deltaTime step carried TimeSince past time, so Update must
    /// have added that same deltaTime.
    /// </summary>
    public bool PassedFrame(float time) {
        return TimeSince > time && TimeSince - Time.deltaTime <= time;
    }

    public void Update(TimeSpan dt) {
        Timer += dt;
    }

    public override string ToString() {
        return TimeSince + " / " + Interval;
    }
}
