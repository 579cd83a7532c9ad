/*
 * Flies visual transforms toward EndPosition, each with its own start delay, duration and sideways
 * swing, and destroys each one on arrival. AddItem stores an Item and hides its visuals if the
 * start is still in the future. Update walks the list every frame: it skips items that are still
 * waiting, removes finished ones, and moves the rest. Each move is rebuilt from the transform's
 * current position, so the path follows EndPosition if that moves.
 */
using UnityEngine;
using System.Collections.Generic;

public class IncomeZoomer : MonoBehaviour
{
    [System.Serializable]
    public struct Item
    {
        public Transform Visuals;
        public float StartTime, Duration;
        public Vector3 Swing;

        public float TimeSinceStart { get { return Time.time - this.StartTime; } }
    }

    public Transform EndPosition;
    [HideInInspector]
    public List<Item> Items = new List<Item>();

    public void AddItem(Transform vis, float duration = 1, float delay = 0)
    {
        Vector3 swing = Random.insideUnitSphere;
        // The vertical swing is made non-negative, so the arc bows upward and never downward.
        swing.y = Mathf.Abs(swing.y);
        AddItem(vis, duration, delay, swing);
    }
    public void AddItem(Transform vis, float duration, float delay, Vector3 swing)
    {
        Item item = new Item();
        item.Visuals = vis;
        item.StartTime = Time.time + delay;
        item.Duration = duration;
        item.Swing = swing;

        if (item.TimeSinceStart < 0)
            item.Visuals.gameObject.SetActive(false); // Hide until start

        Items.Add(item);
    }

    public void Update()
    {
        for (int i = 0; i < Items.Count; i++)
        {
            Item item = Items[i];
            float timeSinceStart = item.TimeSinceStart;

            // If still delayed
            if (timeSinceStart <= 0)
                continue;

            // Remove & destroy when done
            if (timeSinceStart >= item.Duration)
            {
                Destroy(item.Visuals.gameObject);
                // The index is decremented after removal, so the item that shifts into slot i is
                // not skipped.
                Items.RemoveAt(i--);
                continue;
            }

            float timeLastFrame = timeSinceStart - Time.deltaTime;
            float timeNormLerp = timeSinceStart / item.Duration;
            float timeNormLerpLast = Mathf.Clamp01(timeLastFrame / item.Duration);

            float swingLerp = GetSwingLerp(timeNormLerp);
            float swingLerpLast = GetSwingLerp(timeNormLerpLast);
            float forwardLerp = GetForwardLerp(timeNormLerp);
            float forwardLerpLast = GetForwardLerp(timeNormLerpLast);

            Transform vis = item.Visuals;
            Vector3 end = EndPosition.position;
            // Takes out last frame's swing, then divides the remaining offset by (1 - last forward
            // progress) to recover the unscaled start. For example, an offset of 2 at last
            // progress 0.5 gives a start 4 units out. At progress 0.6, the target lands 4 × 0.4 =
            // 1.6 units from the end.
            Vector3 offset = (vis.position - item.Swing * swingLerpLast) - end;
            Vector3 forward = end + offset / (1 - forwardLerpLast);
            Vector3 target = end + (forward - end) * (1 - forwardLerp);

            vis.gameObject.SetActive(true);
            vis.transform.position = target + item.Swing * swingLerp;
        }
    }
    private float GetSwingLerp(float lerp)
    {
        // Zero at 0 and at 1. The curve lerp·(1−lerp)^1.5 peaks near lerp 0.4 at about 0.186, so
        // dividing by 0.18 brings the peak swing to roughly 1.
        return lerp * Mathf.Pow(1 - lerp, 1.5f) / 0.18f;
    }
    private float GetForwardLerp(float lerp)
    {
        return Easing.PowerIn(0, 1, 4, lerp);
    }
}
