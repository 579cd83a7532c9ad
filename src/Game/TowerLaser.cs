/*
 * Drives a laser tower through a repeating shot cycle kept by the Shoot repeater. In the
 * reorganisation phase, ReorgPhaseDuration long, the pivot turns toward a chosen point on the
 * stage path. In the fire phase, FirePhaseDuration long, the beam fades in and out. A target is a
 * path distance, targetPos, picked near the tower. During the first half of reorganisation a grunt
 * is requested further back so that it reaches that point at mid-fire. At the end of the fire
 * phase the grunt is killed and a fresh point chosen. The beam's look comes from the pivot's own
 * renderers and particles, or from LaserEffect's Trigger when that is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class TowerLaser : Tower
{
    public const float FireImpulseL = 1;

    public float FirePhaseDuration = 0.5f;
    public float ReorgPhaseDuration = 1;

    public float Trigger_ShootTime = 0.5f;

    [HideInInspector]
    public Repeater Shoot;

    public float ShakeIntensity;

    public float LaserFocusScaleIn = 1;

    [System.Serializable]
    public struct _LaserVisuals
    {
        public Transform Pivot;
        public Transform[] Hits;

        internal Material[] materials;
        internal ParticleSystem[] particles;
    }

    public _LaserVisuals LaserVisuals;

    public Quaternion PivotOrientation;

    /// <summary>
    /// True once Shoot has a positive interval, which Initialise gives it when Type is set; Awake
    /// and RestoreMeta check it before initialising.
    /// </summary>
    public bool Initialised
    {
        get
        {
            return Shoot.Interval > 0;
        }
    }

    public void Initialise()
    {
        // The prefab pivot's rest rotation; each aim rotation is multiplied by it before it
        // reaches Pivot.
        PivotOrientation = Type != null ? Type.TowerPrefab.Pivot.rotation : Quaternion.identity;

        // Without a LaserEffect the tower fades its own materials and particles, so they are
        // gathered once here and the beam starts hidden until firing.
        if (LaserEffect == null)
        {
            var materials = new List<Material>();
            var particles = new List<ParticleSystem>();
            var renderers = LaserVisuals.Pivot.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                var mats = renderers[i].materials;
                for (int j = 0; j < mats.Length; j++)
                {
                    materials.Add(mats[j]);
                }

                particles.AddRange(renderers[i].GetComponentsInChildren<ParticleSystem>());
            }
            LaserVisuals.materials = materials.ToArray();
            LaserVisuals.particles = particles.ToArray();

            LaserVisuals.Pivot.gameObject.SetActive(false);
        }

        if (Type != null)
        {
            Shoot = new Repeater(Interval, Time.time);

            // Reorganisation fills whatever the interval leaves after firing; an Interval of 2
            // with FirePhaseDuration 0.5 gives ReorgPhaseDuration 1.5.
            ReorgPhaseDuration = Interval - FirePhaseDuration;
        }
    }

    public void Awake()
    {
        if (!Initialised)
        {
            Initialise();
        }
    }

    Quaternion targetRotation;
    /// <summary>
    /// At -100, Time.time minus this stays far above the 0.5 second easing window, so rotation
    /// follows targetRotation directly until an eased SetPivotRotation call.
    /// </summary>
    float easeRotToTargetTime = -100;
    Quaternion rotation;


    /// <summary>
    /// With ease the new aim is only stored and LateUpdate blends rotation into it over 0.5
    /// seconds; without ease Pivot snaps to it at once.
    /// </summary>
    public void SetPivotRotation(Quaternion rot, bool ease = false)
    {
        targetRotation = rot * PivotOrientation;
        if (ease)
        {
            easeRotToTargetTime = Time.time;
        }
        else
        {
            easeRotToTargetTime = -100;
            Pivot.rotation = rotation = targetRotation;
        }
    }

    /// <summary>
    /// Aims at the live grunt slightly ahead of its motion. With no grunt yet, it aims at a path
    /// point that sweeps along the track across the fire phase. Returns the rotation, in
    /// Stage.World space, that points the offset beam origin at that point.
    /// </summary>
    public Quaternion GetPivotRotation()
    {
        Vector3 targetPosition;

        Matrix4x4 s2t = Stage != null ? Stage.World.worldToLocalMatrix : Matrix4x4.identity;

        if (targetGrunt != null)
        {
            targetPosition = targetGrunt.GetPositionIn(0.04f);
        }
        else
        {
            // Mathf.Lerp clamps its factor, so the offset holds at minus half FirePhaseDuration
            // through reorganisation and slides to plus half while firing; with FirePhaseDuration
            // 0.5 the aim sweeps from targetPos minus 0.25 to plus 0.25.
            targetPosition = Stage.Path.GetPositionAt(targetPos + (FirePhaseDuration <= 0 ? 0 : (Mathf.Lerp(-0.5f * FirePhaseDuration, 0.5f * FirePhaseDuration, (Shoot.TimeSince - ReorgPhaseDuration) / FirePhaseDuration))), 0);
        }

        targetPosition = s2t.MultiplyPoint3x4(targetPosition);

        Vector3 pivotPosition = s2t.MultiplyPoint3x4(Pivot.position);
        Vector3 laserPosition = s2t.MultiplyPoint3x4(LaserVisuals.Pivot.position);
        Vector3 laserForward = s2t.MultiplyVector(LaserVisuals.Pivot.up).normalized;

        targetPosition += Vector3.up * 0.1f;

        float dist = Vector3.Distance(pivotPosition, targetPosition);
        // The beam origin sits off the pivot along the beam axis. An extra pitch of
        // asin(hOffset/dist) about x, with the ratio clamped to 0..1, tilts the pivot so that the
        // offset beam still meets the target point.
        float hOffset = Mathf.Abs(Vector3.Dot(laserForward, (laserPosition - pivotPosition)));
        return Quaternion.LookRotation(targetPosition - pivotPosition, Vector3.up) * Quaternion.AngleAxis(Mathf.Rad2Deg * (Mathf.Asin(Mathf.Clamp01(hOffset / dist))), Vector3.right) * Quaternion.identity;
    }

    public void LateUpdate()
    {
        // Taken before Update so that PassedFrame can tell whether this frame's step crossed a
        // given cycle time, letting each timed event below fire once per cycle.
        Repeater lastShoot = Shoot;
        Shoot.Update(System.TimeSpan.FromSeconds(Time.deltaTime));

        // Picks a new point when there is none or the current one is more than 5 units from the
        // tower.
        if (Stage != null && IsPowered && IsTargetInvalid())
        {
            NewTarget();
        }

        // Phase change progress
        float phase = Easing.PowerOut(0, 1, 2, Mathf2.Unlerp(0.0f, 0.3f, (Shoot.TimeSince - ReorgPhaseDuration) / FirePhaseDuration))
            * Easing.PowerOut(1, 0, 2, Mathf2.Unlerp(0.7f, 1.0f, (Shoot.TimeSince - ReorgPhaseDuration) / FirePhaseDuration));


        if (LaserEffect == null)
        {
            // phase rises from 0 to 1 over the first 30% of the fire phase and falls back over the
            // last 30%; the beam objects are active only while it is above zero.
            bool laserOn = phase > 0;
            if (LaserVisuals.Pivot.gameObject.activeSelf != laserOn)
            {
                LaserVisuals.Pivot.gameObject.SetActive(laserOn);
                // Particles are stopped, cleared and replayed each time the beam turns on, so
                // every shot starts its effect fresh.
                if (laserOn && LaserVisuals.particles != null)
                {
                    for (int i = 0; i < LaserVisuals.particles.Length; i++)
                    {
                        var ps = LaserVisuals.particles[i];
                        ps.Stop();
                        ps.Clear();
                        ps.Play();
                    }
                }
            }
        }

        //Rotate pivot phases
        if (Stage != null)
        {
            if (IsPowered)
            {
                // targetRotation is pulled toward the current aim by an easing spread over the
                // reorganisation phase, so the turn is paced to the time before firing.
                targetRotation = Quaternion.Lerp(targetRotation, GetPivotRotation() * PivotOrientation, Easing.StatefulPowerInOut(Shoot.TimeSince, Time.deltaTime, ReorgPhaseDuration, 2));

                // For 0.5 seconds after an eased SetPivotRotation the shown rotation blends toward
                // targetRotation; after that it matches it exactly.
                float easeTime = (Time.time - easeRotToTargetTime);
                if (easeTime < 0.5f)
                {
                    rotation = Quaternion.Lerp(rotation, targetRotation, Easing.StatefulPowerInOut(easeTime, Time.deltaTime, 0.5f, 2));
                }
                else
                {
                    rotation = targetRotation;
                }
            }
            // Applied even when unpowered, which holds the last rotation.
            Pivot.rotation = rotation;
        }

        //Curtail laser in phase
        if (Shoot.TimeSince > ReorgPhaseDuration)
        {
            float focusPhaseTime = Shoot.TimeSince - ReorgPhaseDuration;
            var visuals = LaserVisuals.Pivot;

            if (LaserFocusScaleIn != 1)
            {
                // Narrows the beam's x scale from LaserFocusScaleIn to 1 across the fire phase.
                visuals.localScale = new Vector3(Easing.PowerOut(LaserFocusScaleIn, 1, 3, focusPhaseTime / FirePhaseDuration), 1, 1);
            }

            if (LaserEffect == null)
            {
                // Material colouring
                if (LaserVisuals.materials != null)
                {
                    for (int i = 0; i < LaserVisuals.materials.Length; i++)
                    {
                        Material mat = LaserVisuals.materials[i];
                        Color col = mat.color;
                        // Material and particle alpha follow phase, fading the beam in and out.
                        col.a = phase;
                        mat.color = col;
                    }
                }

                // Particles effects color
                if (LaserVisuals.particles != null)
                {
                    for (int i = 0; i < LaserVisuals.particles.Length; i++)
                    {
                        var ps = LaserVisuals.particles[i];
                        Color col = ps.startColor;
                        col.a = phase;
                        ps.startColor = col;
                    }
                }
            }
        }

        // Render laser hit points
        if (LaserEffect == null)
        {
            for (int i = 0; i < LaserVisuals.Hits.Length; i++)
            {
                Transform hitFx = LaserVisuals.Hits[i];
                if (!hitFx.gameObject.activeInHierarchy)
                    continue;

                Vector3 worldUp = hitFx.parent.forward;
                // Each visible hit effect is re-placed along its parent's forward axis by
                // Ray.ProjectTo with Vector3.up, and its world rotation is kept at identity.
                hitFx.position = new Ray(hitFx.position, worldUp).ProjectTo(Vector3.up);
                hitFx.rotation = Quaternion.identity;
            }
        }

        // Laser effect controller trigger
        if (LaserEffect != null)
        {
            // The effect's own TriggerOffset shifts the shot moment within the cycle.
            float shootTime = Trigger_ShootTime + LaserEffect.TriggerOffset;

            if (LaserEffect is ITE_Target)
            {
                ((ITE_Target)LaserEffect).Target = targetGrunt;
            }

            if (Shoot.TimeSince > shootTime)
            {
                // Passes the absolute time of the shot moment, cycle start plus shootTime, and is
                // called on every frame after it in the cycle.
                LaserEffect.Trigger(Time.time - Shoot.TimeSince + shootTime);
            }
        }

        var anim = GetComponentInChildren<Animator>();
        if (anim != null)
        {
            // The Shoot trigger is set only on the frame that crosses Trigger_ShootTime and is
            // reset on all others.
            if (PassedFrame(lastShoot, Shoot, Trigger_ShootTime))
            {
                anim.SetTrigger("Shoot");
            }
            else
            {
                anim.ResetTrigger("Shoot");
            }
        }

        if (Stage != null && PassedFrame(lastShoot, Shoot, Trigger_ShootTime))
        {
            var cg = Stage.Camera.GetComponent<CameraGame>();
            // The shake lasts the fire phase, or 0.4 seconds when the fire phase is zero or
            // negative.
            cg.Shake(0.01f * ShakeIntensity, FirePhaseDuration > 0 ? FirePhaseDuration : 0.4f);
        }

        // The delay is the time left until mid-fire, so the requested grunt starts far enough up
        // the path to reach targetPos then.
        if (Stage != null && targetGrunt == null && Shoot.TimeSince < ReorgPhaseDuration * 0.5f)
        {
            RequireTargetGrunt(targetPos, ReorgPhaseDuration + FirePhaseDuration * 0.5f - Shoot.TimeSince);
        }

        // RequireTargetGrunt with zero delay supplies a grunt at targetPos if none was made
        // earlier, so a kill happens at the end of every fire phase.
        if (Stage != null && PassedFrame(lastShoot, Shoot, ReorgPhaseDuration + FirePhaseDuration * 1))
        {
            var grunt = RequireTargetGrunt(targetPos, 0);
            grunt.Die(this);
            NewTarget();
        }

        // An expired cycle is restarted with Trigger(0.5f) and a new point chosen.
        if (IsPowered && Shoot.Expired)
        {
            Shoot.Trigger(0.5f);
            NewTarget();
        }
    }

    public void RequireTarget()
    {
        // A targetPos of zero means no target.
        if (targetPos == 0)
        {
            NewTarget();
        }
    }

    internal float targetPos;
    GruntPath targetGrunt;

    public void NewTarget()
    {
        targetPos = GetTarget();
        // Clearing the grunt makes RequireTargetGrunt create one for the new point.
        targetGrunt = null;
    }

    /// <summary>
    /// Measured in tower local space, using the grunt's progress when there is one. The 5 unit
    /// limit is wider than the 2 units GetTarget aims for, so a target is kept while it moves a
    /// little.
    /// </summary>
    bool IsTargetInvalid()
    {
        if (targetPos == 0)
        {
            return true;
        }

        float targetProgress = targetGrunt != null ? targetGrunt.PathProgress : targetPos;
        var targetPosition = new Track.TrackPosition(Stage.Path, targetProgress);
        Vector3 localTargetPosition = targetPosition.GetLocalPositionAt(0);
        localTargetPosition = (transform.worldToLocalMatrix * Stage.Path.transform.localToWorldMatrix).MultiplyPoint3x4(localTargetPosition);
        var dist = (localTargetPosition - Vector3.zero).sqrMagnitude;
        return dist > 5 * 5;
    }

    bool PassedFrame(Repeater oldT, Repeater newT, float time)
    {
        // True only when this frame moved TimeSince from below time to at or above it.
        return oldT.TimeSince < time && newT.TimeSince >= time;
    }

    GruntPath RequireTargetGrunt(float pos, float delay)
    {
        if (targetGrunt == null)
        {
            GruntType type = SelectGruntTarget();
            // Starting the grunt speed times delay behind pos makes it arrive at pos after delay;
            // speed 2 and delay 1 place it 2 units back.
            pos -= type.GruntPrefab.Speed * delay;

            // A path spawner supplies the grunt; otherwise one is created directly from the type.
            if (Stage.Spawner is SpawnerPath)
            {
                targetGrunt = ((SpawnerPath)Stage.Spawner).RequireGrunt(pos, type);
            }
            else
            {
                targetGrunt = type.Create(Stage) as GruntPath;
            }

            targetGrunt.PathProgress = pos;
            // A random sideways offset across the path in -0.35..0.35.
            targetGrunt.PathX = UnityEngine.Random.Range(-0.35f, 0.35f);
            targetGrunt.SpawnTime = UnityEngine.Time.time;
        }

        return targetGrunt;
    }

    public override void CloneTarget(Tower otherT)
    {
        var other = otherT as TowerLaser;
        if (other != null)
        {
            this.targetPos = other.targetPos;
            this.targetGrunt = other.targetGrunt;
            // Snaps the pivot to the copied aim.
            this.SetPivotRotation(this.GetPivotRotation());
        }
    }

    public override void AttemptShoot()
    {
        // A manual shot jumps the cycle to 0.5 seconds before the end of the fire phase, unless it
        // is already inside that last 0.5 seconds; with ReorgPhaseDuration 1.5 and
        // FirePhaseDuration 0.5 that window is 1.5 to 2.0.
        float targetTime = ReorgPhaseDuration + FirePhaseDuration * 1 - 0.5f;
        float cutOffTime = ReorgPhaseDuration + FirePhaseDuration * 1;

        if (Shoot.TimeSince < targetTime || Shoot.TimeSince > cutOffTime)
        {
            // The point moves 20% toward a new random one and the grunt is dropped, so a fresh
            // grunt is made there when the fire phase ends.
            this.targetPos = Mathf.Lerp(this.targetPos, GetTarget(), 0.2f);
            this.targetGrunt = null;
            Shoot.SetTime(targetTime);
        }

        base.AttemptShoot();
    }

    public override void NotifyPowered(bool value)
    {
        base.NotifyPowered(value);

        // With no target yet, the cycle jumps to the start of the fire phase and the pivot snaps
        // instead of easing.
        bool delayShoot = targetPos == 0;
        if (delayShoot)
        {
            Shoot.SetTime(ReorgPhaseDuration);
        }

        if (IsTargetInvalid())
        {
            NewTarget();
        }

        SetPivotRotation(GetPivotRotation(), !delayShoot);
    }

    float GetTarget()
    {
        // Tries up to 100 random path distances and keeps the first within 2 units of the tower in
        // its local space. If none is close enough it returns the last sample, and it returns 0
        // when there is no Stage.
        float value = 0;
        if (Stage != null)
        {
            var track = Stage.Path;
            Matrix4x4 t2s = transform.worldToLocalMatrix * track.transform.localToWorldMatrix;

            for (int i = 0; i < 100; i++)
            {
                value = UnityEngine.Random.Range(0, Stage.Path.Length);
                var trackPos = new Track.TrackPosition(track, value);
                Vector3 localPos = trackPos.GetLocalPositionAt(0);
                localPos = t2s.MultiplyPoint3x4(localPos);
                if ((localPos - Vector3.zero).sqrMagnitude < 2 * 2)
                {
                    break;
                }
            }
        }
        return value;
    }

    public override StageMeta.TowerMeta GetMeta()
    {
        return new StageMeta.TowerMeta
        {
            Type = Type,
            Offset = Mathf2.Fact(Shoot.TimeSince, Shoot.Interval)
        };
    }

    public override void RestoreMeta(StageMeta.TowerMeta tmeta)
    {
        // Shoot must exist with its interval before TimeSince is set.
        if (!Initialised)
        {
            Initialise();
        }
        Shoot.TimeSince = (Mathf.Floor(Time.time / Shoot.Interval) * tmeta.Interval) + tmeta.Offset;
    }
}
