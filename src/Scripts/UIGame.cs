/*
 * Drives the in-game HUD page. Each LateUpdate reads the stage position, resource counters and
 * production factor from Game and refreshes labels, stage buttons, dim and spinners. It also eases
 * its own RectTransform between its rest layout and a collapsed strip above whichever UITab is
 * open, and slides the tabs in or out to match. Label text is rewritten only when the rounded
 * display value changes, using Shortify keys that match the StringifyCost precision. Tab
 * navigation, stage switching and two secret character sequences come in through public methods,
 * and Awake caches the layout and components that every frame relies on.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;

public class UIGame : UIPage
{
    public Game Game;
    public Camera GameCamera;

    public UIDropPodPorgress DropPodProgress;
    CanvasGroup dropPodProgress_CanvasGroup;

    public DLG_MessageBox DLG_CodeDialog;

    public UIMenu MenuUI;
    public Button BTN_StageNext;
    public Button BTN_StagePrev;
    public Button[] BTN_StageButtons ;
    public Button BTN_TabClose;
    public RectTransform TopBar;
    public Image IMG_Dim;
    public Image IMG_LoadSpinner;
    public Button BTN_CloudSave;
    public Text TXT_StageName;
    RectTransformInfo TXT_StageNameInfo;
    public Text TXT_BioMass;
    /// <summary>
    /// The -999 start values make the first LateUpdate see a change and write each label; for
    /// example Shortify(-999) gives -9990, which no non-negative count matches.
    /// </summary>
    long bioMass = -999;
    public Text TXT_BioMassInc;
    float bioMassInc = -999;
    public Text TXT_BioMassBonus;
    int bioMassBonus = -999;
    public Text TXT_Coins;
    long coins = -999;

    public Color TXT_BioMassDeplColor = Color.red;
    Color TXT_BioMassInitColor;

    public Color TXT_BioMassIncBoostColor = Color.yellow;


    RectTransformInfo rtInfo;

    public RectTransform BlackGuard;

    public AudioSourceRandomizer TabOpenAudio;
    public AudioSourceRandomizer TabCloseAudio;
    public AudioSourceRandomizer TabChangeAudio;

    public RectTransform GameRTForeground;

    public Stage Stage { get { return Game.Stage; } }
    
    [Serializable]
    public struct Konami {
        public string Code;
        int id;

        public Konami (string code) {
            Code = code;
            id = 0;
        }

        /// <summary>
        /// Returns true only on the call that completes Code. A wrong character drops id to 0
        /// without being tested as a new first character, so with Code "1234321" the input
        /// '1','1','2' ends at id 0. After a completion the next call resets id, so the sequence
        /// must be typed again in full.
        /// </summary>
        public bool Progress (char c) {
            if (id < Code.Length && Code[id] == c) {
                id ++;
            } else {    
                id = 0;
            }
            return id >= Code.Length;
        }
        public void Reset () {
            id = 0;
        }

    }
    /// <summary>
    /// Kept as fields and advanced in place, so progress persists between NotifyKonami calls; both
    /// are reset whenever this page activates.
    /// </summary>
    public Konami Konami1 = new Konami("1234321");
    public Konami Konami2 = new Konami("12124343");

    /// <summary>
    /// Caches the label's starting colour, later used as the normal biomass and income colour, plus
    /// the rest layouts of this page and of the stage name's parent; LateUpdate eases back to
    /// these, so TXT_StageName and DropPodProgress must be assigned.
    /// </summary>
    public void Awake () {
        if (TXT_BioMass != null) {
            TXT_BioMassInitColor = TXT_BioMass.color;
        }
        rtInfo = new RectTransformInfo(GetComponent<RectTransform>());
        TXT_StageNameInfo = new RectTransformInfo((RectTransform)TXT_StageName.transform.parent);
        dropPodProgress_CanvasGroup = DropPodProgress.GetComponent<CanvasGroup>();
        
        base.Awake();
    }

    public override void Activate () {
        Konami1.Reset();
        Konami2.Reset();
        
        // Returning from a tab plays the close sound; Deactivate plays the open sound for the
        // reverse move.
        if (Manager.LastActive is UITab && TabCloseAudio != null) {
            TabCloseAudio.Play();
        } 
        base.Activate();
    } 
    public override void Deactivate () {
        // When a tab or the menu takes over, the page stays enabled through Deactivate_NoDisable
        // so LateUpdate can keep animating the collapse; any other successor takes the base path.
        if (Manager.Active is UITab || Manager.Active is UIMenu) {
            if (TabOpenAudio != null) {
                TabOpenAudio.Play();
            } 
            Deactivate_NoDisable();
        } else {
            base.Deactivate();
        }
    } 
    
    /// <summary>
    /// Gives 0 while anchorMin.y sits at the stored rest value and 1 once it reaches the top edge
    /// (y = 1), where an open tab has pushed the page out.
    /// </summary>
    public float GetTabActivation () {
        return Mathf2.Unlerp(rtInfo.AnchorMin.y, 1, rtInfo.Transform.anchorMin.y);
    }
    /// <summary>
    /// The game counts as visible only when the main camera is enabled, the menu's activation is
    /// below 0.5 and the page is less than 0.9 of the way collapsed.
    /// </summary>
    public bool GetIsGameVisible () {
        if (!Scene.Instance.CameraManager.MainCamera.isActiveAndEnabled) {
            return false;
        }
        if (MenuUI.GetActivation(
            0.08f,
            0.25f
        ) >= 0.5f) {
            return false;
        }
        return GetTabActivation() < 0.9f;
    }
    
    float oldActiv = -1;
    public void LateUpdate () {
        // softStageId is a fractional stage position: rounding picks the stage whose name is
        // shown, and the remainder in [-0.5, 0.5] drives a crossfade. For example 1.25 gives stage
        // 1 and 0.25, so the name is at half alpha and eased toward -50 on x.
        int unlockedId = Game.GetUnlockedStageId();
        int stageId = Game.StageId;
        float softStageId      = Game.GetStageSoftId();
        int stageIdInt     = Mathf.Clamp(Mathf.RoundToInt(softStageId), 0, Game.Stages.Length-1);
        float stageIdSubInt    = Mathf.Clamp(softStageId - stageIdInt, -0.5f, 0.5f);
        TXT_StageName.text = Game.Stages[stageIdInt].Name;
        if (TXT_StageNameInfo != null) {
            TXT_StageNameInfo.Alpha = Mathf.Lerp(
                1, 0, 
                Mathf.Abs(stageIdSubInt) / 0.5f
            );
            TXT_StageNameInfo.Offset = new Vector2(
                Easing.PowerIn(
                    0, 
                    stageIdSubInt > 0 ? -50 : 50, 
                    2, 
                    Mathf.Abs(stageIdSubInt) / 0.5f
                ),
                0
            );
        }
        if (BTN_StagePrev != null) {
            // Enabled state follows the committed StageId while visibility follows the rounded
            // soft position, so a button can appear before it is usable; interactable is written
            // only when it differs.
            if (BTN_StagePrev.interactable != stageId > 0) {
                BTN_StagePrev.interactable = stageId > 0;
            }
            BTN_StagePrev.gameObject.SetActive((stageIdInt > 0));
        }
        if (BTN_StageNext != null) {
            if (BTN_StageNext.interactable != stageId < unlockedId) {
                BTN_StageNext.interactable = stageId < unlockedId;
            }
            BTN_StageNext.gameObject.SetActive((stageIdInt < unlockedId));
        }
        
        if (TXT_BioMass != null) {
            // Tints the biomass label toward the depletion colour when ValueD exceeds Value. With
            // Value 1000 and ValueD 1300 this gives sqrt(300 / 300) = 1, the full depletion
            // colour; the same gap counts for less as Value grows.
            double bm = Game.BioMassField.Value, bmd = Game.BioMassField.ValueD;
            float deplet = (float)Math.Sqrt(Math.Max(0, bmd-bm)/(200 + bm*0.1f));
            TXT_BioMass.color = Color.Lerp(TXT_BioMassInitColor, TXT_BioMassDeplColor, deplet);
        }
        
        // Text is rebuilt only when the Shortify key changes; 123456 and 123400 both key to 123000
        // and keep showing "123k".
        if (TXT_BioMass != null && ChangedShortified(ref bioMass, Game.BioMassField.ValueD)) {
            TXT_BioMass.text = StringifyCost(bioMass);
        }
        if (TXT_Coins != null && ChangedShortified(ref coins, Game.CoinsField.ValueD)) {
            TXT_Coins.text = StringifyCost(coins);
        }
        
        // The income label takes the boost colour while a production factor timeout is pending
        // (anything but DateTime.MaxValue) or the current stage is buffed; the colour is set
        // together with the text.
        float bmInc = Game.EstimateAverageBaseIncome() * Game.ProductionFactor;
        if (TXT_BioMassInc != null && ChangedShortified(ref bioMassInc, bmInc)) {
            TXT_BioMassInc.text = "+" + StringifyCostMin(bioMassInc);
            PurchaseManager pm = Scene.Instance.Purchases;
            TXT_BioMassInc.color = 
                pm.GetNextProductionFactorTimeout() != DateTime.MaxValue || Game.Stage.IsBuffed() ?
                TXT_BioMassIncBoostColor:
                TXT_BioMassInitColor;
        }
        
        // Shows the production factor as a bonus percentage, so 1.25 gives "+25%"; results of 0 or
        // below clear the text.
        int newBioMassBonus = Mathf.RoundToInt(Game.ProductionFactor * 100 - 100);
        if (TXT_BioMassBonus != null && Changed(ref bioMassBonus, newBioMassBonus)) {
            TXT_BioMassBonus.text = bioMassBonus > 0 ? ("+" + bioMassBonus.ToString("0") + "%") : string.Empty;
        }
        
        // addScreenRT stays 0 here, so the collapsed layout lines up with the tab's OffsetMax.y.
        float addScreenRT = 0;
        // While a tab is open and this page is inactive, anchorMin and offsetMin ease each frame
        // toward a strip at the top (anchor y = 1, bottom offset at the tab's OffsetMax.y). In
        // every other case, including an open menu, they ease back to the rest layout captured in
        // Awake.
        if (!IsActive && Manager.Active is UITab) {
            UITab t = (Manager.Active as UITab);
            if (t == null) {
                t = (Manager.LastActive as UITab);
            }
            float aa = Easing.StatefulPowerInOut(TimeSinceDeactivation, Time.deltaTime, 0.4f, 4);
            Vector2 nextAnchorMin = Vector2.Lerp(rtInfo.Transform.anchorMin, new Vector2(0, 1), aa);
            Vector2 nextOffsetMin = Vector2.Lerp(rtInfo.Transform.offsetMin, new Vector2(0, t.RTInfo.OffsetMax.y+addScreenRT), aa);
            rtInfo.Transform.anchorMin = nextAnchorMin;
            rtInfo.Transform.offsetMin = nextOffsetMin;
        } else {
            float aa = Easing.StatefulPowerInOut(TimeSinceActivation, Time.deltaTime, 0.4f, 4);
            Vector2 nextAnchorMin = Vector2.Lerp(rtInfo.Transform.anchorMin, rtInfo.AnchorMin, aa);
            Vector2 nextOffsetMin = Vector2.Lerp(rtInfo.Transform.offsetMin, rtInfo.OffsetMin, aa);
            rtInfo.Transform.anchorMin = nextAnchorMin;
            rtInfo.Transform.offsetMin = nextOffsetMin;
        }
        
        GameRTForeground.anchorMin = rtInfo.Transform.anchorMin;
        GameRTForeground.offsetMin = rtInfo.Transform.offsetMin;
        
        // activation is 1 with the page at rest and 0 when fully collapsed. The dim, top bar, drop
        // pod progress and close button are touched only when it changes, and oldActiv starting at
        // -1 forces the first frame through.
        float activation = 1-GetTabActivation();
        if (activation != oldActiv) {
            // Dim alpha is derived from activation against the range 0.4 to 0; at 0.01 or below,
            // the dim and the top bar are hidden.
            IMG_Dim.color = new Color(0, 0, 0, Mathf2.Unlerp(0.4f, 0f, activation));
            IMG_Dim.gameObject.SetActive(IMG_Dim.color.a > 0 && activation > 0.01f);
            TopBar.gameObject.SetActive(activation > 0.01f);
            CanvasGroup cg = dropPodProgress_CanvasGroup;
            cg.alpha = Mathf2.Unlerp(0.01f, 0.35f, activation);
            // Drop pod visibility depends on the first stage's BoxDropper, whichever stage is
            // current.
            BoxSpawner boxSpawner = Game.Stages[0].BoxDropper;
            DropPodProgress.gameObject.SetActive(
                cg.alpha > 0 && 
                boxSpawner != null && boxSpawner.AllowDrop
            );
            if (BTN_TabClose != null) {
                BTN_TabClose.gameObject.SetActive(activation < 0.99f);
            }
        }
        if (activation != oldActiv || !IsActive) {
            UITab lastActive = (Manager.LastActive as UITab),
                  curActive  = (Manager.Active as UITab);
            // dir is +1 when the new tab comes after the previous one in sibling order, -1 when
            // before, and 0 unless both are tabs. The outgoing tab (i = 0) gets sign -1 and the
            // incoming one +1, so going from sibling 2 to 4 slides the old tab toward -width and
            // brings the new one in from +width; y pushes both below the parent's height as
            // activation nears 1.
            int dir = lastActive == null || curActive == null ?
            0 :
                (lastActive.transform.GetSiblingIndex() < curActive.transform.GetSiblingIndex() ? 
                1 : 
               -1);
            
            Rect parentRect = ((RectTransform)transform.parent).rect;
            float width = parentRect.width;
            for (int i = 0; i < 2; i ++) {
                UITab tab = i == 0 ? lastActive : curActive;
                if (tab != null) {
                    Vector2 nextPos = Vector2.zero;
                    nextPos.y = Mathf.Lerp(addScreenRT, -(parentRect.height+tab.RTInfo.OffsetMax.y), activation);
                    nextPos.x = width*dir*(i*2-1)*Easing.PowerInOut(1, 0, 4, tab.GetActivation(
                        0.2f,
                        0.2f
                    ));
                    tab.RTInfo.Offset = nextPos;
                }
            }
            // BlackGuard shows only while neither page is a tab and the HUD is not fully at rest.
            BlackGuard.gameObject.SetActive(
                lastActive == null &&
                curActive == null &&
                activation < 0.999f
            );
        }
        oldActiv = activation;
        
        Game.UpdateCamera();
        
        
        // The cloud spinner shows only while persistence is loading or signing in and the HUD is
        // more than half open; the cloud button needs a signed-in user, no loading and cloud save
        // turned off.
        bool loading_cloud = Game.Persistence.IsLoadingOrLoggingIn && activation > 0.5f;
        bool allow_cloud = false;
        if (!loading_cloud && GPGames.Instance.LoggedIn) {
            allow_cloud = !Game.Persistence.EnableCloudSave;
        }
        if (IMG_LoadSpinner != null) {
            IMG_LoadSpinner.gameObject.SetActive(loading_cloud);
            if (loading_cloud) {
                Color c = IMG_LoadSpinner.color;
                // Fades in at 2 alpha per second. The rotation eases through a half turn each
                // second, since 0.5 - 0.5cos(pi t) runs from 0 to 1 as t goes from 0 to 1 and then
                // restarts; hiding zeroes alpha so the next showing fades in again.
                IMG_LoadSpinner.color = c.SetA(Mathf.Clamp01(c.a+Time.deltaTime*2));
                IMG_LoadSpinner.transform.localRotation = Quaternion.AngleAxis((0.5f - 0.5f*Mathf.Cos(Time.time%1*Mathf.PI))*-180, Vector3.forward);
            } else {
                IMG_LoadSpinner.color = IMG_LoadSpinner.color.SetA(0);
            }
        }
        if (BTN_CloudSave != null) {
            BTN_CloudSave.gameObject.SetActive(allow_cloud && activation > 0.5f);
        }
        
        // Once the menu has been active for more than 0.2 seconds the HUD disables itself, which
        // also stops this LateUpdate.
        if (Manager.Active is UIMenu && MenuUI.TimeSinceActivation > 0.2f) {
            gameObject.SetActive(false);
        }
    }
    
    public void EnableCloudSave () {
        GPGames.Instance.EnableCloudSave();
    }

    /// <summary>
    /// Moves the layout a fraction activation of the way toward the top anchor with a 2000 bottom
    /// offset, in a single step.
    /// </summary>
    public void SetBarActivation (float activation) {
        Vector2 nextAnchorMin = Vector2.Lerp(rtInfo.Transform.anchorMin, new Vector2(0, 1), activation);
        Vector2 nextOffsetMin = Vector2.Lerp(rtInfo.Transform.offsetMin, new Vector2(0, 2000), activation);
        rtInfo.Transform.anchorMin = nextAnchorMin;
        rtInfo.Transform.offsetMin = nextOffsetMin;
    }

    /// <summary>
    /// Selecting the already open tab closes it by navigating back to this page.
    /// </summary>
    public void NavigateToTab (UITab tab) {
        if (tab.IsActive) {
            CloseTab();
        } else {
            if (TabChangeAudio != null) {
                TabChangeAudio.Play();
            }
            tab.NavigateToSelf();
        }
    }
    public void CloseTab () {
        NavigateToSelf();
    }

    /// <summary>
    /// Switches only to a different stage at or below the unlocked id.
    /// </summary>
    public void SetStage (int stageId) {
        int curId = Game.Stages.IndexOf(Game.Stage);
        if (curId != stageId && stageId <= Game.GetUnlockedStageId()) {
            Game.SetStage(Game.Stages[stageId]);
        }
    }
    
    /// <summary>
    /// The target is clamped to the stage array only; at stage 0 a delta of -1 stays 0 and nothing
    /// is set.
    /// </summary>
    public void DeltaStage (int delta) {
        int curId = Game.Stages.IndexOf(Game.Stage);
        int nid = Mathf.Clamp(curId+delta, 0, Game.Stages.Length-1);
        if (curId != nid) {
            Game.SetStage(Game.Stages[nid]);
        }
    }
    
    /// <summary>
    /// Below 100 of each unit (b, m, k) one decimal is kept, and from 100 upward none. So 1234567
    /// gives "1.2m" and 150000000 gives "150m"; ToString uses the current culture's decimal
    /// separator.
    /// </summary>
    public static string StringifyCostMin (float cost) {
        return 
            cost >= 100000000000f ? 
                (cost/1000000000f).ToString("0")+"b" :
            cost >= 1000000000f ? 
                (cost/1000000000f).ToString("0.#")+"b" 
            : 
            cost >= 100000000f ?     
                (cost/1000000f).ToString("0")+"m" 
            : 
            cost >= 1000000f ? 
                (cost/1000000f).ToString("0.#")+"m" : 
            cost >= 100000 ? 
                (cost/1000f).ToString("0")+"k" : 
            cost >= 1000 ? 
                (cost/1000f).ToString("0.#")+"k" :  
            cost >= 100 ?  
                cost.ToString("0") : 
            cost.ToString("0.#") + string.Empty;
    }
    /// <summary>
    /// Same as StringifyCostMin except the one-decimal k form starts at 5000 rather than 1000, so
    /// 3500 shows as "3500" here and "3.5k" there.
    /// </summary>
    public static string StringifyCost (float cost) {
        return 
            cost >= 100000000000f ? 
                (cost/1000000000f).ToString("0")+"b" : 
            cost >= 1000000000f ? 
                (cost/1000000000f).ToString("0.#")+"b" 
            : 
            cost >= 100000000f ?     
                (cost/1000000f).ToString("0")+"m" 
            : 
            cost >= 1000000f ? 
                (cost/1000000f).ToString("0.#")+"m" : 
            cost >= 100000 ? 
                (cost/1000f).ToString("0")+"k" : 
            cost >= 5000 ? 
                (cost/1000f).ToString("0.#")+"k" :  
            cost >= 100 ?  
                cost.ToString("0") : 
            cost.ToString("0.#") + string.Empty;
    }
    static bool Changed (ref long dest, long value) {
        if (dest == value) {
            return false;
        }
        dest = value;
        return true;
    }
    static bool Changed (ref int dest, int value) {
        if (dest == value) {
            return false;
        }
        dest = value;
        return true;
    }
    /// <summary>
    /// Produces a comparison key at the precision StringifyCost shows, not a displayable value.
    /// 123456 uses step 1000 and gives 123000, while below 100 the step is 0.1 and is not
    /// multiplied back, so 12.34 gives 123.
    /// </summary>
    static long Shortify (float cost) {
        float stepSize = cost >= 100000000000f ? 
                1000000000f :
            cost >= 1000000000f ? 
                100000000f
            : 
            cost >= 100000000f ?     
                1000000f
            : 
            cost >= 1000000f ? 
                100000f : 
            cost >= 100000 ? 
                1000f : 
            cost >= 5000 ? 
                100f :  
            cost >= 100 ?  
                1f :
                0.1f;
        return (long)(Math.Round(cost / stepSize) * (stepSize > 1 ? stepSize : 1));
    }
    /// <summary>
    /// dest keeps the raw value, not the key, and is overwritten only when the keys differ.
    /// </summary>
    static bool ChangedShortified (ref long dest, long value) {
        long lastShortC = Shortify(dest);
        long shortC = Shortify(value);
        if (lastShortC == shortC) {
            return false;
        }
        dest = value;
        return true;
    }
    static bool ChangedShortified (ref float dest, float value) {
        long lastShortC = Shortify(dest);
        long shortC = Shortify(value);
        if (lastShortC == shortC) {
            return false;
        }
        dest = value;
        return true;
    }

    
    /// <summary>
    /// Each character advances both sequences independently.
    /// </summary>
    public void NotifyKonami (char c) {
        if (Konami1.Progress(c)) {
            PurchaseKonami("__KONAMI1");
        }
        if (Konami2.Progress(c)) {
            PurchaseKonami("__KONAMI2");
        }
    }
    /// <summary>
    /// The code item is granted only if it exists and is still available for purchase; a success
    /// dialog is shown and the purchase is reported with source "konami".
    /// </summary>
    void PurchaseKonami (string code) {
        PurchaseManager s = Scene.Instance.Purchases;
        Item_IAP i = s.GetCodeItem(code);
        if (i != null && i.AvailableForPurchase) {
            DLG_CodeDialog.Show("Success", "Secret code unlocked!");
            s.NotifyPurchase(i, "konami");
        }
    }
    
}
