/*
 * Shows a tower on a full-screen overlay. Once the optional delay has passed, a non-shooting copy
 * of SourceTower is spawned at the same on-screen size and the source is hidden. The copy eases
 * toward its show-off pose with ScaleCurve, and is shrunk out and destroyed between 4.0 and 4.5 s.
 * Timing uses realtimeSinceStartup and unscaledDeltaTime, so it ignores Time.timeScale.
 * Background, foreground, glow and details fade on fixed timings, CameraManager is told while the
 * background is fully opaque, and the object destroys itself after 5 seconds.
 */
using UnityEngine;

public class Reveal_TowerUnlocked : MonoBehaviour
{
    public Transform TargetTransform;
    public MeshRenderer BackgroundQuad, ForegroundQuad, GlowQuad;
    public ParticleSystem PulseParticles;
    public ParticleSystem BulletBatchOverride;
    public Transform DetailsPanel;
    public Renderer[] DetailRenderers;

    public TextMesh NameText, StatsText;

    public Tower Tower, SourceTower;

    public Gradient BGColor1, BGColor2, BGColor3;
    public AnimationCurve ScaleCurve;

    public AudioSourceRandomizer Sound_Begin, Sound_Pulse, Sound_End;

    float showTime;

    /// <summary>
    /// Counts enabled instances. Reveal_GiftUnlocked reads and writes this same field.
    /// </summary>
    public static int ShowCount = 0;
    public float TimeSinceShow { get { return Time.realtimeSinceStartup - this.showTime; } }

    public void OnEnable() { ShowCount++; }
    public void OnDisable() { ShowCount--; }

    public void Initialize(Tower tower, float delay = 0)
    {
        this.SourceTower = tower;
        // Pushing showTime into the future makes Update return early until the delay has passed.
        this.showTime = Time.realtimeSinceStartup + delay;
        // The quads and details stay hidden until Update spawns the tower copy.
        this.BackgroundQuad.gameObject.SetActive(false);
        this.ForegroundQuad.gameObject.SetActive(false);
        this.GlowQuad.gameObject.SetActive(false);
        this.DetailsPanel.gameObject.SetActive(false);

        // Cached for fading in Update and for destroying their material instances in OnDestroy.
        this.DetailRenderers = this.DetailsPanel.GetComponentsInChildren<Renderer>();

        Update();

        if (Sound_Begin != null)
            Sound_Begin.PlayDelayed(delay);

        Scene.Instance.TimeQuality.Require(0f, 5f);
    }

