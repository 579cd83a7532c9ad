/*
 * Shoots projectiles at the nearest grunt within Range at a steady interval, aiming the pivot at
 * where the grunt will be. With no grunt in range, it resets its timer and sways the pivot.
 */
using UnityEngine;

public class TowerProjectile : Tower
{
    public Projectile _Projectile;
    public float Range = 3;

    private float shootTime;
    private Grunt target;

    public float TimeSinceShoot
    {
        get { return Time.time - shootTime; }
    }

    public float TimeTillShoot
    {
        get { return _Projectile.Interval - TimeSinceShoot; }
    }

    public void OnEnable()
    {
        // A random start spreads towers' first shots across one interval.
        shootTime = Time.time - UnityEngine.Random.Range(0.0f, _Projectile.Interval);
    }

    public void Update()
    {
        if (target != null)
        {
            if (Vector3.Distance(target.transform.position, transform.position) > Range)
            {
                target = null;
            }
        }

        if (target == null)
        {
            if (Stage != null)
            {
                target = Stage.GetNearest<Grunt>(transform.position, Range);
            }
        }

        if (target != null)
        {
            Vector3 pos = target.GetPositionIn(2.0f / _Projectile.Speed);
            var start = Pivot.rotation;
            Pivot.LookAt(pos, Vector3.up);
            // Moves a tenth of the way per frame-second toward the look-at, so the aim trails the
            // grunt.
            Pivot.rotation = Quaternion.Lerp(start, Pivot.rotation, Time.deltaTime * 10);

            pos = target.GetPositionIn(TimeTillShoot + 2.0f / _Projectile.Speed);

            if (TimeSinceShoot > _Projectile.Interval)
            {
                var projectile = UnityExt.Instantiate(_Projectile, transform, true, false);
                projectile.Source = this;
                projectile.Target = target;
                projectile.transform.position = Pivot.position;
                projectile.transform.LookAt(pos, Vector3.up);

                // Keeps the cadence but never lets the next shot fall less than half an interval
                // away; with Interval 1, a shot at time 3 after a last timed shot at 1 moves
                // shootTime to 2.5, not 2.
                shootTime = Mathf.Max(Time.time - _Projectile.Interval / 2.0f, shootTime + _Projectile.Interval);
            }
        }
        else
        {
            // Resetting here makes a newly found grunt wait a full interval.
            shootTime = Time.time;
            // The yaw sways up to 30 degrees, turning at most 80 degrees per second.
            Pivot.rotation = Quaternion.RotateTowards(Pivot.rotation, Quaternion.AngleAxis(0, Vector3.right) * Quaternion.AngleAxis(Mathf.Sin(TimeSincePowered) * 30, Vector3.up), Time.deltaTime * 80);
        }
    }

}
