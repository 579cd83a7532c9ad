/*
 * Adds screen shake to this transform. Shake queues timed instances if the settings allow shaking.
 * Each Update drops expired instances, removes last frame's offset and adds the newly summed
 * offset, so the shake never accumulates into the base position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraGame : MonoBehaviour
{
    public Camera Camera;

    [Serializable]
    public struct ShakeInstance
    {
        public float StartTime;
        public float Duration;
        public float Intensity;
        public int Rnd;
        public Vector3 Swing;
        public float EndTime { get { return StartTime + Duration; }}
    };

    public List<ShakeInstance> Shakes;
    Vector3 delta;

    public CameraDraggable WorldDrag;

    #region Unity
    public CameraGame()
    { 
        Shakes = new List<ShakeInstance>();
    }
    public void Update()
    {
        for (int i = 0; i < Shakes.Count; i++)
        {
            if (Time.time > Shakes[i].EndTime)
                Shakes.RemoveAt(i--);
        }

        // Undoing the previous offset before applying the new one keeps other movement of the
        // transform separate from the shake.
        transform.position -= delta;
        delta = GetShake(Time.time);
        transform.position += delta;
    }

    Vector3 GetShake(float time)
    {
        Vector3 offset = Vector3.zero;

        for (int i=0; i<Shakes.Count; i++)
        {
            var sh = Shakes[i];
            float age = Time.time - sh.StartTime;
            // A shake added this frame has age 0 and starts contributing on the next frame.
            if (age <= 0) continue;

            // The swing term peaks halfway: at amnt 0.5 it gives 0.5 × 0.5 / 0.5 = 0.5 × Swing,
            // and it returns to zero at the start and end.
            float amnt = Mathf.Clamp01(age / sh.Duration);
            Vector3 noise = new Vector3(Mathf.Sin(age * 60), Mathf.Sin(age * 65), Mathf.Sin(age * 70));

            // Rnd is 0 to 15, and its low three bits flip the sign of each noise axis, so
            // overlapping shakes do not move in step.
            if ((sh.Rnd & 1) != 0) noise.x *= -1;
            if ((sh.Rnd & 2) != 0) noise.y *= -1;
            if ((sh.Rnd & 4) != 0) noise.z *= -1;

            offset += sh.Swing * amnt * (1-amnt) / 0.5f +
                      noise * Easing.PowerIn(sh.Intensity, 0, 2, amnt);
        }

        return offset;
    }
    #endregion

    #region interface
    public void Shake(float intensity, float duration)
    {
        Shake(intensity, duration, Vector3.zero);
    }
    public void Shake(float intensity, float duration, Vector3 swing)
    {
        if (!Scene.Instance.Settings.GetScreenShake()) return;

        Shakes.Add(new ShakeInstance
        {
            Intensity = intensity,
            Duration = duration,
            StartTime = Time.time,
            Rnd = UnityEngine.Random.Range(0,16),
            Swing = swing
        });
    }
    #endregion
}