    // Update is called once per frame
    public void Update()
    {
        if (TimeSinceShow < 0)
            return;

        // Spawn when existing tower hides
        float stateTime = Easing.StatefulPowerIn(this.TimeSinceShow, Time.unscaledDeltaTime, 0.8f, 3);
        float timeBack = Easing.PowerIn(0, 1, 3, Mathf2.Unlerp(4.0f, 4.5f, TimeSinceShow));
        // Spawns the copy only once. After timeBack reaches 1, the copy is destroyed and this
        // condition stays false, so no new copy appears.
        if (Tower == null && showTime > 0 && timeBack < 1)
        {
            TowerType towerType = SourceTower.Type;
            Tower newTower = towerType.Create(null, true);
            if (towerType.ShowOffExtrasPrefab != null)
            {
                // Create extras
                var extras = UnityExt.Instantiate(towerType.ShowOffExtrasPrefab, newTower.transform, true, false);
                extras.localPosition = Vector3.zero;
            }
            UnityExt.SetLayer(newTower, TargetTransform.gameObject.layer, true);
            newTower.transform.SetParent(TargetTransform, true);

            // Work out scaling to match sourceTower on-screen size
            var cameraManager = Scene.Instance.CameraManager;
            // The same two-point projection as the gift reveal. The source position and one unit
            // above it are mapped from the main camera into overlay space to match the on-screen
            // size.
            Vector3 towerPos = cameraManager.MainCamera.WorldToScreenPoint(SourceTower.transform.position);
            Vector3 worldPos = cameraManager.OverlayCamera.ScreenToWorldPoint(towerPos);
            Vector3 towerPosEnd = cameraManager.MainCamera.WorldToScreenPoint(SourceTower.transform.TransformPoint(Vector3.up));
            Vector3 worldPosEnd = cameraManager.OverlayCamera.ScreenToWorldPoint(towerPosEnd);

            newTower.transform.position = worldPos;
            newTower.transform.localScale = Vector3.one * (worldPosEnd - worldPos).magnitude / TargetTransform.localScale.x;
            newTower.transform.rotation = SourceTower.transform.rotation;
            newTower.Pivot.localRotation = SourceTower.Pivot.localRotation;

            this.NameText.text = towerType.Name;
            // The estimated income is rounded, so 12.6 per second shows as "+13".
            this.StatsText.text = string.Format("+{0}", Mathf.RoundToInt(SourceTower.EstimateIncomePerSecond()));

            this.Tower = newTower;
            // The copy is disabled so it does not fire, except for the laser case at 0.5 s below.
            this.Tower.enabled = false; // Dont shoot

            // Override laser batch
            TEffect effect = newTower.LaserEffect;
            // Sends the copy's projectile or barrel particles to BulletBatchOverride, so its shots
            // come from this reveal's particle system.
            if (effect is TEProjectile)
            {
                var projEffect = (TEProjectile)effect;
                projEffect.BulletBatch = null;
                projEffect.BulletParticles = this.BulletBatchOverride;
            }
            else if (effect is TEBarrel6x6)
            {
                var beamEffect = (TEBarrel6x6)effect;
                beamEffect.Particles = this.BulletBatchOverride;
            }

            // The real tower is hidden while the copy is shown. It is re-enabled after 2 s.
            SourceTower.gameObject.SetActive(false);
            this.BackgroundQuad.gameObject.SetActive(true);
            this.ForegroundQuad.gameObject.SetActive(true);
            this.GlowQuad.gameObject.SetActive(true);

            // Monkeypatch scale to fit any weird camera
            var bg = this.BackgroundQuad.transform;
            // Hack for dirty low-budget highly necessary niche super mega 4K compatibility
            float r = cameraManager.OverlayCamera.aspect;
            bg.localScale = Vector3.one * Mathf.Max(1, r);
        }

        if (Tower != null)
        {
            // Tower animation
            // Shoot for a second after placement
            if (TimeSinceShow >= 0.5f && TimeSinceShow - Time.unscaledDeltaTime < 0.5f)
            {
                // Hack for special edge cases
                if (Tower is TowerLaser)
                {
                    // Only laser towers are re-enabled, after a Shoot reset, in the frame that
                    // crosses 0.5 s.
                    var laserTower = (TowerLaser)Tower;
                    laserTower.Shoot.Reset();
                    Tower.enabled = true;
                }
            }

            // ScaleCurve is sampled in seconds since the show started.
            float scale = ScaleCurve.Evaluate(TimeSinceShow);
            // The position chases ShowOffOffset scaled by the curve, and falls back to the origin
            // as timeBack goes to 1.
            this.Tower.transform.localPosition = Vector3.Lerp(Tower.transform.localPosition, Tower.Type.ShowOffOffset * scale * (1 - timeBack), stateTime);
            Tower.transform.localRotation = Quaternion.Lerp(Tower.transform.localRotation, Quaternion.identity, stateTime);
            if (SourceTower != null)
            {
                // Scale
                TowerType sourceType = SourceTower.Type;
                Tower.transform.localScale = Vector3.Lerp(Tower.transform.localScale, sourceType.ShowOffScale * scale *
                        Vector3.Lerp(Vector3.one, Vector3.zero, timeBack), stateTime);
                // Rotate to show point
                Tower.Pivot.localRotation = Quaternion.Lerp(Tower.Pivot.localRotation,
                    Quaternion.AngleAxis(sourceType.ShowOffRot, Vector3.right) * Tower.Type.TowerPrefab.Pivot.localRotation, stateTime);
            }
            // Destroying the copy at 4.5 s also ends the spawn block, because timeBack stays at 1
            // from then on.
            if (timeBack >= 1)
            {
                Destroy(Tower.gameObject);
                Tower = null;
            }
        }

        // Flash when tower appears
        if (TimeSinceShow >= 1.83f && TimeSinceShow - Time.unscaledDeltaTime < 1.83f)
        {
            // Fires only in the frame whose unscaled time range crosses 1.83 s.
            if (this.PulseParticles != null)
                this.PulseParticles.Play();
            if (this.Sound_Pulse != null)
                this.Sound_Pulse.Play();
        }
        // Gradient position runs from 0 to 1 over the 5-second show. SetBGCol writes the shared
        // material, so every renderer using it changes.
        SetBGCol(TimeSinceShow / 5);

        // Proceduralism
        this.BackgroundQuad.transform.localRotation = Quaternion.AngleAxis(TimeSinceShow * 60, Vector3.forward);
        float bgProgress = Easing.PowerOut(0.0f, 1, 2, Mathf2.Unlerp(0.0f, 1.0f, this.TimeSinceShow)) *
            Easing.PowerIn(1, 0, 2, Mathf2.Unlerp(3.8f, 4.7f, this.TimeSinceShow));
        SetA(this.BackgroundQuad, bgProgress);
        // The foreground stays hidden until 0.8 s, then fades out from 0.9 s to about 2.17 s.
        SetA(this.ForegroundQuad, TimeSinceShow < 0.8f ? 0 :
            Easing.PowerOut(1, 0, 3, Mathf2.Unlerp(0.9f, 2.1666665f, this.TimeSinceShow)));
        SetA(this.GlowQuad, (TimeSinceShow < 0.8f ? 0 : 0.5f) * Easing.PowerInOut(1f, 0, 3, Mathf2.Unlerp(2, 5, this.TimeSinceShow)));

        // Show info
        if (TimeSinceShow > 0.9f)
        {
            DetailsPanel.gameObject.SetActive(true);
            // Detail alpha stays at 1 until 3.8 s and reaches 0 at 4.5 s.
            float detailsProgress = Easing.PowerOut(1, 0, 3, Mathf2.Unlerp(3.8f, 4.5f, this.TimeSinceShow));
            for (int i = 0; i < DetailRenderers.Length; i++)
                SetA(DetailRenderers[i], detailsProgress);
        }

        // Let CameraManager know when background overlay is opaque
        Scene.Instance.CameraManager.NotifyOpaqueOverlay(this, bgProgress >= 1);

        // Toggle visibility of existing tower so main cam doesnt see it
        if (this.TimeSinceShow > 2.0f && this.SourceTower != null)
            this.SourceTower.gameObject.SetActive(true);

        // Destroy when finished
        if (TimeSinceShow > 5.0f)
            Object.Destroy(this.gameObject);
    }

