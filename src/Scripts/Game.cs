/*
 * Runs the game's main loop: it tracks biomass and coins, credits income for time that passed
 * while the game was away or not in focus, and drives the camera zoom between stages. Every frame,
 * Update catches income up through NotifyTimePassed, which replays box drops and tower shots in
 * steps over the elapsed time. Stage changes go through SetStage, and UpdateCamera eases the
 * camera toward the target stage. The target stage is a signed integer whose sign says whether
 * easing is on. Persistence loads state through LoadFromMeta and saves it when the app goes idle
 * or quits, and on a timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityExt = PowerTools.UnityExt;
using Mathf2 = PowerTools.Mathf2;
using ArrayExt = PowerTools.ArrayExt;
using Easing = PowerTools.Easing;
using BitConverter = PowerTools.BitConverter;

public class Game : MonoBehaviour
{
    public AnimatedField    BioMassField;
    public AnimatedField    CoinsField;

    public Stage[]          Stages;
    public StageMeta[]      StageMetas;

    /// <summary>
    /// Hard-wired to false, so anything gated on it stays off.
    /// </summary>
    public static bool EnableForceTouch { get { return false; } }

    public double BioMass { get { return BioMassField.Value; } }
    public double Coins { get { return CoinsField.Value; } }

    public int StageId
    {
        // A negative targetStageId means easing is off while still holding the target, encoded as
        // -id-1. For example -3 decodes to stage 2, and the -1 left by SetStage(-1) decodes to
        // stage 0.
        get { return targetStageId < 0 ? -targetStageId-1 : targetStageId; }
    }

    // so it can be lerping between stages
    private int targetStageId = -1;

    /// <summary>
    /// Soft, fractional stage positions. stageId is the current camera position and oldStageId is
    /// where the current transition began. Both are interpolated by stage size, not by index.
    /// </summary>
    private float oldStageId;
    private float stageId;   
 
    /// <summary>
    /// Uses the decoded StageId, so it still returns a stage while easing is disabled.
    /// </summary>
    public Stage Stage { get { var sid = StageId; return sid < 0 ? null : Stages[sid]; } }
    public float GetStageSoftId ( ) { return stageId; }


    public TowerReveal                  TowerRevealPrefab;
    public Reveal_TowerUnlocked         UnlockDemoPrefab;
    public Reveal_GiftUnlocked          RevealGiftPrefab;
    public IncomeZoomer                 IncomeAnimator;
    public CoinShowAnim                 CoinShowAnimator;
    public Transform                    BioMassPrefab;
    public Transform                    CoinPrefab;

    public GoldenTurretGift             GiftPrefab;

    public System.Action<Stage,Stage>   OnStageChange;

    public WindZoom WindZoom;
    public GameStats GameStats;

    public UIStats CommandHub;
    public UISTowers Shop;
    public UIShop Upgrades;
    public UISInApp InAppShop;
    public PurchaseManager Purchases;
    public TaskManager TaskManager;
    public Tutorial Tutorial;
    public AsteroidBonus AsteroidBonus;
    public UIArtilleryBar ArtilleryBar;
    public CameraManager CameraManager;
    public DLG_MessageBox MessageBox;

    public DialogBox DLG_NoCollection;
    public DialogBox DLG_Collection;
    public DialogBox DLG_100Reward;
    public DLG_Confirm DLG_CoinPurchase;

    public Shader BoostedShader;
    public Shader GoldenShader;
    public TaskItem MoreTask;
    public TaskItem ReviewTask;
    public TaskItem TwitterTask;
    public TaskItem FacebookTask;
    public TaskItem AdTask;

    public Persistence Persistence;
    public AudioSourceRandomizer Sound_ZoomIn;
    public AudioSourceRandomizer Sound_ZoomOut;
    public AudioSourceRandomizer Sound_ZoomSmall;

    public float ProductionFactor { get { return GetProductionFactor(DateTime.Now); } }

    /// <summary>
    /// Multiplies the stats factor by the purchase factor, then adds 20% while a banner ad is
    /// visible. For example 1.5 × 2 × 1.2 = 3.6. The time argument lets offline catch-up rate each
    /// half hour by its own wall-clock time.
    /// </summary>
    public float GetProductionFactor(DateTime time)
    {
        var v = GameStats.GetProductionFactor(time) * Purchases.GetProductionFactor();

        if (Scene.Instance.Advertisements.BannerVisible)
            v *= 1.2f;

        return v;
    }

    public bool IsTimeCheated
    {
        // True when the device clock is set earlier than the last processed update.
        get { return DateTime.Now < LastUpdateTime; }
    }

    /// <summary>
    /// Indexed by the number of gifts opened, wrapping around. Any character other than '0' makes
    /// that gift a boosted one in NotifyGiftOpened.
    /// </summary>
    public string GiftPattern = "1101010010";

    public void Awake()
    {
        // Gives one empty meta per stage until LoadFromMeta replaces them.
        StageMetas = new StageMeta[Stages.Length];
        ClearNotifications();

        Stage initialStage = null;
        // Picks the first active stage among indices 0..Length-2. If none is active, initialStage
        // stays null and SetStage(null) passes -1, which decodes to stage 0 with easing disabled.
        for (targetStageId = 0; targetStageId < Stages.Length-1; targetStageId++)
        {
            if (Stages[targetStageId].gameObject.activeSelf)
            {
                initialStage = Stages[targetStageId];
                break;
            }
        }
        // Starts both soft positions at the loop's final index so there is no transition on the
        // first frame.
        stageId = oldStageId = targetStageId;
        SetStage(initialStage);
    }

    // Use this for initialization
    public void Start()
    {
        Persistence.StartGame(this);
    }

    /// <summary>
    /// Counts frames since the last idle-triggered save. Only NotifyIdleBegin resets it.
    /// </summary>
    public int UpdatesSinceSave = 0;

    public void OnApplicationFocus(bool focus)
    {
        if (!focus)
            NotifyIdleBegin();
        else
            NotifyIdleEnd();
    }

    public void OnApplicationPause(bool paused)
    {
        if (paused)
            NotifyIdleBegin();
        else
            NotifyIdleEnd();
    }

    public void OnApplicationQuit()
    {
        if (IsGameLoaded())
            NotifyIdleBegin(true);
    }

    /// <summary>
    /// Schedules notifications and saves only if more than 10 frames have run since the last idle
    /// save, so rapid focus/pause pairs don't save twice. Quitting always saves. Nothing happens
    /// before a game has been loaded.
    /// </summary>
    void NotifyIdleBegin(bool quitting = false)
    {
        if (!IsGameLoaded())
            return;

        var saving = UpdatesSinceSave > 10;
        if (saving)
        {
            UpdatesSinceSave = 0;
            SetNotifications();
        }

        if (saving || quitting)
        {
            Persistence.SaveGame(this, false);
        }
    }

    /// <summary>
    /// Cancels pending reminders when the player returns. If the last cloud save is over 10 minutes
    /// old, it attempts a cloud load.
    /// </summary>
    void NotifyIdleEnd()
    {
        ClearNotifications();
        
        if (Persistence.TimeSinceCloudSave > TimeSpan.FromMinutes(10))
        {
            Persistence.TryLoadCloud(this);
        }
    }

    public DateTime     LastUpdateTime = DateTime.MinValue;

    public bool IsGameLoaded()
    {
        // DateTime.MinValue is the "not loaded yet" sentinel. Loading any save replaces it.
        return LastUpdateTime != DateTime.MinValue;
    }

    public TimeSpan PlayTime = new TimeSpan(0);

    /// <summary>
    /// Replaces runtime state with the saved meta and pushes each StageMeta into its Stage. It then
    /// forces the animated fields to show their values at once and tops up gifts. The meta array is
    /// resized when the saved stage count differs from the scene's: missing stages get default
    /// metas and extra ones are dropped.
    /// </summary>
    public void LoadFromMeta(GameMeta gameMeta)
    {
        BioMassField.Value    = gameMeta.Biomass;
        CoinsField.Value      = gameMeta.Coins;
        StageMetas            = gameMeta.StageMetas;
        GameStats             = gameMeta.GameStats;
        LastUpdateTime        = gameMeta.LastUpdateTime;
        PlayTime              = gameMeta.PlayTime;
            
        if (StageMetas.Length != Stages.Length)
        {
            var newArr = new StageMeta[Stages.Length];
            Array.Copy(StageMetas, newArr, Math.Min(StageMetas.Length, newArr.Length));
            StageMetas = newArr;
        }

        for (var i = 0; i < StageMetas.Length && i < gameMeta.StageMetas.Length; i++)
            StageMetas[i] = gameMeta.StageMetas[i];

        for (var i = 0; i < StageMetas.Length; i++)
        {
            var stage = Stages[i];
            stage.RestoreMeta(StageMetas[i]);
        }

        // Measured before any catch-up runs, so the analytics event reports the full absence.
        var timePassed = DateTime.Now - LastUpdateTime;

        Analytics.CustomEvent("Resume", new Dictionary<string, object>
        {
            {"duration_h", timePassed.TotalHours},
            {"level", GameStats.CumulativeTowerLevel}
        });

        // force update the fields
        BioMassField.Set();
        CoinsField.Set();

        UpdateGifts();
    }

    void ClearNotifications()
    {
        Notifications.Clear();
        notifCleared = true;
    }

    /// <summary>
    /// Lets SetNotifications skip a second Clear when NotifyIdleEnd has already cleared.
    /// </summary>
    private bool notifCleared;

    /// <summary>
    /// Uses fixed IDs 0–3 so each call overwrites the same four reminders. ID 0 fires when
    /// collection capacity fills. IDs 1–3 fire at 46, 92 and 236 hours.
    /// </summary>
    void SetNotifications()
    {
        if (!Scene.Instance.Settings.GetNotifications())
        {
            return;
        }
        if (!notifCleared)
            ClearNotifications();

        notifCleared = false;

        if (GameStats.MaxCollectionTime > 0)
            Notifications.SendNotification(0, TimeSpan.FromSeconds(GameStats.MaxCollectionTime), "Turret Fusion", "Capacity full! Tap to collect biomass.");
        
        // Four messages and at most three draws, so the Consume calls never empty the list and the
        // reminders never repeat a line.
        var messages = new List<string> { "Our scientists are cooking up something big!", "We need you captain.", "These turrets arent going to build themselves", "The enemy is overrunning us!" };
        Notifications.SendNotification(1, TimeSpan.FromHours(46), "Turret Fusion", GameStats.DailyCoins > 0 ? "Collect your daily coins." : Consume(messages));
        Notifications.SendNotification(2, TimeSpan.FromHours(92), "Turret Fusion", Consume(messages));
        Notifications.SendNotification(3, TimeSpan.FromHours(236), "Turret Fusion", Consume(messages));    
    }

    /// <summary>
    /// Draws a random message and removes it, so later draws from the same list get a different
    /// one.
    /// </summary>
    string Consume(List<string> messages)
    {
        var i = UnityEngine.Random.Range(0,messages.Count);
        var s = messages[i];
        messages.RemoveAt(i);
        return s;
    }

    /// <summary>
    /// Empties every stage's towers, sets biomass to 1000, adds 30 coins (also counted in lifetime
    /// totals) and clears shop purchase counts. It then returns the camera to stage 0 and resets
    /// the tutorial. Coins on hand are added to, not reset.
    /// </summary>
    public void FactoryResetGame()
    {
        for (var i = 0; i < Stages.Length; i++)
        {
            var sm = StageMetas[i];
            sm.Towers = new StageMeta.TowerMeta[0];
            StageMetas[i] = sm;
            Stages[i].RestoreMeta(sm);
        }

        BioMassField.Value = 1000;
        BioMassField.Set();
        NotifyCoinIncome(30);

        GameStats.NotifyRestart();

        Shop.RequireItems(-1);
        for (var i = 0; i < Shop.AllTowerTypes.Length; i++)
        {
            Shop.AllTowerTypes[i].BuyCountBio   = 0;
            Shop.AllTowerTypes[i].BuyCountCoin  = 0;
        }

        SetStage(0);
        // Sets stage 0's drop timer to 0.8 of its cycle, so the first box comes soon.
        Stages[0].BoxDropper.Drop.SetTimeN(0.8f);

        Tutorial.ResetToFactory();
    }

    /// <summary>
    /// Same reset as FactoryResetGame but keeps the tutorial state. It shows the reward dialog on
    /// exactly the 100th restart and recomputes gifts, since the gift count grows with restarts.
    /// </summary>
    public void RestartGame()
    {
        for (var i = 0; i < Stages.Length; i++)
        {
            var sm = StageMetas[i];
            sm.Towers = new StageMeta.TowerMeta[0];
            StageMetas[i] = sm;
            Stages[i].RestoreMeta(sm);
        }

        BioMassField.Value = 1000;
        BioMassField.Set();
        NotifyCoinIncome(30);

        GameStats.NotifyRestart();

        Shop.RequireItems(-1);
        for (var i = 0; i < Shop.AllTowerTypes.Length; i++)
        {
            Shop.AllTowerTypes[i].BuyCountBio   = 0;
            Shop.AllTowerTypes[i].BuyCountCoin  = 0;
        }

        SetStage(0);
        Stages[0].BoxDropper.Drop.SetTimeN(0.8f);

        if (GameStats.RestartCount == 100)
            DLG_100Reward.Show();

        UpdateGifts();
    }

    /// <summary>
    /// Scans down for the highest stage that has any tower. It stops at 0, so it returns 0 even
    /// when no stage has towers.
    /// </summary>
    public int GetUnlockedStageId()
    {
        var t = Stages.Length - 1;
        while (t > 0)
        {
            if (Stages[t].Towers.Count > 0)
                break;
            --t;
        }
        return t;
    }

    /// <summary>
    /// Piecewise-linear size for a fractional stage id. The segment index is clamped to Length-2 so
    /// t+1 stays valid, and ids past the ends extrapolate. With sizes [1,4,16], sid 1.5 gives
    /// lerp(4,16,0.5) = 10, and sid 2.5 gives lerp(4,16,1.5) = 22.
    /// </summary>
    float GetStageSize(float sid)
    {
        var t = Mathf.Clamp(Mathf.FloorToInt(sid),0,Stages.Length-2);

        return Mathf.LerpUnclamped(Stages[t].Size, Stages[t+1].Size, sid-t);
    }

    /// <summary>
    /// Inverse of GetStageSize. It finds the highest segment whose lower size is below the given
    /// size, down to 0, then unlerps within it. With sizes [1,4,16], size 10 gives 1 +
    /// (10-4)/(16-4) = 1.5.
    /// </summary>
    float GetStageId(float size)
    {
        var t = Stages.Length-2;
        while (t > 0)
        {
            if (Stages[t].Size < size)
                break;
            --t;
        }
        return t + Mathf2.UnlerpUnclamped(Stages[t].Size, Stages[t+1].Size, size);
    }

    public void UpdateCamera()
    {
        var size       = GetStageSize(stageId);

        // Runs only while easing is on and a transition is pending. It recovers progress from the
        // current size, maps it through LerpFromPowerInOut, advances it linearly, and applies
        // PowerInOut. Progress moves at 2 per second, or 0.1 with Left Shift held, so a transition
        // takes about half a second.
        if (targetStageId >= 0 && targetStageId != oldStageId)
        {
            var t = Mathf.InverseLerp(GetStageSize(oldStageId),GetStageSize(targetStageId),GetStageSize(stageId));
            t = Easing.LerpFromPowerInOut(t,3);
        
            t = Mathf.MoveTowards(t, 1, Time.deltaTime * (Input.GetKey(KeyCode.LeftShift) ? 0.1f : 2f));
            t = Easing.PowerInOut(0f,1f,3f,t);
        
            size = Mathf.Lerp(GetStageSize(oldStageId), GetStageSize(targetStageId), t);
            stageId = GetStageId(size);
        }

        CameraManager.UpdateCameraEnableds();

        if (CameraManager.MainCamera.isActiveAndEnabled)
        {
            // Converts vertical FOV to a horizontal one using the pixel aspect ratio. Wider than
            // 22 counts as a zoomed-out view that keeps the stage's transition object visible.
            var fov = CameraManager.MainCamera.fieldOfView * CameraManager.MainCamera.pixelWidth / CameraManager.MainCamera.pixelHeight;
            var transitionZoom = fov > 22;

            var unlockedStageId = GetUnlockedStageId();
            // Clamped to unlocked stages, so the player cannot see stages beyond the highest one
            // that has towers.
            var clampStageId    = Mathf.Clamp(GetStageId(size),0,unlockedStageId);
            var activeStageId = Mathf.RoundToInt(clampStageId);
        
            // summate all the attributes from the surrounding visible cameras
            var cs      = new CameraManager.CameraSummation();

            for (var i = 0; i < Stages.Length; i++)
            {
                var s       = Stages[i];
                // The world is scaled by stage size over camera size, so it shrinks as the camera
                // zooms out. At scale below 0.9 the transition object is shown.
                var scale   = s.Size / size;
            
                s.gameObject.SetActive(i == activeStageId);
                if (i == activeStageId)
                {
                    s.World.localScale = Vector3.one * scale;

                    if (s.Transition != null)
                        s.Transition.gameObject.SetActive(scale < 0.9f || transitionZoom);
                }

                // Weight falls off linearly with distance in stage ids. At 1.25, stage 1 gets
                // 0.75, stage 2 gets 0.25 and all others get 0.
                var lerp = Mathf.Clamp01(1-Mathf.Abs(clampStageId-i));
                if (lerp > 0)
                {
                    cs = CameraManager.CameraSummation.Aggregate(cs, s.Camera.Camera, lerp);
                }
            }

            // do the transformations to the camera
            cs.Apply(CameraManager.MainCamera);

            // change background colour
            CameraManager.SetClearColour(cs.BackgroundColor);

            // update the bounds of the camera
            CameraManager.UpdateBounds();
        }

        {
            var p1       = GetStageId(size);
            var p2 = GetStageId(size) + 0.07f;

            // Wind is shown only while easing is on, so it is hidden during manual pinch scaling.
            WindZoom.gameObject.SetActive(targetStageId >= 0);

            if (WindZoom.gameObject.activeInHierarchy)
            {
                // Grows by 30% per whole stage. At stageId 2 the scale is 0.2 × 1.6 = 0.32.
                WindZoom.transform.localScale = Vector3.one * (1+Mathf.FloorToInt(stageId) * 0.3f) * 0.2f;
                WindZoom.UpdateMesh(p1*6,p2*6,(Mathf.Floor(p1)+0.07f)*6,Mathf.Ceil(p1)*6);
            }
        }
    }

    // Update is called once per frame
    public void Update()
    {
        UpdatesSinceSave++;

        var timeNow = DateTime.Now;
        var deltaTime = timeNow - LastUpdateTime;

        // A gap over 10 s is treated as a return from absence. Every stage is simulated, including
        // the visible one, and play time is not increased. Smaller gaps skip the current stage
        // because it runs live.
        if (deltaTime.TotalSeconds > 10)
        {
            var start = BioMass;
            NotifyTimePassed(timeNow, false);

            // notify when biomass is collected
            if (deltaTime.TotalSeconds > 60 && GameStats.MaxTowerLevel >= 2)
            {
                var diff = (float)(BioMass - start);

                if (diff > 0)
                {
                    var text = DLG_Collection.BoxTransform.FindChild("TXT_Income").GetComponent<Text>();
                    if (text != null)
                        text.text = "+" + UIGame.StringifyCost(diff);

                    DLG_Collection.Show();
                }
                else
                {
                    DLG_NoCollection.Show();
                }
            }
        }
        else
        {
            if (deltaTime > TimeSpan.Zero)
                PlayTime += deltaTime;

            NotifyTimePassed(timeNow);
        }

        BioMassField.Update(Time.deltaTime);
        CoinsField.Update(Time.deltaTime);

        // Spreads periodic UI work across different frames. Rare checks run every 130 frames, and
        // the three notification icons run at offsets 40, 50 and 59 of each 60.
        if (Time.frameCount % 130 == 0)
            UpdateRareNotifications();

        if (Time.frameCount % 60 == 40)
            CommandHub.UpdateNotificationIcon();
        if (Time.frameCount % 60 == 50)
            Shop.UpdateNotificationIcon();
        if (Time.frameCount % 60 == 59)
            Upgrades.UpdateNotificationIcon();

        // Autosaves every 2 minutes. It writes to the cloud only if the last cloud save is over 10
        // minutes old and no load or login is in progress.
        if ((DateTime.Now - Persistence.LastSaveTime).TotalSeconds > 120)
        {
            var cloudsave = !Persistence.IsLoadingOrLoggingIn && (Persistence.TimeSinceCloudSave > TimeSpan.FromMinutes(10));
            Persistence.SaveGame(this, cloudsave);
        }
    }

    /// <summary>
    /// Credits daily coins and replays production between LastUpdateTime and endTime. The replay
    /// runs in half-hour chunks, each using the production factor at its own wall-clock start.
    /// Within each chunk, each stage is stepped from box drop to box drop, and tower shots are
    /// counted in each step.
    /// </summary>
    void NotifyTimePassed(DateTime endTime, bool ignoreCurrent = true)
    {
        // Counts calendar-day boundaries crossed. From 23:50 one day to 00:10 two days later, Days
        // = 2, so 2 × DailyCoins are credited.
        NotifyCoinIncome(Mathf.Max(0,(endTime.Date-LastUpdateTime.Date).Days) * GameStats.DailyCoins);

        var time        = endTime - LastUpdateTime;
        var maxTime     = TimeSpan.FromSeconds(GameStats.MaxCollectionTime);
        
        // The elapsed time is clamped to [0, MaxCollectionTime], so a clock set backwards produces
        // nothing and long absences are capped.
        if (time < TimeSpan.Zero)
            time = TimeSpan.Zero;

        if (time > maxTime)
            time = maxTime;

        // LastUpdateTime only moves forward.
        if (endTime > LastUpdateTime)
            LastUpdateTime = endTime;

        // Maps the simulated span onto Time.time so that it ends at the current frame's time.
        // Tower shot phases are computed in this time base.
        var resumeTime  = Time.time - (float)time.TotalSeconds;
        var endResume   = Time.time;

        for (float hour = 0; hour < time.TotalHours; hour += 0.5f)
        {
            var hourTime = TimeSpan.FromHours(hour);
            var endHourTime = TimeSpan.FromHours(hour+0.5f);
            var hourStart   = resumeTime + (float)hourTime.TotalSeconds;
            var hourEnd     = resumeTime + (float)endHourTime.TotalSeconds;

            hourEnd = Mathf.Min(endResume,hourEnd);

            var averageProductionFactor = GetProductionFactor(endTime-time+hourTime);

            for (var i = 0; i < Stages.Length; i++)
            {
                var stage = Stages[i];

                if (ignoreCurrent && stage == Stage)
                    continue;

                var wasEnabled = stage.enabled;
                // The stage is disabled during the replay and its earlier enabled state is
                // restored afterward.
                stage.enabled = false;

                // step through the hours in question and evaluate
                // the state after 30 minute steps to see if any shots should have been triggered
                var stepTime = hourStart;
                float nextTime;
                // Each step runs to the chunk end, or to the next box drop if a drop can land in a
                // free slot. The cap of 20 steps bounds the work per stage per chunk.
                for (int iter = 0; iter < 20 && stepTime < hourEnd; stepTime = nextTime, iter++)
                {
                    nextTime = hourEnd;

                    if (stage.BoxDropper != null && stage.BoxDropper.AllowDrop && stage.GetAvailableSlot() != null)
                    {
                        nextTime = Mathf.Min(nextTime, stepTime + stage.BoxDropper.GetTimeTillDrop());
                    }

                    if (stage.BoxDropper != null)
                    {
                        stage.BoxDropper.Step(TimeSpan.FromSeconds(nextTime-stepTime));
                    }

                    var meta = i < StageMetas.Length ? StageMetas[i] : default(StageMeta);

                    if (meta.Towers != null)
                    {
                        for (int t = 0; t < meta.Towers.Length; t++)
                        {
                            var tower  = meta.Towers[t];

                            if (!tower || tower.Interval == 0)
                                continue;

                            // Counts the shots between the two times. With interval 2 and offset
                            // 0.5, going from 10 to 13 gives shot ids floor(4.75) = 4 and
                            // floor(6.25) = 6, which is 2 shots.
                            var lastShotId      = FloorToLong((stepTime-tower.Offset)/tower.Interval);
                            var nextShotId      = FloorToLong((nextTime-tower.Offset)/tower.Interval);

                            if (nextShotId < lastShotId)
                                throw new Exception("Shoot is going backwards with "+stepTime+" to "+nextTime+": "+lastShotId+">"+nextShotId);

                            // Over 10 shots, or a tower with no grunt types, uses the average
                            // income per shot. Otherwise each shot rolls a grunt and earns that
                            // grunt's income.
                            if (nextShotId-lastShotId > 10 || tower.Type.GruntTypes.Length == 0)
                            {
                                // cumulative grunts
                                NotifyBioMassIncome((nextShotId-lastShotId) * stage.GetAverageIncomePerShot(tower) * averageProductionFactor);
                            }
                            else
                            {
                                for (var id = lastShotId; id < nextShotId; id++)
                                {
                                    var grunt = global::Stage.SelectChance(tower.Type.GruntTypes);
                                    if (grunt == null)
                                        Debug.LogError("Unable to find grunt for " + tower);
                                    else
                                        NotifyBioMassIncome(grunt.Income * averageProductionFactor);
                                }
                            }
                        }
                    }
                    if (nextTime < stepTime)
                    {
                        Debug.LogError("Times were negative!");
                        break;
                    }
                }

                stage.enabled = wasEnabled;
            }
        }
    }

    /// <summary>
    /// Income adds to the lifetime totals in GameStats. The two consume methods below only subtract
    /// from the balance.
    /// </summary>
    public void NotifyBioMassIncome(double income)
    {
        BioMassField.Value += income;
        GameStats.TotalBiomass += income;
    }

    public void NotifyCoinIncome(double income)
    {
        CoinsField.Value += income;
        GameStats.TotalCoins += income;
    }

    public void NotifyBioMassConsume(double cost)
    {
        BioMassField.Value -= cost;
    }

    public void NotifyCoinConsume(double cost)
    {
        CoinsField.Value -= cost;
    }

    /// <summary>
    /// Grants one coin on exactly the 6th pod. From the 12th pod on, each opening has a 1 in 100
    /// chance, or 1 in 50 while coins are under 2. The animated coin starts at the box after 0.1 s.
    /// </summary>
    public void NotifyPodOpened(TowerBox box)
    {
        Scene.Instance.TimeQuality.Require(0,0.5f);

        GameStats.NotifyPodOpened();

        if ((GameStats.TotalPodsOpened == 6
            || (GameStats.TotalPodsOpened >= 12 && UnityEngine.Random.Range(0,Coins < 2 ? 50 : 100) == 0)))
        {
            NotifyCoinIncome(1);
            NotifyCoin(box.transform.position, 0.1f);
        }
    }

    public void UpdateGifts()
    {
        try
        {
            // Entitlement is 3 per restart beyond the first, plus one per 6 levels of
            // GameTowerLevel capped at 3, plus IAP upgrades. With 1 restart, level 8 and no IAP: 0
            // + min(1+1, 3) + 0 = 2.
            var giftCount   = (GameStats.RestartCount - 1) * 3 + Mathf.Min((GameStats.GameTowerLevel/6)+1,3) + GameStats.IAPUpgradeCount;
            var toGenerate  = Mathf.Max(0, giftCount - GameStats.TotalGiftsOpened);

            Debug.Log("Creating " + toGenerate + "/" + giftCount + " gifts");

            var toExhaust   = toGenerate;

            // Only stages 0–2 get gifts, and only those that are unlocked. Gifts still lying on
            // stages count against the budget, and each empty stage from the highest down gets at
            // most one new gift per call.
            var gsid        = Mathf.Min(GetUnlockedStageId(),2);

            for (var i = gsid; i >= 0; i--)
            {
                if (Stages[i].Gifts != null && Stages[i].Gifts.Count > 0)
                    toExhaust--;
            }

            for (var i = gsid; i >= 0; i--)
            {
                if (toExhaust <= 0)
                    break;

                if (Stages[i].Gifts != null && Stages[i].Gifts.Count > 0)
                    continue;

                Stages[i].RequireGift();

                toExhaust--;
            }
        }
        catch
        {
        }
    }

    public void NotifyGiftOpened(GoldenTurretGift gift)
    {
        // Read before GameStats.NotifyGiftOpened, so the pattern index is the opened count before
        // this gift.
        var boosted = GiftPattern[GameStats.TotalGiftsOpened % GiftPattern.Length] != '0';

        GameStats.NotifyGiftOpened();

        var candidates   = new List<TowerType>();

        for (var i = 0; i < Shop.AllTowerTypes.Length; i++)
        {
            var goldState = Shop.AllTowerTypes[i].GoldenState != TowerType.GoldenStates.None;

            // Boosted gifts choose from types that are not golden yet. Other gifts choose from
            // types that are already golden. If no type qualifies, any type can be chosen.
            if (boosted ? !goldState : goldState)
                candidates.Add(Shop.AllTowerTypes[i]);
        }

        var type = candidates.Count == 0
                   ? ArrayExt.SelectRandom(Shop.AllTowerTypes, int.MaxValue)
                   : ArrayExt.SelectRandom(candidates, boosted ? 5 : int.MaxValue);

        // True when the chosen type already had a golden state before this gift.
        var giftIsNew = type.GoldenState != TowerType.GoldenStates.None;
        
        if (type.GoldenState == TowerType.GoldenStates.None)
        {
            type.GoldenState = TowerType.GoldenStates.Unlocked;

            // Marks the type golden at once, but refreshes the tower sheen only after a 1-second
            // wait.
            StartCoroutine(_UpdateGoldStates(type));
        }

        var anim = UnityExt.Instantiate(RevealGiftPrefab, RevealGiftPrefab.transform.parent, true, false);
        anim.Initialize(gift, type, giftIsNew);
    }

    public IEnumerator _UpdateGoldStates(TowerType type)
    {
        yield return new WaitForSeconds(1f);

        UpdateGoldStates(type);
    }

    /// <summary>
    /// Refreshes the sheen on every non-null tower in every stage.
    /// </summary>
    public void UpdateGoldStates(TowerType type)
    {
        for (var i = 0; i < Stages.Length; i++)
        {
            var stage = Stages[i];

            if (stage == null)
                continue;

            for (var j = 0; j < stage.Towers.Count; j++)
            {
                var tower = stage.Towers[j];
                if (tower == null)
                    continue;
                tower.UpdateSheen(false);
            }
        }
    }

    public void NotifyCoin(Vector3 position, float delay = 0)
    {
        var coinInstance = UnityExt.Instantiate(CoinPrefab, transform, true, false);
        coinInstance.transform.position = position;

        CoinShowAnimator.AddItem(coinInstance, delay);
    }

    public void NotifyMerge(Tower tower, TowerSlot slot, bool nextLevel)
    {
        var level = 0;

        if (tower != null)
        {
            // The level is the tower type's position in the combined type lists of stages 0–2. For
            // example, with five types on stage 0, the third type on stage 1 is level 7. Setting i
            // to 100 ends the outer loop once the type is found. A black hole adds its own Level-1
            // to this.
            for (var i = 0; i < 3; i++)
            {
                var st = Stages[i];
                for (var j = 0; j < st.TowerTypes.Length; j++)
                {
                    var tt = st.TowerTypes[j];
                    if (tt == tower.Type)
                    {
                        i = 100;
                        break;
                    }
                    ++level;
                }
            }

            if (tower is TowerBlackHole)
                level+= ((TowerBlackHole)tower).Level-1;
        }

        // Compared before GameStats.NotifyMerge, so these test whether this merge exceeds the
        // previous record.
        var levelUp   = (tower is TowerBlackHole ? level > GameStats.GameTowerLevel : level > GameStats.MaxTowerLevel);
        var baseLevel = level > GameStats.GameTowerLevel;

        GameStats.NotifyMerge(tower != null ? tower.Type : null, level);

        Scene.Instance.TimeQuality.Require(0,0.5f);

        if (tower is TowerBlackHole)
        {
            // Black-hole merges always jump to stage 3. The spawn animation plays at level 1 and
            // the reward dialog at level 100.
            SetStage(3);

            var bh = ((StageBlackHole)Stages[3]);

            if (bh.Level == 1)
            {
                bh.BeginSpawnAnimation(1);
            }

            if (bh.Level == 100)
                DLG_100Reward.Show();
        }
        else if (tower != null)
        {
            // Moves the camera to the tower's stage only when the merge reaches a new game-wide
            // level.
            if (nextLevel && baseLevel)
            {
                var sid = ArrayExt.IndexOf(Stages,tower.Stage);
                SetStage(sid);
            }

            if (levelUp)
            {
                var level_up = UnityExt.Instantiate(UnlockDemoPrefab,UnlockDemoPrefab.transform.parent,true,false);
                level_up.Initialize(tower, 0.5f);
            }
        }

        // The gift entitlement depends on GameTowerLevel, so gifts are recomputed after a
        // level-raising merge.
        if (nextLevel)
            UpdateGifts();
    }

    /// <summary>
    /// Enables share and review tasks once level thresholds are passed. The Facebook and Twitter
    /// tasks also require at least one restart.
    /// </summary>
    private void UpdateRareNotifications()
    {
        if (GameStats.MaxTowerLevel > 6 && ReviewTask.GetReadyForInvoke())
        {
            InAppShop.NotifyTaskEnabled(ReviewTask, true);
        }

        if (GameStats.MaxTowerLevel > 13 && MoreTask.GetReadyForInvoke())
        {
            InAppShop.NotifyTaskEnabled(MoreTask, true);
        }

        if (GameStats.RestartCount >= 1)
        {
            if (GameStats.GameTowerLevel > 6 && FacebookTask.GetReadyForInvoke())
            {
                InAppShop.NotifyTaskEnabled(FacebookTask, true);
            }

            if (GameStats.GameTowerLevel > 12 && TwitterTask.GetReadyForInvoke())
            {
                InAppShop.NotifyTaskEnabled(TwitterTask, true);
            }
        }

        if (AdTask.GetIsReady())
        {
            Upgrades.NotifyTaskEnabled(AdTask, true);
        }
    }

    public void DropAsteroidBonus()
    {
        Debug.Log("Asteroid field!");
        AsteroidBonus.Initialise(Stage);
    }

    /// <summary>
    /// Floors toward negative infinity by hand. For example, -2.5 gives -3 and -2.0 gives -2.
    /// </summary>
    long FloorToLong(double v)
    {
        if (v >= 0)
            return (long)v;
        return (long)(v - 0.99999f);
    }

    public Tower SpawnTower(TowerType type, bool isReward)
    {
        Stage spawned_stage = null;

        // Uses the first stage whose type list contains the type. Setting i to 1000 ends the outer
        // loop.
        for (var i = 0; i < Stages.Length; i++)
        {
            var st = Stages[i];
            for (var j = 0; j < st.TowerTypes.Length; j++)
            {
                if (st.TowerTypes[j] == type)
                {
                    spawned_stage = st;
                    i = 1000;
                    break;
                }
            }
        }
        var tower = spawned_stage.Spawn(type);

        // When a reward has no free slot, the tower whose type sits earliest in the stage's type
        // list is removed and the spawn is retried.
        if (tower == null && isReward)
        {
            Tower mergeCandidate = null;
            int mergeChoice = 100;

            // Find a tower to merge with
            for (var i = 0; i < spawned_stage.Towers.Count; i++)
            {
                var t = spawned_stage.Towers[i];

                var ind = ArrayExt.IndexOf(spawned_stage.TowerTypes, t.Type);
                if (ind < mergeChoice)
                {
                    mergeChoice = ind;
                    mergeCandidate = t;
                }
            }

            if (mergeCandidate != null)
            {
                var slot = spawned_stage.GetSlotForTower(mergeCandidate);
                if (slot != null)
                {
                    slot.Unbind(mergeCandidate);
                }

                mergeCandidate.OnDestroy();
                Destroy(mergeCandidate.gameObject);
            }

            // retry
            tower = spawned_stage.Spawn(type);
        }

        if (tower == null)
        {
            // Messages are shown only for player-initiated spawns. A failed reward spawn returns
            // null silently.
            if (!isReward)
            {
                if (type.TowerPrefab is TowerBlackHole)
                    MessageBox.Show("Fuse failed", "Black hole is too unstable!");
                else
                    MessageBox.Show("No space", "Fuse some towers to make more space.");
            }
            return tower;
        }

        spawned_stage.NotifySlotChanged(null);
        SetStage(ArrayExt.IndexOf(Stages,spawned_stage));

        // Play some flashy effects
        if (isReward)
        {
            var gameUI = FindObjectOfType<UIGame>();
            gameUI.NavigateToSelf();

            var spawn = UnityExt.Instantiate(TowerRevealPrefab, spawned_stage.World, true, false);
            var slot = spawned_stage.GetSlotForTower(tower);
            spawn.Initialise(tower, slot, 1.0f);
        }

        return tower;
    }

    public void SetStage(Stage stage)
    {
        var sid = System.Array.IndexOf(Stages, stage);
        SetStage(sid);
    }

    /// <summary>
    /// Starts an eased transition from the current soft position to nsid. The sound is small within
    /// 0.3 stages, zoom-in toward lower ids and zoom-out otherwise. Listeners then receive the
    /// previous and new Stage.
    /// </summary>
    public void SetStage(int nsid)
    {
        Scene.Instance.TimeQuality.Require(0, 0.6f);

        var oldStage = Stage;

        oldStageId = stageId;
        targetStageId = nsid;

        if (targetStageId != stageId)
        {
            var sr = Mathf.Abs(targetStageId-stageId) <= 0.3f ? Sound_ZoomSmall : targetStageId < stageId ? Sound_ZoomIn : Sound_ZoomOut;
        
            if (sr != null)
                sr.Play();
        }

        if (OnStageChange != null)
            OnStageChange(oldStage, Stage);
    }

    /// <summary>
    /// Rebuilds that stage's saved meta from its live state, which NotifyTimePassed reads for tower
    /// timings.
    /// </summary>
    public void NotifySlotChanged(Stage stage, TowerSlot towerSlot)
    {
        var sid = System.Array.IndexOf(Stages, stage);
        StageMetas[sid] = Stages[sid].GetMeta(StageMetas[sid]);
    }

    /// <summary>
    /// Pinch zoom. The camera size is divided by scale. The segment index then walks to the segment
    /// containing the new size within the unlocked range, and stageId moves to that id through
    /// SoftClamp to [0, unlocked]. Easing is turned off so UpdateCamera does not override the
    /// manual position.
    /// </summary>
    public void ScaleStage(float scale)
    {
        scale   = 1f / scale;

        var gsid    = GetUnlockedStageId();
        var st      = Mathf.Clamp(Mathf.FloorToInt(stageId), 0,Mathf.Max(gsid-1,0));
        var s1      = Stages[st];
        var s2      = Stages[st+1];
        var size    = Mathf.LerpUnclamped(s1.Size, s2.Size, (stageId-st));
        var newSize = size * scale;

        // Check L/R
        for (; st > 0 && newSize < Stages[st].Size; st--) ;
        for (; st < (gsid-1) && newSize > Stages[st + 1].Size; st++) ;

        s1                  = Stages[st];
        s2                  = Stages[st+1];

        // calculate id from size, update
        var newStageId   = st + (newSize - s1.Size) / (s2.Size - s1.Size);
        stageId             = Mathf2.SoftClamp(stageId,newStageId-stageId,0,gsid,10);

        // disable lerping
        SetStageIdLerpEnable(false);
    }

    /// <summary>
    /// Ends a manual zoom by moving the target at most one stage in the drag direction, and only if
    /// the soft id is more than criticalV away from it. The target is clamped to unlocked stages
    /// and easing is turned back on.
    /// </summary>
    public void DeltaStage(float criticalV = 0.01f)
    {
        // this is to avoid reacting to minor adjustments to stageId,
        // causing the sound to continuously switch
        SetStageIdLerpEnable(true);
        
        var gsid         = GetUnlockedStageId();
        var nstageId     = targetStageId;

        if (stageId > nstageId + criticalV) nstageId += 1;
        else if (stageId < nstageId - criticalV) nstageId -= 1;

        var tsid = Mathf.Clamp(nstageId, 0,gsid);

        // the size excess indicates how far through the stage we are, which lets us fade out the old stage 
        SetStage(tsid);
        // Starts the transition from a size 10% beyond the current one, measured away from the
        // target. With target size 16 and current size 10, lerp(16,10,1.1) = 9.4, which gives
        // stage id 1.45.
        oldStageId = GetStageId(Mathf.LerpUnclamped(GetStageSize(targetStageId),GetStageSize(stageId),1.1f));
    }
 
    /// <summary>
    /// Toggles the sign encoding, for example 2 ↔ -3. It does nothing when already in the requested
    /// state.
    /// </summary>
    public void SetStageIdLerpEnable(bool enable)
    {
        // so... if negative, targetStageId is not holding any information about the target stage
        if (targetStageId >= 0 != enable)
            targetStageId = -targetStageId-1;
    }

    /// <summary>
    /// Sums each stage's estimated income from its saved meta and adds the visible stage's buffed
    /// live income.
    /// </summary>
    public float EstimateAverageBaseIncome()
    {
        var acc = 0f;
        for (var i = 0; i < StageMetas.Length; i++)
            acc += Stages[i].EstimateAverageIncome(StageMetas[i]);
        
        if (Stage != null)
            acc += Stage.GetBaseBuffedIncome();
        return acc;
    }

    /// <summary>
    /// Saves locally only.
    /// </summary>
    public void SaveGame()
    {
        Persistence.SaveGame(this, false);
    }
}
