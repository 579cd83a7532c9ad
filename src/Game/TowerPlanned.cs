/*
 * Fires at grunts according to a plan from the stage's SpawnerPlanned. Each frame it makes sure a
 * valid Plan exists and finds the first plan item whose firing moment is no more than 0.5 seconds
 * past. For that item it fires a volley of projectiles timed to land at the item's time, or
 * triggers LaserEffect, while turning Pivot toward the item's grunt. The plan is returned to the
 * planner on destroy and can move between towers through CloneTarget.
 */
using UnityEngine;

public class TowerPlanned : Tower
{
    public ProjectilePlanned _Projectile;
    public float Range = 3;

    [HideInInspector]
    public SpawnerPlanned Planner;
    [HideInInspector]
    public SpawnerPlanned.Plan Plan;

    private Quaternion pivotOrientation;


    public AudioSourceRandomizer ProjectileShootAudio;

    public Transform[] FirePoints;


    public void Awake()
    {
        pivotOrientation = Pivot.rotation;

        // Planner stays null without a Stage, and RequirePlan then does nothing.
        Planner = Stage != null ? ((SpawnerPlanned)Stage.Spawner) : null;
    }

    public void OnDestroy()
    {
        if (Planner != null)
        {
            Planner.RemovePlan(this);
        }
        Plan = null;
        Planner = null;
        base.OnDestroy();
    }

    int GetBulletIndex(float time, float lastShotTime, float fireInterval)
    {
        // Counts intervals from the hit time, rounded up and held to -5..1, so only bullets -5
        // through 0 are ever fired.
        return Mathf.Clamp(Mathf.CeilToInt((time - lastShotTime) / fireInterval), -5, 1);
    }

    public void Update()
    {
        RequirePlan();

        if (Plan != null && Plan.Items.Count > 0)
        {
            int i = 0;
            float predictMul = 0;
            float otherPredict = 0;
            float hitTime = 0;
            float predict = 0;
            for (; i < Plan.Items.Count; i++)
            {
                var item = Plan.Items[i];

                if (_Projectile != null)
                {
                    // Subtracting the travel time over the current distance gives the moment to
                    // fire so that the shot arrives at item.Time.
                    predict = _Projectile.PredictTime((transform.position - item.Location).magnitude);
                }
                else if (LaserEffect != null)
                {
                    predict = 0;
                }

                hitTime = item.Time - predict;
                // Items whose firing moment was more than 0.5 seconds before the previous frame
                // are skipped; if all are, no target is chosen this frame.
                if (Time.time - Time.deltaTime < hitTime + 0.5f)
                {
                    break;
                }
            }

            // Special delay for firing more particles
            if (_Projectile != null)
            {
                otherPredict = _Projectile.PredictTime(4);
                // The volley starts five intervals before hitTime, so the head turn is timed to
                // end that far ahead; a laser uses one second instead.
                predictMul = _Projectile.Interval * 5;
            }
            else if (LaserEffect != null)
            {
                otherPredict = 0;
                predictMul = 1;
            }

            GruntPlanned target = null;
            if (i < Plan.Items.Count)
            {
                var item = Plan.Items[i];
                target = item.Grunt;

                if (_Projectile != null)
                {
                    float interval = _Projectile.Interval;
                    int sI = GetBulletIndex(Time.time - Time.deltaTime, hitTime, interval);
                    int eI = GetBulletIndex(Time.time, hitTime, interval);
                    // Fires each bullet whose slot falls between the previous and current frame;
                    // with interval 0.1 and hitTime 10, frames at 9.65 and 9.72 give indices -3
                    // and -2, firing bullet -3 timed for 9.7.
                    for (int bulI = sI; bulI < eI; bulI++)
                    {
                        float bulTime = hitTime + bulI * interval;
                        float bulPredict = 1;
                        Vector3 bulTargetPos = Vector3.zero;

                        // Ten rounds alternate between the grunt's position on arrival and the
                        // flight time to that position, closing in on an intercept point.
                        for (int iter = 0; iter < 10; iter++)
                        {
                            bulTargetPos = target.GetPositionIn(bulTime + bulPredict - Time.time);
                            bulPredict = _Projectile.PredictTime((bulTargetPos - Pivot.position).magnitude);
                        }

                        var bullet = UnityExt.Instantiate(_Projectile, Stage.transform, true, false);
                        bullet.Source = this;
                        bullet.Duration = bulPredict * UnityEngine.Random.Range(0.9f, 1.1f);
                        // bulI is never above zero, so -bulI is a valid index and successive
                        // bullets cycle through the fire points.
                        var firePoint0 = FirePoints.Length > 0 ? FirePoints[(-bulI) % FirePoints.Length] : Pivot;
                        bullet.transform.position = firePoint0.position;
                        // The end point is pulled 0.5 units back toward the muzzle and scattered
                        // by up to 0.3 units.
                        bullet.EndPosition = bulTargetPos + (firePoint0.position - bulTargetPos).normalized * 0.5f + UnityEngine.Random.insideUnitSphere * 0.3f;
                        bullet.Plan = item;

                        if (ProjectileShootAudio != null)
                        {
                            ProjectileShootAudio.Play(firePoint0.position);
                        }
                    }
                }

                if (LaserEffect != null)
                {
                    if (LaserEffect is ITE_Target)
                    {
                        ((ITE_Target)LaserEffect).Target = target;
                    }
                    // The trigger time is hitTime shifted by the effect's own offset and one
                    // second earlier.
                    LaserEffect.Trigger(hitTime + LaserEffect.TriggerOffset - predictMul);
                }
            }

            // Update Head rotation
            if (target != null)
            {
                float time = Time.time;
                time += otherPredict;
                Vector3 pos = target.GetPositionIn(time - Time.time);
                Pivot.rotation *= Quaternion.Inverse(pivotOrientation);
                var old = Pivot.rotation;
                Pivot.LookAt(pos, transform.up);
                // The stored orientation is removed, the look-at applied and the turn eased over
                // the 2 seconds ending predictMul before hitTime; then the orientation is put
                // back.
                Pivot.rotation = Quaternion.Lerp(old, Pivot.rotation, Easing.StatefulPowerInOut(Time.time - (hitTime - predictMul - 2), Time.deltaTime, 2, 2));
                Pivot.rotation *= pivotOrientation;
            }
        }
    }

    void RequirePlan()
    {
        if (Planner != null)
        {
            if (Plan == null || !Plan.IsValid)
            {
                Plan = Planner.CreatePlan(this);
            }
        }
    }

    public override void CloneTarget(Tower tower)
    {
        if (tower is TowerPlanned && Planner != null)
        {
            TowerPlanned other = (TowerPlanned)tower;
            if (other.Plan != null && other.Plan.IsValid)
            {
                if (this.Plan != null && this.Plan.IsValid)
                {
                    Planner.RemovePlan(this);
                }
                this.Plan = Planner.PortPlan(other.Plan, this);
                // Cleared so that only this tower holds the plan afterwards.
                other.Plan = null;
            }
        }

        base.CloneTarget(tower);
    }

    public override StageMeta.TowerMeta GetMeta()
    {
        float time = Plan != null && Plan.Items.Count > 0 ? Plan.Items[0].Time : 0;
        var tmeta = base.GetMeta();
        // The offset comes from the first plan item's time rather than a running timer.
        tmeta.Offset = Mathf2.Fact(time, Interval);
        return tmeta;
    }
}