    public void OnDestroy()
    {
        // Clears this reveal's opaque notice. The null checks cover a Scene or CameraManager that
        // is already gone.
        if (Scene.Instance != null && Scene.Instance.CameraManager != null)
            Scene.Instance.CameraManager.NotifyOpaqueOverlay(this, false);

        // Destroys the material instances created by Renderer.material reads, including those of
        // the detail renderers.
        Destroy(BackgroundQuad.material);
        Destroy(ForegroundQuad.material);
        Destroy(GlowQuad.material);
        for (int i = 0; i < DetailRenderers.Length; i++)
            Destroy(DetailRenderers[i].material);
    }

    void SetAPremult(Renderer ren, float a)
    {
        ren.material.color = Color.white * a;
    }
    void SetA(Renderer ren, float a)
    {
        ren.gameObject.SetActive(a > 0);
        var col = ren.material.color;
        col.a = a;
        ren.material.color = col;
    }

    /// <summary>
    /// Editor context-menu entries that preview the background gradients at fixed positions.
    /// </summary>
    [ContextMenu("SetBG Beg")]
    public void SetBGBeg() { SetBGCol(0.0f); }
    [ContextMenu("SetBG 1")]
    public void SetBG1() { SetBGCol(0.1f); }
    [ContextMenu("SetBG 2")]
    public void SetBG2() { SetBGCol(0.2f); }
    [ContextMenu("SetBG 3")]
    public void SetBG3() { SetBGCol(0.3f); }
    [ContextMenu("SetBG 4")]
    public void SetBG4() { SetBGCol(0.4f); }
    [ContextMenu("SetBG 5")]
    public void SetBG5() { SetBGCol(0.5f); }
    [ContextMenu("SetBG End")]
    public void SetBGEnd() { SetBGCol(1.0f); }
    public void SetBGCol(float nTime)
    {
        var mat = BackgroundQuad.sharedMaterial;
        mat.SetColor("_Color1", BGColor1.Evaluate(nTime));
        mat.SetColor("_Color2", BGColor2.Evaluate(nTime));
        mat.SetColor("_Color3", BGColor3.Evaluate(nTime));
    }
}
