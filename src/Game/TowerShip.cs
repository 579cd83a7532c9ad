/*
 * Adds drifting to a planned tower: after a drag the ship coasts on in the drag's direction, and
 * otherwise it wanders to nearby spots clear of other towers. targetTime carries the state. It is
 * negative while dragging, positive while a drift is scheduled or running, and zero when a new
 * wander spot is due.
 */
using UnityEngine;

public class TowerShip : TowerPlanned
{
    public float DriftSpeed = 3;

    private Vector3 target;
    private float targetTime;
    private float targetDur;

    public float TimeSinceTarget
    {
        get { return Time.time - targetTime; }
    }

    public override void NotifyDragging(bool dragging, Vector3 velocity)
    {
        Vector3 localVelocity = transform.parent.InverseTransformDirection(velocity);
        // Coasts 0.3 seconds' worth of the release velocity, kept inside the tower area on the
        // ground plane.
        target = transform.localPosition + localVelocity * 0.3f;

        var area = Stage.TowerArea;
        if (area != null)
        {
            target = RectEx.Clamp(area.Area, target.XZ()).Y(0);
        }

        targetTime = dragging ? -1 : Time.time;
        targetDur = 2;

        // Starting the 2 second drift already half elapsed makes the ship move off at once,
        // mid-curve.
        targetTime -= targetDur / 2;

        base.NotifyDragging(dragging, velocity);
    }

    float DriftFn(float time)
    {
        float p = Mathf2.Unlerp(0.0f, targetDur, time);
        p = Easing.PowerOut(0, 1, 3, p);
        p = Easing.PowerIn(0, 1, 2, p);
        return p;
    }

    public void Update()
    {
        // Runs the planned firing before any movement.
        base.Update();

        if (Stage == null)
        {
            return;
        }

        if (targetTime < 0)
        {
        }
        else if (targetTime > 0)
        {
            if (TimeSinceTarget > 0)
            {
                float prog0 = DriftFn(TimeSinceTarget - Time.deltaTime);
                float prog1 = DriftFn(TimeSinceTarget);
                // Scales the remaining offset by the ratio of remaining progress, so the ship
                // closes on target along the curve even if it was moved meanwhile; prog0 0.5 and
                // prog1 0.6 keep 80% of last frame's distance.
                float k = prog1 < 1 ? ((1 - prog1) / (1 - prog0)) : 1;
                transform.localPosition = Vector3.Lerp(target, transform.localPosition, k);
                if (prog1 >= 0.999f)
                {
                    targetTime = 0;
                }
            }
        }
        else
        {
            var area = Stage.TowerArea;

            float bestDist = -1;
            for (int i = 0; i < 5; i++)
            {
                // Up to five candidates within 2 units on the ground plane. The one farthest from
                // its nearest other tower wins, and any more than 2 units clear is taken at once.
                // Ships are measured at their logical positions.
                var t = transform.localPosition + Vector3.Scale(Random.insideUnitSphere, new Vector3(2, 0, 2));
                if (area != null)
                {
                    t = RectEx.Clamp(area.Area, t.XZ()).Y(0);
                }

                float ldist = float.MaxValue;
                for (int j = 0; j < Stage.Towers.Count; j++)
                {
                    var tower = Stage.Towers[j];
                    if (tower == this)
                        continue;

                    var tp = tower.transform.position;
                    if (tower is TowerShip)
                        tp = ((TowerShip)tower).GetLogicalPosition();

                    float dist = (transform.parent.InverseTransformPoint(tp) - t).sqrMagnitude;
                    if (dist < ldist)
                    {
                        ldist = dist;
                    }
                }

                if (ldist > bestDist)
                {
                    bestDist = ldist;
                    target = t;

                    if (ldist > 2 * 2)
                    {
                        break;
                    }
                }
            }
            // The next drift waits 1 to 2 seconds and lasts 2 to 4.
            targetTime = Time.time + UnityEngine.Random.Range(1f, 2f);
            targetDur = UnityEngine.Random.Range(2f, 4f);
        }
    }

    // Return the position this tower will be in after whatever delays
    private Vector3 GetLogicalPosition()
    {
        return targetTime > 0 ? transform.parent.TransformPoint(target) : transform.position;
    }

}
