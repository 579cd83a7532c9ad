/*
 * Plays a full-screen overlay reveal when a gift yields a tower. A copy of the gift is placed to
 * match its on-screen size, tilted, and shrunk while its "Open" clip plays. The tower model then
 * bubbles in with a details panel. For a duplicate, the tower shrinks away and five coins fly to
 * the UI coin counter, each crediting one coin. Initialize builds the visuals and runs Update
 * once. Update derives every pose from TimeSinceShow and destroys the object after 5 seconds.
 */
using UnityEngine;

public class Reveal_GiftUnlocked : MonoBehaviour {

    [HideInInspector] // assigned from RevealManager
    public Transform Gift, TowerVisuals;
    [HideInInspector] // assigned from RevealManager
    public Transform[] CoinVisuals;

    [HideInInspector] // assigned from RevealManager
    public TowerType TowerType;
    [HideInInspector] // assigned from RevealManager
    public bool Duplicate;

    public Transform Pivot, DetailsPanel;
    public ParticleSystem PulseParticles;
    public Vector3 ShowOffOffset = Vector3.zero;

    public TextMesh NameText, DuplicateText;

    public MeshRenderer BackgroundQuad, ForegroundQuad, GlowQuad;

    public Gradient BGColor1, BGColor2, BGColor3;

    public AudioSourceRandomizer Sound_Begin, Sound_Pulse, Sound_End;

    float showTime;

    public float TimeSinceShow { get { return Time.time - this.showTime; } }

    /// <summary>
    /// Has no storage of its own. It reads and writes Reveal_TowerUnlocked.ShowCount, so enabled
    /// reveals of both kinds add to one shared count.
    /// </summary>
    public static int ShowCount
    {
        get { return Reveal_TowerUnlocked.ShowCount; }
        set { Reveal_TowerUnlocked.ShowCount = value; }
    }
    public void OnEnable() { ShowCount++; }
    public void OnDisable() { ShowCount--; }
    /// <summary>
    /// Reading Renderer.material gives each renderer its own material instance. These instances are
    /// destroyed along with the reveal.
    /// </summary>
    public void OnDestroy()
    {
        Destroy(BackgroundQuad.material);
        Destroy(ForegroundQuad.material);
        Destroy(GlowQuad.material);
    }

    public void Initialize(GoldenTurretGift sourceGift, TowerType towerType, bool duplicate = false)
    {
        this.TowerType = towerType;
        this.Duplicate = duplicate;

        // The gift is cloned, then Cleanup reparents it under Pivot, moves it to the pivot's layer
        // and removes the gift component itself, leaving only its visual hierarchy.
        this.Gift = Cleanup(UnityExt.Instantiate(sourceGift, null, false, false));

        Tower vis = towerType.Create(null, false);
        vis.UpdateSheen(true);
        TowerVisuals = Cleanup(vis);

        this.NameText.text = towerType.Name;

        // Use parent gift dimensions to scale gift visual
        var cameraManager = Scene.Instance.CameraManager;

        // Work out scaling to match parentGift on-screen size
        Vector3 parentPos = cameraManager.MainCamera.WorldToScreenPoint(sourceGift.transform.position);
        // Maps the gift's position, and a point one local unit above it, from main-camera screen
        // space into overlay world space. The distance between the two mapped points is the
        // overlay size of one gift unit. Dividing it by the pivot scale makes it a local scale.
        Vector3 worldPos = cameraManager.OverlayCamera.ScreenToWorldPoint(parentPos);
        Vector3 parentPosEnd = cameraManager.MainCamera.WorldToScreenPoint(sourceGift.transform.TransformPoint(Vector3.up));
        Vector3 worldPosEnd = cameraManager.OverlayCamera.ScreenToWorldPoint(parentPosEnd);

        this.Gift.position = worldPos;
        this.Gift.localScale = Vector3.one * (worldPosEnd - worldPos).magnitude / Pivot.localScale.x;
        this.Gift.rotation = sourceGift.transform.rotation;

        // Scale bg to fill camera view
        var bg = this.BackgroundQuad.transform;
        // Hack for dirty low-budget highly necessary niche super mega 4K compatibility
        float r = cameraManager.OverlayCamera.aspect;
        // For an aspect wider than 1, such as 16:9 ≈ 1.78, the quad is scaled to 1.78. Narrower
        // views keep a scale of 1.
        bg.localScale = Vector3.one * Mathf.Max(1, r);

        this.showTime = Time.time;
        // Runs Update immediately, so the first rendered frame already shows the starting pose.
        Update();
    }
    Transform Cleanup(Component item)
    {
        Transform dupe = item.transform;
        dupe.SetParent(Pivot, false);
        UnityExt.SetLayer(item, this.Pivot.gameObject.layer, true);
        // Destroys only the passed component, not its GameObject. The remaining transform tree is
        // then activated and returned.
        Destroy(item);
        dupe.gameObject.SetActive(true);
        return dupe;
    }

