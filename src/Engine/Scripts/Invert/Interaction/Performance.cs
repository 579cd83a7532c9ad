/*
 * Holds one press sequence: per-pointer DeviceData, accumulated drag, click count and timing, and
 * the behaviour currently attached. Position and spread properties average over active pointers:
 * those down now, else those down an instant ago, else every recorded one. Start, ConfirmStart,
 * Update, Stop and Cancel deliver lifecycle events to the attached MonoBehaviour by finding a
 * public method of that name taking a Performance and invoking it, skipping missing methods and
 * logging exceptions. Defer detaches the behaviour and can blacklist it so the next selection
 * passes it over.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Performance
{
    public struct DeviceData
    {
        public int Id;
        public float DownTime;
        public float UpTime;
        
        public Vector2 ClickPosition;
        public Vector2 Position;
        public Vector2 OldPosition;
        
        /// <summary>
        /// Both times start at 0, so a new entry is not down until DownTime is stamped later than
        /// UpTime.
        /// </summary>
        public bool Down { get { return DownTime > UpTime; } }

        /// <summary>
        /// True when pressed at or before the given time and released after it.
        /// </summary>
        public bool WasDownAt(float time)
        {
            return DownTime <= time && UpTime > time;
        }
    }
    
    /// <summary>
    /// Sum of centroid movement over passes since Reset, compared with the stage's drag threshold.
    /// </summary>
    public float TotalDrag = 0;
    public List<DeviceData> Devices = new List<DeviceData>();
    
    /// <summary>
    /// Set on the first press of a sequence; TimeDown keeps measuring from it after release.
    /// </summary>
    public float ClickTime = 0;
    public int ClickCount = 0;
    
    /// <summary>
    /// Example: fingers pressed at (0,0) and (100,0) give (50,0).
    /// </summary>
    public Vector2 ClickPosition { get {
            Vector2 pos = Vector2.zero;
            float count = 0;

            var active = GetActiveTouches();
            for (int i = 0; i < active.Count; i++)
            {
                var d = Devices[active[i]];
                pos += d.ClickPosition;
                ++count;
            }

            return pos / count;
        } }
    public Vector2 CurrentPosition { get {
            Vector2 pos = Vector2.zero;
            float count = 0;

            var active = GetActiveTouches();
            for (int i = 0; i < active.Count; i++)
            {
                var d = Devices[active[i]];
                pos += d.Position;
                ++count;
            }

            return pos / count;
        } }
    public Vector2 OldPosition { get {
            Vector2 pos = Vector2.zero;
            float count = 0;


            var active = GetActiveTouches();
            for (int i = 0; i < active.Count; i++)
            {
                var d = Devices[active[i]];
                pos += d.OldPosition;
                count++;
            }

            return pos / count;
        } }

    /// <summary>
    /// One static list shared by every instance and overwritten by each call, so callers finish
    /// reading it before calling again; AverageDistance reads CurrentPosition before taking its own
    /// list for that reason.
    /// </summary>
    static List<int> _activeTouches = new List<int>();
    List<int> GetActiveTouches()
    {
        _activeTouches.Clear();

        for (int i = 0; i < Devices.Count; i++)
            if (Devices[i].Down)
                _activeTouches.Add(i);

        // On the release pass no device is Down, but pointers released within the last millisecond
        // still count, so positions reflect the fingers just lifted.
        if (_activeTouches.Count == 0)
            for (int i = 0; i < Devices.Count; i++)
                if (Devices[i].WasDownAt(Time.time - .001f))
                    _activeTouches.Add(i);

        if (_activeTouches.Count == 0)
            for (int i = 0; i < Devices.Count; i++)
                _activeTouches.Add(i);
        
        return _activeTouches;
    }

    /// <summary>
    /// Mean distance of active pointers from their centroid: fingers 100 px apart give 50.
    /// </summary>
    public float AverageDistance { get {
            Vector3 pos = CurrentPosition;
            float distance = 0;
            float count = 0;

            var active = GetActiveTouches();
            for (int i = 0; i < active.Count; i++)
            {
                var d = Devices[active[i]];
                distance += Vector2.Distance(pos, d.Position);
                ++count;
            }

            return distance / count;
        } }
    public float OldAverageDistance { get { 
            Vector3 pos = OldPosition;
            float distance = 0;
            float count = 0;

            var active = GetActiveTouches();
            for (int i = 0; i < active.Count; i++)
            {
                var d = Devices[active[i]];
                distance += Vector2.Distance(pos, d.OldPosition);
                ++count;
            }

            return distance / count;
        } }
    
    /// <summary>
    /// Counts only pointers down now, without the active-pointer fallbacks.
    /// </summary>
    public int TouchCount { get {
            int count = 0;
            for(int i = 0; i < Devices.Count; ++i)
                count += Devices[i].Down ? 1 : 0;
            return count;
        } }
    public bool IsDown { get {
            for(int i = 0; i < Devices.Count; ++i)
                if (Devices[i].Down)
                    return true;

            return false;
        } }
    
    public int ButtonId;
    public float GetPressure() { float f; return GetPressure(out f); }
    /// <summary>
    /// Matches active devices to Input.touches by fingerId and averages when more than one matches;
    /// with no matching touch both results stay 0.
    /// </summary>
    public float GetPressure(out float maxPressure) {
        maxPressure = 0;

        float pressure = 0;
        float count = 0;
        
        var active = GetActiveTouches();
        for (int i = 0; i < active.Count; i++)
        {
            var d = Devices[active[i]];
            for (int touchID = 0; touchID < Input.touches.Length; ++touchID)
            {
                var t = Input.touches[touchID];
                if (t.fingerId != d.Id)
                    continue;

                pressure += t.pressure;
                maxPressure += t.maximumPossiblePressure;
                ++count;
            }
        }

        if (count > 1)
        {
            maxPressure /= count;
            pressure /= count;
        }

        return pressure;
    }
    
    public float TimeDown { get { return Time.time - ClickTime; } }
    
    public Interaction Interaction;
    public MonoBehaviour Behaviour;
    MethodInfo updateMethodCache = null;
    /// <summary>
    /// True at construction and after Reset; the stage clears it on a sequence's first press, Start
    /// sets it and Defer clears it.
    /// </summary>
    public bool HasInteracted = true;
    
    /// <summary>
    /// Behaviours skipped by the stage's selection until Reset.
    /// </summary>
    internal List<MonoBehaviour> Blacklist = new List<MonoBehaviour>();
    
    /// <summary>
    /// Sends no events; the stage calls Cancel before this.
    /// </summary>
    public void Reset()
    {
        Devices.Clear();
        TotalDrag = 0;
        ButtonId = 0;
        ClickCount = 0;
        Interaction = null;
        Behaviour = null;
        updateMethodCache = null;
        HasInteracted = true;
        Blacklist.Clear();
    }
    
    /// <summary>
    /// Re-selecting the attached behaviour is a no-op, so it is not restarted; otherwise the
    /// previous one is cancelled before BeginInteraction.
    /// </summary>
    public void Start(MonoBehaviour behaviour, Interaction interaction = null)
    {
        if(Behaviour == behaviour)
            return;
        
        Cancel();
        
        Interaction = interaction;
        Behaviour = behaviour;
        HasInteracted = true;
        SendInteractionEvent(Behaviour, "BeginInteraction");
    }

    public void ConfirmStart()
    {
        SendInteractionEvent(Behaviour, "ConfirmInteraction");
    }
    
    /// <summary>
    /// The cached method is cleared by Stop, Cancel and Reset, so a new behaviour gets a fresh
    /// lookup.
    /// </summary>
    public void Update()
    {
        SendInteractionEvent(Behaviour, "UpdateInteraction", ref updateMethodCache);
    }
    
    public void Stop()
    {
        SendInteractionEvent(Behaviour, "EndInteraction");
        Behaviour = null;
        Interaction = null;
        updateMethodCache = null;
    }
    
    /// <summary>
    /// Sends CancelInteraction, or EndInteraction when the behaviour has no CancelInteraction
    /// method.
    /// </summary>
    public void Cancel()
    {
        if (Behaviour != null)
        {
            SendInteractionEvent(Behaviour, "CancelInteraction", "EndInteraction");
            Behaviour = null;
            Interaction = null;
            updateMethodCache = null;
        }
    }
    
    /// <summary>
    /// Leaves Behaviour null and HasInteracted false, so the stage's next pass selects again,
    /// skipping blacklisted behaviours.
    /// </summary>
    public void Defer(bool blacklist = true)
    {
        if (blacklist && Behaviour != null)
            this.Blacklist.Add(Behaviour);
        
        Cancel();
        HasInteracted = false;
    }

    public void SendHover(MonoBehaviour behaviour)
    {
        SendInteractionEvent(behaviour, "HoverInteraction");
    }

    public void NotifyEvent(string eventName)
    {
        SendInteractionEvent(Behaviour, eventName);
    }
    
    static readonly Type[] eventParameterTypes = new Type[] { typeof(Performance) };
    /// <summary>
    /// Requires a public method with exactly one Performance parameter.
    /// </summary>
    bool CanReceiveEvent(MonoBehaviour behaviour, string eventName)
    {
        return behaviour.GetType().GetMethod(eventName, eventParameterTypes) != null;
    }

    /// <summary>
    /// One shared argument array avoids allocating per event; slot 0 is set to this before every
    /// invoke.
    /// </summary>
    static readonly object[] eventArguments = new object[1];
    bool SendInteractionEvent(MonoBehaviour behaviour, string eventName, string fallback = null)
    {
        MethodInfo methodCache = null;
        return SendInteractionEvent(behaviour, eventName, ref methodCache, fallback);
    }
    /// <summary>
    /// The lookup persists only when the caller keeps the ref, as Update does. The fallback gets a
    /// fresh lookup, and any exception from lookup or the invoked method is logged and yields
    /// false.
    /// </summary>
    bool SendInteractionEvent(MonoBehaviour behaviour, string eventName, ref MethodInfo methodCache, string fallback = null)
    {
        if (behaviour != null)
        {
            try
            {
                if (methodCache == null)
                    methodCache = behaviour.GetType().GetMethod(eventName, eventParameterTypes);

                if (methodCache != null)
                {
                    eventArguments[0] = this;
                    methodCache.Invoke(behaviour, eventArguments);
                    return true;
                }
                else if (fallback != null)
                {
                    return SendInteractionEvent(behaviour, fallback);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error sending interaction event:  " + eventName + " to " + behaviour + " because " + e);
            }
        }

        return false;
    }
}