    public void Update()
    {
        if (TimeSinceShow < 0)
            return;

        // Used as the t of frame-to-frame Lerps below, so the gift's rotation, scale and position
        // chase their targets instead of snapping to them.
        float stateTime = Easing.StatefulPowerIn(this.TimeSinceShow, Time.deltaTime, 0.8f, 3);
        // Seconds since 1.83 s, the moment the tower and details panel appear. It is negative
        // before then.
        float scaleNorm = TimeSinceShow - 1.83f;
        // Easing to avoid clipping from low budget sucks
        float uiTransition = Easing.PowerIn(0, 1, 3, Mathf2.Unlerp(4.0f, 4.5f, TimeSinceShow));

        if (this.Gift != null)
        {
            // Eases the gift down to zero over the first second after 1.83 s. The position offset
            // below adds a downward shift that grows as giftScale shrinks, and is skipped once
            // giftScale is 0.
            float giftScale = Easing.PowerIn(1, 0, 3, Mathf.Clamp01(scaleNorm / 1f)) *
                Easing.PowerOut(1, 1.5f, 3, Mathf.Clamp01(scaleNorm));
            Gift.localRotation = Quaternion.Lerp(
                Gift.localRotation,
                Quaternion.AngleAxis(20, Vector3.right) * Quaternion.AngleAxis(10, Vector3.forward),
                stateTime);
            Gift.localScale = Vector3.Lerp(Gift.localScale, Vector3.one * giftScale, stateTime);
            // Move to offset, down slightly on way into scaling-down
            Gift.localPosition = Vector3.Lerp(Gift.localPosition, ShowOffOffset * (1 - uiTransition), stateTime)
                + (giftScale > 0 ? Vector3.down * ((1 / giftScale) - 1) : Vector3.zero)
                + Vector3.up * Easing.PowerIn(0, -1.5f, 2, Mathf.InverseLerp(0, 1, scaleNorm))
                + Vector3.zero;
            // Animate
            Animation vis = Gift.GetComponentInChildren<Animation>();
            // Starts the "Open" clip once scaleNorm turns positive. After that the clip is named
            // "Open", so the clip is not restarted on later frames.
            if (vis.clip == null || vis.clip.name != "Open")
                if (scaleNorm > 0)
                {
                    // Animate always starting at 0
                    vis.clip = vis["Open"].clip;
                    vis.Play();
                }
        }
        if (TowerVisuals != null)
        {
            // Tower visuals stay hidden until 1.83 s.
            TowerVisuals.gameObject.SetActive(scaleNorm > 0);
            // Fancy scaling in
            float towerScale =
                Easing.PowerOut(0.4f,
                    Easing.BubbleEase(0.4f, 1, 0.8f, 5, Mathf.InverseLerp(0.1f, 1.5f, scaleNorm)), 2,
                    Mathf.InverseLerp(0.0f, 0.3f, scaleNorm)) *
                Easing.PowerIn(1, 0, 3, uiTransition) *
                // Scale down near replace time
                (Duplicate ? Easing.PowerIn(1, 0, 3, Mathf.InverseLerp(-0.1f, 0.1f, TimeSinceShow - (3.0f + 0.03f))) : 1);
            // The scale is the product of three parts: a bubble ease-in from 1.83 s, a shrink
            // driven by uiTransition between 4.0 and 4.5 s, and, for duplicates only, a shrink
            // over 2.93–3.13 s. The tower type's ShowOffScale and ShowOffOffset then size and
            // place the result.
            float towerScaleFull = this.TowerType.ShowOffScale * towerScale;
            TowerVisuals.localScale = Vector3.one * towerScaleFull;
            TowerVisuals.localPosition = this.TowerType.ShowOffOffset * towerScale + Vector3.zero;
        }
        DetailsPanel.gameObject.SetActive(TimeSinceShow > 1.83f);
        DetailsPanel.transform.localScale =
            Vector3.one
            * Easing.BubbleEase(0, 1, 1, 5, Mathf.InverseLerp(0.0f, 1, TimeSinceShow - 1.83f))
            * Mathf.Lerp(1, 0, uiTransition);

        // The duplicate label and the coins begin at 3.03 s, which is when the duplicate tower has
        // shrunk away.
        DuplicateText.gameObject.SetActive(TimeSinceShow > 3.0f + 0.03f && Duplicate);
        if (DuplicateText.gameObject.activeSelf)
        {
            DuplicateText.transform.parent.localScale =
                Vector3.one
                * Easing.BubbleEase(2, 1, 0.5f, 5, Mathf.InverseLerp(0.0f, 1, TimeSinceShow - (3.0f + 0.03f)))
                * (1 - uiTransition);

            // Make more if needed
            if (this.CoinVisuals == null || CoinVisuals.Length == 0)
            {
                // If no coins were assigned, five are created with random roll. That count matches
                // the five entries of _CoinEndPositions, which is indexed by i below.
                var game = Scene.Instance.Game;
            const int n = 5;
                this.CoinVisuals = new Transform[n];
                for (int i = 0; i < n; i++)
                {
                    this.CoinVisuals[i] = UnityExt.Instantiate(game.CoinPrefab, this.Pivot, true, true);
                    this.CoinVisuals[i].localRotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
                }
            }
            for (int i = 0; i < CoinVisuals.Length; i++)
            {
                // Coins that have already arrived are nulled and skipped.
                if (CoinVisuals[i] == null)
                    continue;

                Transform trans = CoinVisuals[i].transform;
                float timeSinceShowPost = TimeSinceShow - (3.0f + 0.03f);
                // Rises from 0 to 1 over the 0.3 s ending at 5.0 − 0.1·i. Coin 0 therefore lands
                // at 5.0 s and coin 4 at 4.6 s, while each coin's scale fades to 0 along the same
                // curve.
                float posEndStart = Easing.PowerInOut(0.0f, 1, 2, Mathf.InverseLerp(-0.3f, 0, TimeSinceShow - (5.0f - i * 0.1f)));
                Vector3 endPosNorm = _CoinEndPositions[i];
                trans.localScale = Vector3.one * (Easing.PowerOut(0.0f, 1, 2, Mathf.InverseLerp(0.0f, 0.3f, timeSinceShowPost))
                    * Mathf.Lerp(1, 0, posEndStart));
                var ui = Object.FindObjectOfType<UIGame>();
                var cameraManager = Scene.Instance.CameraManager;
                Vector3 coinUITargetWorldPos =
                    cameraManager.OverlayCamera.ScreenToWorldPoint(
                        cameraManager.UICamera.WorldToScreenPoint(
                            ui.TXT_Coins.transform.position));
                // The coin counter's position is taken through the UI camera to screen space, then
                // through the overlay camera back to world space, and then into the coins' parent
                // space. It is recomputed every frame.
                Vector3 uiTargetPos = CoinVisuals[i].transform.parent.InverseTransformPoint(coinUITargetWorldPos);
                // Each coin spreads to its end offset (over 0.5 + 0.1·i s) with a bounce on top.
                // It then blends toward the counter target as posEndStart goes from 0 to 1.
                trans.localPosition =
                    Vector3.Lerp(endPosNorm * Easing.PowerOut(0.0f, 1, 2, Mathf.InverseLerp(0f,
                    0.5f + i * 0.1f, timeSinceShowPost)) + Vector3.up * Easing.Bounce(1, 0, Mathf.Lerp(-0.36363637f, 1,
                    Mathf.InverseLerp(0f, 0.8f + i * 0.1f, timeSinceShowPost))), uiTargetPos, posEndStart);
                trans.localRotation = Quaternion.AngleAxis((timeSinceShowPost - i * 0.2f) * 180, Vector3.up);

                // Nulling the slot makes each coin credit exactly one NotifyCoinIncome(1), however
                // many frames follow.
                if (posEndStart >= 1)
                {
                    Destroy(CoinVisuals[i].gameObject);
                    CoinVisuals[i] = null;
                    Scene.Instance.Game.NotifyCoinIncome(1);
                }
            }
        }

        // Flash when tower appears
        if (TimeSinceShow >= 1.73f && TimeSinceShow - Time.deltaTime < 1.73f)
        {
            // The pulse fires only in the single frame whose time range crosses 1.73 s.
            if (this.PulseParticles != null)
                this.PulseParticles.Play();
            if (this.Sound_Pulse != null)
                this.Sound_Pulse.Play();
        }

        // BG opacity
        float bgProgress = Easing.PowerOut(0.0f, 1, 2, Mathf2.Unlerp(0.0f, 1.0f, this.TimeSinceShow)) *
            Easing.PowerIn(1, 0, 2, Mathf2.Unlerp(3.8f, 4.7f, this.TimeSinceShow));
        SetA(this.BackgroundQuad, bgProgress);
        // The foreground rises steeply to 0.8 s, then fades out from 0.9 s to about 2.17 s.
        SetA(this.ForegroundQuad, TimeSinceShow < 0.8f ? Easing.PowerIn(0, 1, 32, Mathf2.Unlerp(0.0f, 0.8f + 0.0f, this.TimeSinceShow)) :
            Easing.PowerOut(1, 0, 3, Mathf2.Unlerp(0.9f + 0.0f, 2.1666665f + 0.0f, this.TimeSinceShow)));
        // The glow jumps to half strength at 0.8 s and then eases down to zero between 2 and 5 s.
        SetA(this.GlowQuad, (TimeSinceShow < 0.8f ? 0 : 0.5f) * Easing.PowerInOut(1f, 0, 3, Mathf2.Unlerp(2, 5, this.TimeSinceShow)));

        if (TimeSinceShow > 5.0f)
            Object.Destroy(this.gameObject);
    }
    void SetAPremult(Renderer ren, float a)
    {
        ren.material.color = Color.white * a;
    }
    void SetA(Renderer ren, float a)
    {
        // At alpha 0 the renderer's GameObject is deactivated, so fully transparent quads are not
        // drawn.
        ren.gameObject.SetActive(a > 0);
        var col = ren.material.color;
        col.a = a;
        ren.material.color = col;
    }

    /// <summary>
    /// Local end offsets for the coins, one per coin index.
    /// </summary>
    static readonly Vector3[] _CoinEndPositions = new[]
    {
        new Vector3(-0.2f, -0.5f, 0.0f),
        new Vector3( 0.7f, -0.2f, 0.0f),
        new Vector3( 0.3f,  0.2f, 0.0f),
        new Vector3(-0.7f,  0.1f, 0.0f),
        new Vector3(-0.3f,  0.6f, 0.0f),
    };
}
