/*
 * Runs a scripted tutorial and story dialogue as one long coroutine. It moves through numbered
 * sections as the player opens drop pods, buys and merges towers, reaches tower levels and
 * restarts. Each section starts with IsSkip(id), which compares the id with the saved tutorialId:
 * sections already passed are skipped on load, and the reached id is recorded for Serialize to
 * write. Inside a section the coroutine polls game state each frame through the WaitingFor
 * helpers, which also stop waiting once tutorialId has moved past the current section. A HandData
 * instance, updated from LateUpdate, animates a pointing hand over UI elements or towers to show
 * what to press or drag. ResetToFactory clears progress and restarts the coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
    /// <summary>
    /// Cached yield instructions shared by every instance; yielding the same object from per-frame
    /// loops avoids allocating a new one on each iteration.
    /// </summary>
    private static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    /// <summary>
    /// Used by loops that poll ten times per second instead of every frame, so ten iterations cap a
    /// wait at about one second.
    /// </summary>
    private static WaitForSeconds waitTenthSecond = new WaitForSeconds(0.1f);

    /// <summary>
    /// Looked up from the Scene singleton on every access rather than cached, so it always reflects
    /// the game the scene currently holds.
    /// </summary>
    public Game Game { get { return Scene.Instance.Game; } }

    /// <summary>
    /// Tower-level thresholds compared against GameStats.GameTowerLevel by WaitingForTower;
    /// sections wait for a start value plus an offset, e.g. S2TStartId + 3 waits until the level
    /// reaches 9.
    /// </summary>
    private const int S1TStartId = 0;
    private const int S2TStartId = 6;
    private const int S3TStartId = 12;
    private const int S4StartId = 18;

    /// <summary>
    /// Pointer prefab; HandData needs the instance to have a child at index 0 (the cursor), an
    /// Image below it, and a parent Canvas whose worldCamera is set.
    /// </summary>
    public Transform HandPrefab;

    public UISTowers ShopUI;
    public DLG_MessageBox MessageBox;

    /// <summary>
    /// Store controls the lessons point at and lock; StoreGrid is searched by child index to find
    /// the buy button.
    /// </summary>
    public Button StoreButton;
    public LayoutGroup StoreGrid;
    public Button StoreCloseButton;

    /// <summary>
    /// Upgrade controls, handled like the store ones; UpgradesGrid is searched by child index for
    /// its buy button.
    /// </summary>
    public Button UpgradesButton;
    public RectTransform UpgradesGrid;
    public Button UpgradesCloseButton;
    public UIShop UpgradesUI;

    public Button CosmeticsButton;
    public Button IAPButton;

    public Button BTN_PreviousStage;
    public Button BTN_NextStage;

    public DialogManager Dialog;
    public UIRank RankUI;

    public ParticleSystem AutoDrop_RevealParticles;
    public AudioSourceRandomizer Sound_AutoDropReveal;

    /// <summary>
    /// Prompt offered in section 230 only when banner ads are turned off in settings.
    /// </summary>
    public DLG_Confirm DLG_EnableBannerAds;
    public UIMenu MenuUI;

    /// <summary>
    /// Main guide hand, created partway through DoTutorial and driven from LateUpdate; null before
    /// that point and again after the tutorial ends or is reset.
    /// </summary>
    HandData hand;

    /// <summary>
    /// Furthest section id reached, persisted by Serialize and compared by IsSkip: sections with a
    /// lower id are skipped, while the section equal to it is replayed from its start.
    /// </summary>
    int tutorialId;
    /// <summary>
    /// Handle of the running DoTutorial coroutine, kept so Start can stop an earlier run before
    /// launching a new one.
    /// </summary>
    Coroutine tutorialRoutine;
    /// <summary>
    /// Id of the section currently being entered, set by IsSkip(tutId); it stays at -1 until the
    /// first section, so argument-less IsSkip calls return false before then.
    /// </summary>
    int lastTutId = -1;

    // Use this for initialization
    public void Start()
    {
        // Stopping the earlier run first ensures only one copy of the coroutine is alive when
        // ResetToFactory calls Start again.
        if (tutorialRoutine != null)
        {
            StopCoroutine(tutorialRoutine);
        }
        tutorialRoutine = StartCoroutine(DoTutorial());
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the hand tracks its targets at their final positions
    /// for the frame. The second hand used during the banner ads prompt is updated inside
    /// DoTutorial instead.
    /// </summary>
    public void LateUpdate()
    {
        if(hand != null)
        {
            hand.Update();
        }
    }

    /// <summary>
    /// Decides whether the current section is skipped and records progress. Passing tutId marks
    /// entry into that section; omitting it re-checks the current one. Example with a saved
    /// tutorialId of 50: IsSkip(10) returns true, IsSkip(50) returns false and keeps 50, and
    /// IsSkip(60) returns false and raises tutorialId to 60. Inside a running section, an
    /// argument-less call returns true only if tutorialId was raised above lastTutId from outside,
    /// such as by Serialize reading a later save.
    /// </summary>
    bool IsSkip(int tutId = -1)
    {
        if( tutId >= 0 )
        {
            lastTutId = tutId;
        }
        if (lastTutId >= 0)
        {
            if(tutorialId > lastTutId )
            {
                return true;
            }
            else
            {
                // Not yet past this section, so progress advances to it; this value is what
                // Serialize later writes out.
                tutorialId = lastTutId;
            }
        }
        return false;
    }

    /// <summary>
    /// Yield target for the per-frame polling loops; returns the shared cached instance.
    /// </summary>
    public WaitForEndOfFrame Wait()
    {
        return waitForEndOfFrame;
    }

    /// <summary>
    /// Loop condition for a speech line: true while the dialog is active. When the section is being
    /// skipped, it cancels the speech so the line does not linger, and returns false to end the
    /// loop.
    /// </summary>
    bool WaitingForDialog()
    {
        if (IsSkip())
        {
            Dialog.CancelSpeech();
            return false;
        }
        return Dialog.IsActive;
    }

    /// <summary>
    /// Same pattern as WaitingForDialog for the message box: it hides the box and stops waiting
    /// when the section is skipped.
    /// </summary>
    bool WaitForMessageBox()
    {
        if (IsSkip())
        {
            MessageBox.Hide();
            return false;
        }
        return MessageBox.IsShowing;
    }

    /// <summary>
    /// True while the tower-unlock reveal is still showing or the tower level is below towerId, so
    /// dialogue never starts on top of the reveal; false as soon as the section is skipped.
    /// </summary>
    bool WaitingForTower(int towerId)
    {
        return !IsSkip() && (
            Reveal_TowerUnlocked.ShowCount > 0 ||
            Game.GameStats.GameTowerLevel < towerId
        );
    }

    /// <summary>
    /// Like WaitingForTower, but gated on the restart count; WaitingForReset(1) holds until the
    /// first restart has happened.
    /// </summary>
    bool WaitingForReset(int resetId)
    {
        return !IsSkip() && (
            Reveal_TowerUnlocked.ShowCount > 0 ||
            Game.GameStats.RestartCount < resetId
        );
    }

    /// <summary>
    /// Waits until the player is one restart short of resetId and has reached tower level S4StartId
    /// + 3 + (resetId - 1). Example for resetId 2: it waits while RestartCount is 0; with
    /// RestartCount 1 it waits until the tower level reaches 22; with 2 or more it does not wait at
    /// all. The unlock reveal holds it, as in the other helpers.
    /// </summary>
    bool WaitingForRestartReady(int resetId)
    {
        if(IsSkip())
        {
            return false;
        }
        if(Reveal_TowerUnlocked.ShowCount > 0)
        {
            return true;
        }
        if(Game.GameStats.RestartCount < (resetId-1))
        {
            return true;
        }
        if(Game.GameStats.RestartCount == (resetId - 1))
        {
            if(WaitingForTower(S4StartId + 3 + (resetId - 1)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reads or writes tutorial progress. Only tutorialId carries data. After it comes a count
    /// followed by that many string entries, which reading consumes and discards so the stream
    /// stays aligned. Writing emits a count of zero, so the loop after it does not run.
    /// </summary>
    public void Serialize(Serializer serializer)
    {
        serializer.Serialize(ref tutorialId);
        if (serializer.IsWriting)
        {
            int count = 0;
            serializer.SerializeInline(count);
            for (int i = 0; i < count; i++)
            {
                string str = string.Empty;
                serializer.SerializeInline(str);
            }
        }
        else
        {
            int count = 0;
            serializer.Serialize(ref count);
            for (int i = 0; i < count; i++)
            {
                serializer.SerializeInline(string.Empty);
            }
        }
    }

    /// <summary>
    /// Main tutorial coroutine. A section runs only if IsSkip(id) allows it, and every wait loop
    /// inside a section also ends once IsSkip() turns true, so loading a later save cancels pending
    /// speech and guidance. Steps placed between sections, such as revealing or re-enabling
    /// buttons, run on every pass, so a resumed run restores the UI state the skipped sections
    /// would have left.
    /// </summary>
    public IEnumerator DoTutorial()
    {
        // Wait for the game to be loaded
        while (!Game.IsGameLoaded())
        {
            yield return Wait();
        }

        // Most guidance happens on the first stage, so Stages must hold at least one entry;
        // section 205 also reads Stages[1].
        Stage stage0 = Game.Stages[0];

        // Speakers are looked up by name once and reused for every line below.
        DCharacter sgtJackson = Dialog.GetCharacter("Sergeant");
        DCharacter offWalter = Dialog.GetCharacter("Officer");
        DCharacter liuSimmons = Dialog.GetCharacter("Lieutenant");
        DCharacter cptONiel = Dialog.GetCharacter("Captain");

        UIGame gameUI = MenuUI.GameUI;

        // Disable tutorial only button while its disabled
        if (StoreButton != null)
        {
            // The store, upgrades, IAP and cosmetics buttons start hidden and are revealed as the
            // tutorial passes the points that introduce them, including on resumed runs.
            StoreButton.gameObject.SetActive(false);
        }
        if(UpgradesButton != null)
        {
            UpgradesButton.gameObject.SetActive(false);
        }
        if (CosmeticsButton != null)
        {
            CosmeticsButton.gameObject.SetActive(false);
        }
        if (IAPButton != null)
        {
            IAPButton.gameObject.SetActive(false);
        }

        // BRIEF
        if (!IsSkip(10))
        {
           // Opening line. The loop waits for the dialog to finish but gives up after 10 seconds,
           // then cancels the speech in case it is still showing.
           Dialog.BeginSpeech(sgtJackson, "Welcome to the front line Captain,\nSergeant Jackson reporting in!", 4f);
           float startTime = Time.time;
           while (WaitingForDialog() && Time.time < startTime + 10f)
           {
               yield return Wait();
           }
           Dialog.CancelSpeech();
        }

        // WINS
        if (!IsSkip(20))
        {
            // Forces a first drop pod onto slot 4 if that slot is free, giving tutorial 1 a box to
            // open.
            Log("Force drop");
            if (stage0.TowerSlots[4].Available)
            {
                stage0.BoxDropper.DropTower(20f, stage0.TowerSlots[4]);
            }
            // The pause is left out when the section is being abandoned; most timed pauses below
            // follow the same pattern.
            if (!IsSkip())
            {
                yield return new WaitForSeconds(0.5f);
            }
        }

        // The hand is created whether or not the earlier sections ran, because later sections and
        // the final cleanup use it; from here on, LateUpdate drives it.
        hand = new HandData
        {
            Hand = UnityExt.Instantiate(HandPrefab, transform, true, false),
        };

        // TUTORIAL 1
        if(!IsSkip(30))
        {
            Log("First drop pod");
            if (!IsSkip())
            {
                yield return new WaitForSeconds(0.5f);
            }
            
            // Find generic boxes
            TowerSlot[] boxSlots = stage0.GetSlotsForTower<TowerBox>();
            // Every box slot is pointed at in turn, but the loop waits only for the first box to
            // open; if that slot's tower is not a TowerBox, box is null and the wait ends at once.
            if (!IsSkip() && boxSlots.Length > 0)
            {
                Dialog.BeginSpeech(sgtJackson, "We've delivered your first turret, tap the drop pod to open it.");
                Tower[] towers = new Tower[boxSlots.Length];
                for (int i = 0; i < boxSlots.Length; ++i)
                {
                    towers[i] = boxSlots[i].Tower;
                }
                hand.DoPressAnim(towers);
                TowerBox box = boxSlots[0].Tower as TowerBox;
                while (!IsSkip() && box != null && !box.IsOpen)
                {
                    yield return Wait();
                }
                hand.Stop();
                Dialog.CancelSpeech();

                // Opening the box yields a laser tower; once one exists, its Shoot timer is
                // adjusted through SetTimeN(0.3f).
                while (!IsSkip() && !stage0.Towers.Any<TowerLaser>())
                {
                    yield return Wait();
                }
                TowerLaser tower = stage0.GetTower<TowerLaser>();
                if (tower != null)
                {
                    tower.Shoot.SetTimeN(0.3f);
                }
            }
            if (!IsSkip())
            {
                yield return new WaitForSeconds(2.5f);
            }
        }

        // TUTORIAL 2
        if (!IsSkip(40))
        {
            Dialog.BeginSpeech(sgtJackson, "Destroying invaders will earn us biomass.", 3f);
            while (WaitingForDialog())
            {
                yield return Wait();
            }
        }

        // From here the store button stays visible, whether or not the earlier sections ran.
        StoreButton.gameObject.SetActive(true);

        // TUTORIAL 3
        if (!IsSkip(50))
        {
            Log("Buy tower");
            // Closing the store is blocked until the purchase step is done, so the player cannot
            // leave mid-lesson; it is re-enabled before the hand points at the close button.
            StoreCloseButton.interactable = false;

            // SetRotation must follow DoPressAnim, because SetAction resets the rotation to zero.
            hand.DoPressAnim(StoreButton)
                .SetRotation(140f);
            while (!IsSkip() && !ShopUI.gameObject.activeSelf)
            {
                yield return Wait();
            }
            hand.Stop();

            if (StoreGrid.gameObject.activeInHierarchy)
            {
                if (!IsSkip())
                {
                    yield return new WaitForSeconds(0.3f);
                }
                // The buy button is found by hierarchy position, as child 1 of the grid's third
                // entry, so reordering the store grid changes which button gets highlighted.
                Transform buyBtn = StoreGrid.transform.GetChild(2).GetChild(1);
                hand.DoPressAnim(buyBtn);
                if (!IsSkip())
                {
                    yield return new WaitForSeconds(0.2f);
                }

                Dialog.BeginSpeech(offWalter, "Science Officer Walter reporting! We can use this biomass to manufacture turrets.");
                // Only one tower exists at this point, so a change in the count is taken as the
                // purchase.
                while (!IsSkip() && stage0.Towers.Count == 1)
                {
                    yield return Wait();
                }
                Dialog.CancelSpeech();
                hand.Stop();

                // Moves the newly bought tower into slot 7 when that slot is free, placing it
                // where the merge lesson expects it.
                if (stage0.Towers.Count >= 2 && stage0.TowerSlots[7].Available)
                {
                    Tower otower = stage0.Towers[1];
                    TowerSlot oslot = stage0.GetSlotForTower(otower);
                    oslot.Unbind(otower);
                    stage0.TowerSlots[7].Bind(otower, false);
                }
            }

            if (ShopUI.gameObject.activeSelf)
            {
                StoreCloseButton.interactable = true;
                hand.DoPressAnim(StoreCloseButton);
                while (!IsSkip() && ShopUI.gameObject.activeSelf)
                {
                    yield return Wait();
                }
                hand.Stop();
                // The store button stays non-interactable until all four shop buttons are
                // re-enabled after the fallback section.
                StoreButton.interactable = false;
            }
        }

        // TUTORIAL 4
        if (!IsSkip(60) && stage0.Towers.Count >= 2)
        {
            Log("Merge towers");
            Tower tower1 = stage0.Towers[0];
            Tower tower2 = stage0.Towers[1];
            // DoDragAnim takes targets in path order, so the hand moves from tower2 onto tower1.
            hand.DoDragAnim(tower2, tower1);
            Dialog.BeginSpeech(offWalter, "Our scientists have developed matter fusing technology. Try dragging these two towers together Captain!");
            // A merge destroys at least one of the two towers. Unity's overloaded equality makes a
            // destroyed object compare equal to null, and that ends the loop.
            while (!IsSkip() && tower1 != null && tower2 != null)
            {
                yield return Wait();
            }
            hand.Stop();
            Dialog.CancelSpeech();
            // Waits out the tower-unlock reveal triggered by the merge before the next line.
            while (!IsSkip() && Reveal_TowerUnlocked.ShowCount > 0)
            {
                yield return Wait();
            }
            if (!IsSkip())
            {
                Dialog.BeginSpeech(sgtJackson, "Two identical towers will fuse into a more powerful one.", 3f);
                while (WaitingForDialog())
                {
                    yield return Wait();
                }
            }
        }

        UpgradesButton.gameObject.SetActive(true);
        
        // TUTORIAL 5
        if(!IsSkip(70) && !stage0.BoxDropper.AllowDrop)
        {
            Log("Upgrade drop");
            UpgradesCloseButton.interactable = false;

            hand.DoPressAnim(UpgradesButton)
                .SetRotation(140f);
            while (!IsSkip() && !UpgradesUI.gameObject.activeSelf)
            {
                yield return Wait();
            }
            hand.Stop();

            if (!IsSkip())
            {
                yield return new WaitForSeconds(0.2f);
            }

            if (UpgradesGrid.gameObject.activeInHierarchy)
            {
                // Same hierarchy lookup as the store: child 1 of the third upgrade entry.
                Transform buyBtn = UpgradesGrid.transform.GetChild(2).GetChild(1);
                hand.DoPressAnim(buyBtn);

                Dialog.BeginSpeech(offWalter, "Drop pods are ready! We can now call for a tower to be dropped every 10 seconds.");
                // AllowDrop turning true is taken as the purchase of the drop upgrade.
                while (!IsSkip() && !stage0.BoxDropper.AllowDrop)
                {
                    yield return Wait();
                }
                Dialog.CancelSpeech();
                hand.Stop();

                // Drops are held back again until the upgrades screen is closed and the reveal
                // effect has played, so no pod falls mid-presentation.
                stage0.BoxDropper.AllowDrop = false;
                if (!IsSkip())
                {
                    yield return new WaitForSeconds(0.7f);
                }
            }

            if (UpgradesUI.IsActive)
            {
                UpgradesUI.NavigateBack();
            }

            if (!IsSkip())
            {
                yield return new WaitForSeconds(1.2f);
            }

            stage0.BoxDropper.AllowDrop = true;
            // Sets the drop timer 0.7 seconds short of its interval and aims the next drop at slot
            // 7.
            stage0.BoxDropper.Drop.SetTime(stage0.BoxDropper.Drop.Interval - 0.7f);
            stage0.BoxDropper.NextDropSlotId = 7;

            // Drop progress is revealed
            gameUI.DropPodProgress.gameObject.SetActive(true);
            if (AutoDrop_RevealParticles != null)
            {
                AutoDrop_RevealParticles.Play();
            }
            if (Sound_AutoDropReveal != null)
            {
                Sound_AutoDropReveal.Play();
            }

            if (!IsSkip())
            {
                yield return new WaitForSeconds(1.6f);
            }


            UpgradesCloseButton.interactable = true;
            if (UpgradesUI.IsActive)
            {
                hand.DoPressAnim(UpgradesCloseButton);
                while (!IsSkip() && UpgradesUI.gameObject.activeSelf)
                {
                    yield return Wait();
                }
                hand.Stop();
            }
            UpgradesButton.interactable = false;

            // IsSkip(80) sits inside section 70, so id 80 is recorded only when the drop lesson
            // actually runs.
            if (!IsSkip(80))
            {
                Dialog.BeginSpeech(sgtJackson, "Low level towers will now fall onto any spare platforms.", 3f);
                while (WaitingForDialog())
                {
                    yield return Wait();
                }
            }
        }

        // Fallback incase the towers fell in before new spots were unlocked
        if(!IsSkip(90))
        {
            // Wait for either: New towers to appear, or wait for 1 second
            for (int i = 0; !IsSkip() && i < 10 && stage0.Towers.CountWhere<TowerLaser>() <= 1; ++i)
            {
                // Polls at most ten times, 0.1 s apart, and stops early once a second laser tower
                // exists.
                yield return waitTenthSecond;
            }
            // If there's a single tower and its a box, drop towers
            if (stage0.Towers.CountWhere<TowerLaser>() == 1 && stage0.Towers.CountWhere<TowerBox>() > 0)
            {
                // Points at every box until opening one produces a second laser tower.
                hand.DoPressAnim(stage0.GetTowers<TowerBox>());
                while (!IsSkip() && stage0.Towers.CountWhere<TowerLaser>() < 2)
                {
                    yield return Wait();
                }
                hand.Stop();
            }
        }

        // Tutorial bug fix
        stage0.BoxDropper.AllowDrop = true;
        // These run on every pass, so whatever state sections 50 to 70 left behind, including an
        // early exit through IsSkip, the drops and all four shop buttons end up enabled.
        StoreButton.interactable = true;
        StoreCloseButton.interactable = true;
        UpgradesButton.interactable = true;
        UpgradesCloseButton.interactable = true;

        if (!IsSkip())
        {
            yield return new WaitForSeconds(0.5f);
        }
        // The IAP and cosmetics buttons appear half a second apart.
        if (IAPButton != null)
        {
            IAPButton.gameObject.SetActive(true);
        }

        if (!IsSkip())
        {
            yield return new WaitForSeconds(0.5f);
        }
        if (CosmeticsButton != null)
        {
            CosmeticsButton.gameObject.SetActive(true);
        }
        
        // TUTORIAL 6
        if (!IsSkip(110))
        {
            // From here on, most sections wait for a tower level and then play a few lines;
            // S1TStartId + 2 holds until the level reaches 2.
            while (WaitingForTower(S1TStartId + 2)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Such power!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "This level of tower will be able to destroy the largest of creatures with ease!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }

        // TUTORIAL 7
        if (!IsSkip(115) && Game.Coins == 0)
        {
            // The section runs only if no coins are held on entry. It waits until a coin arrives
            // or tower level 3 is reached, and speaks only in the first case.
            while (Game.Coins == 0 && WaitingForTower(S1TStartId + 3)) { yield return Wait(); }
            if (Game.Coins > 0)
            {
                if (!IsSkip())
                {
                    yield return new WaitForSeconds(2.5f);
                }
                Dialog.BeginSpeech(sgtJackson, "That drop pod contained a coin! We'll need those to purchase advanced upgrades.", 3f);
                while (WaitingForDialog()) { yield return Wait(); }
            }
        }

        // TUTORIAL 8
        if (!IsSkip(120))
        {
            while (WaitingForTower(S1TStartId + 3)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "These new turrets should make short work of the enemy!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "And we are harvesting biomass now at a record rate!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }

        // TUTORIAL 9
        if (!IsSkip(130))
        {
            while (WaitingForTower(S1TStartId + 4)) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "Excellent work Captain!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Don't forget to use the extra biomass we're harvesting to manufacture more turrets.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }

        // TUTORIAL 10
        if (!IsSkip(140))
        {
            while (WaitingForTower(S1TStartId + 5)) { yield return Wait(); }

            Dialog.BeginSpeech(offWalter, "The power of these new turrets...I didn't think it was possible!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }

            // The force-touch branch treats stage0.BuffEntity becoming non-null as the sign that
            // the player pressed, and the instruction line may be cut short as soon as that
            // happens.
            if (Game.EnableForceTouch)
            {
                Dialog.BeginSpeech(sgtJackson, "Lets push it even further. We can inspire the troops to increase efficiency.", 3f);
                while (WaitingForDialog()) { yield return Wait(); }
                Dialog.BeginSpeech(offWalter, "Excellent point sir! Press harder along the path to temporarily overpower nearby turrets.", 3f);
                while (WaitingForDialog() && stage0.BuffEntity == null) { yield return Wait(); }
                Dialog.CancelSpeech();

                // Gives the player up to two more seconds (20 polls of 0.1 s) to trigger it; the
                // praise line plays only if it happened.
                for (int i = 0; i < 20 && stage0.BuffEntity == null; ++i)
                {
                    yield return waitTenthSecond;
                }
                if (stage0.BuffEntity != null)
                {
                    Dialog.BeginSpeech(sgtJackson, "Great work. All turrets within your influence have doubled output.", 3f);
                    while (WaitingForDialog()) { yield return Wait(); }
                }
            }
            else
            {
                Dialog.BeginSpeech(sgtJackson, "Excellent work sir! This should really help our troops on the front line!", 3f);
                while (WaitingForDialog()) { yield return Wait(); }
            }
        }
        
        if (!IsSkip(200))
        {
            // Waits for tower level 6, then for the player to leave the first stage, before
            // starting the promotion sequence.
            while (WaitingForTower(S2TStartId)) { yield return Wait(); }
            while (!IsSkip() && Game.Stage == stage0) { yield return Wait(); }

            if (!IsSkip() && RankUI != null)
            {
                // Once started, the rank-up pause is not cut short by IsSkip.
                RankUI.AttemptRankUp();
                yield return new WaitForSeconds(2.5f);
            }

            Dialog.BeginSpeech(sgtJackson, "Command have promoted you to Major!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }

            Dialog.BeginSpeech(liuSimmons, "Hmmph, so it looks like anyone can make it to Major these days...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "Lieutenant Simmons!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "...", 1f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "You can now use the above buttons to change between the different levels of our defense.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            
            Dialog.BeginSpeech(offWalter, "Don't forget to check back at ground zero for un-opened drop pods!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }

            // If the player is still on another stage after the dialogue, the hand points at the
            // previous-stage button until they return to the first stage.
            if (Game.Stage != stage0)
            {
                if (!IsSkip())
                {
                    yield return new WaitForSeconds(0.8f);
                }
                hand.DoPressAnim(BTN_PreviousStage);
                while (!IsSkip() && Game.Stage != stage0)
                {
                    yield return Wait();
                }
                hand.Stop();
            }
        }

        // TUTORIAL 11
        if (!IsSkip(205))
        {
            Stage stage1 = Game.Stages[1];
            // Waits for two towers on the second stage, then guides the player there with the
            // next-stage button.
            while (!IsSkip() && stage1.Towers.Count < 2) { yield return Wait(); }
            
            hand.DoPressAnim(BTN_NextStage);
            while (!IsSkip() && Game.Stage != stage1)
            {
                yield return Wait();
            }
            hand.Stop();

            if (!IsSkip() && stage1.Towers.Count >= 2)
            {
                Tower tower1 = stage1.Towers[0];
                Tower tower2 = stage1.Towers[1];
                // The merge demo plays only when the first two towers share a Type. Its loops also
                // end if the player leaves the stage.
                if (tower1.Type == tower2.Type)
                {
                    hand.DoDragAnim(tower2, tower1);
                    while (!IsSkip() && tower1 != null && tower2 != null && Game.Stage == stage1)
                    {
                        yield return Wait();
                    }
                    hand.Stop();
                    while (!IsSkip() && Reveal_TowerUnlocked.ShowCount > 0 && Game.Stage == stage1)
                    {
                        yield return Wait();
                    }
                }
            }
        }
        
        // TUTORIAL 12
        if (!IsSkip(210))
        {
            while (WaitingForTower(S2TStartId + 1)) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "It seems that your tactics are generating more biomass for now...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            
            Dialog.BeginSpeech(sgtJackson, "We're pegging them back Major! These new towers are shredding them to pieces!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 13
        if (!IsSkip(220))
        {
            while (WaitingForTower(S2TStartId + 2)) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "They're sending more invaders Major, but we're pushing back just as hard!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Hmm I guess you aren't completely incompetent...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 14
        if (!IsSkip(230))
        {
            while (WaitingForTower(S2TStartId + 3)) { yield return Wait(); }

            Dialog.BeginSpeech(offWalter, "Permission to speak!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Out with it Walter!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Our deep space radar has picked up a signal...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "What kind of signal?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "A big one sir, we'll need more time to determine the threat...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "I hope you've got a plan Major...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }

            // Offered only while banner ads are off in settings.
            if (!Scene.Instance.Settings.GetBannerAds())
            {
                if(!IsSkip())
                {
                    yield return new WaitForSeconds(0.3f);
                }

                // A second hand placed under the menu UI. LateUpdate does not update it, so the
                // loop below calls its Update directly, and it is destroyed afterwards.
                HandData hand2 = new HandData
                {
                    Hand = UnityExt.Instantiate(HandPrefab, MenuUI.transform, true, false),
                };
                // Accepting opens the settings page and points at the ads toggle. Declining leaves
                // hand2 in its initial Stop action, so it stays invisible.
                DLG_EnableBannerAds.Show(result =>
                {
                    if (result)
                    {
                        MenuUI.NavigateToSelf();
                        MenuUI.OpenSettings();
                        hand2.DoPressAnim(MenuUI.AdsToggle.transform);
                    }
                });
                // Keeps waiting while the prompt is open, or while settings are open and ads are
                // still off; turning ads on or leaving settings ends it. This loop does not check
                // IsSkip.
                while (DLG_EnableBannerAds.isActiveAndEnabled || (!Scene.Instance.Settings.GetBannerAds() && MenuUI.SettingsUI.isActiveAndEnabled))
                {
                    hand2.Update();
                    yield return Wait();
                }

                Debug.Log("Settings ended");
                hand2.Stop();
                Destroy(hand2.Hand.gameObject);
            }
        }
        
        // TUTORIAL 15
        if (!IsSkip(240))
        {
            while (WaitingForTower(S2TStartId + 4)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "More news from the radar team!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Well?!", 1.5f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Look at these read outs...the alien invaders...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "...they're sending everything they've got...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Major?! How's that plan coming along?!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 16
        if (!IsSkip(250))
        {
            while (WaitingForTower(S2TStartId + 5)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Some good news! Our scientists are close to a breakthrough, we just need to hold them off a bit longer!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "We're holding them back for now, but for how long...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Major! If we don't push them back soon it may be too late...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 17
        if (!IsSkip(300))
        {
            while (WaitingForTower(S3TStartId)) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "...you've done it...we're finally taking the battle to the enemy...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }

            if (!IsSkip() && RankUI != null)
            {
                RankUI.AttemptRankUp();
                yield return new WaitForSeconds(2.5f);
            }

            Dialog.BeginSpeech(sgtJackson, "Congratulations! You've been promoted to Colonel!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }

            Dialog.BeginSpeech(liuSimmons, "Yes...\nCongratulations...\nColonel.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }

        // TUTORIAL 18
        if (!IsSkip(310))
        {
            while (WaitingForTower(S3TStartId + 1)) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "These new spacecraft are incredible Colonel! The aliens don't stand a chance!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Don't get cocky Simmons. Nice to finally meet you Colonel.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "What are you doing up here O'Neill?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Me? Now that the Colonel's made it, I'm just here for the view.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 19
        if (!IsSkip(320))
        {
            while (WaitingForTower(S3TStartId + 2)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "They just keep on coming Colonel...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "That they do Walter.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "How can you be so calm O'Neill?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Scented candles?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 20
        if (!IsSkip(330))
        {
            while (WaitingForTower(S3TStartId + 3)) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "...what a weapon!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Surely this will break the deadlock...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "More invaders en-route!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "The more the merrier.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 21
        if (!IsSkip(340))
        {
            while (WaitingForTower(S3TStartId + 4)) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Oh a new toy Colonel?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Sorry to interrupt but we've found the invader's home galaxy!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "That's good news...so what's the catch.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "It seems they have the ability to fabricate new planets to colonise at will!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "You mean to say...", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Yes sir, an entire galaxy full of invaders and growing!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "I'm sure the Colonel will figure something out, right Colonel?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 22
        if (!IsSkip(350))
        {
            while (WaitingForTower(S3TStartId + 5)) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "So what do you think the Colonel is cooking up?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "I don't know, but it's going to have to be big.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I think we have it, but you may not like it.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "There's not one thing about this whole thing that I do like. What is it?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I think it's best I let the Colonel show you.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "I hate surprises Walter.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 23
        if (!IsSkip(400))
        {
            while (WaitingForTower(S4StartId)) { yield return Wait(); }

            // Unlike most pauses, this one is not guarded by IsSkip.
            yield return new WaitForSeconds(1.5f);
            Dialog.BeginSpeech(cptONiel, "...is that what I think it is?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "...it's madness...", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "...but will it end the war?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "A controlled black hole, thanks to our newly promoted General!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }

            if (!IsSkip() && RankUI != null)
            {
                RankUI.AttemptRankUp();
                yield return new WaitForSeconds(2.5f);
            }

            Dialog.BeginSpeech(sgtJackson, "Reports are showing Alien spread slowing down!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "But they are still colonising planets faster than we can destroy them! ", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "The General is working on increasing the power of The Weapon while keeping it under our control.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "I don't know about this...", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 24
        if (!IsSkip(410))
        {
            while (WaitingForTower(S4StartId + 1)) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "The biomass we need to upgrade The Weapon is enormous!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Where does it all go?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Well sir according to the theory of general relativity...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "It was a rhetorical question Walter.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Sorry sir.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 25
        if (!IsSkip(420))
        {
            while (WaitingForTower(S4StartId + 2)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I have updated data on the alien spread!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "It looks like the tide is turning! We're catching up to them!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "At this rate we're still going to need a ridiculous amount of biomass to increase the power of The Weapon.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Lighten up Simmons, I foresee happier events on the horizon.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "...", 1f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "...", 1f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "...", 1f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 26
        if (!IsSkip(430))
        {
            // WaitingForRestartReady(1) holds until there has been no restart yet and the tower
            // level has reached 21.
            while(WaitingForRestartReady(1)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "That's it! We have enough power to turn back the invasion!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "The reports say that The Weapon is a little unstable...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "About that...", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Yes?", 1.5f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "The extra power may possibly start a chain reaction.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "I'm not sure if I understand the gravity of this situation Walter.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "This is no time for jokes O'Neill!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Well it seems that if we add more power to The Weapon we may create a...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "...gravitational singularity...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Well what happens if we do that? Do we win?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "No one knows...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Only one way to find out right General?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 27
        if (!IsSkip(1000))
        {
            // Waits for the first restart, then announces the restart bonus.
            while (WaitingForReset(1)) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "What the hell just happened?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "Are we dead?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "I feel pretty good for someone who's dead.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Amazing! My readings indicate we've gone back in time...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "...back to the beginning of the invasion!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "What!? But we were so close to victory!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "We're not quite back at square one however.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "It sure feels like we are, what are you talking about Walter?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Well we may not have our turret plans but  we still retain our past knowledge of the alien biomass.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "Yes, we should be able to harvest biomass much more efficiently this time around!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "If at first you don't succeed...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Give up and go fishing?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }

            // The message box is waited on through WaitForMessageBox, which hides it if the
            // section is skipped.
            MessageBox.Show("Bonus", "All biomass production is now 10% faster!"); 
            while (WaitForMessageBox())
            {
                yield return Wait();
            }
        }
        
        // TUTORIAL 28
        if (!IsSkip(1010))
        {
            // After a restart the tower level climbs again from the start, so these sections
            // trigger on the second run through the stages.
            while (WaitingForTower(S1TStartId + 1)) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Anyone else getting a sense of deja vu?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }

        // TUTORIAL 29
        if (!IsSkip(1020))
        {
            while (WaitingForTower(S2TStartId)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "We're making good time General!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 30
        if (!IsSkip(1030))
        {
            while (WaitingForTower(S3TStartId)) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Space...the Final Frontier...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Not as exciting the second time around.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 31
        if (!IsSkip(1040))
        {
            while (WaitingForTower(S4StartId)) { yield return Wait(); }
            if (!IsSkip())
            {
                yield return new WaitForSeconds(1f);
            }
            Dialog.BeginSpeech(liuSimmons, "Here we go again. Is there any way to stop history repeating?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I'm not sure, but we can't stop progress on The Weapon if we want to save Earth!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 32
        if (!IsSkip(1045))
        {
            while (WaitingForTower(S4StartId + 1)) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Anyone want a drink?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "You know you can't drink on duty O'Neill!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Hey, what happens in a Black Hole, stays in a Black Hole, am I right?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "...", 1f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "...", 1f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "...", 1f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Sorry Colonel I guess that joke sucked.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }

        // TUTORIAL 33
        if (!IsSkip(1050))
        {
            while (WaitingForTower(S4StartId + 3)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I think I can keep the black hole stable for a little longer than the last time.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "What does that mean?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "It means we might be able to keep it open long enough to stop the invasion!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Correct! I'm not sure if it will be enough but...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "No hurry Walter, we've got all the time in the world.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }

        // TUTORIAL 34
        if (!IsSkip(1060))
        {
            // Each restart-gated section waits until RestartCount is one short of its argument and
            // the tower level is 21 plus that count; here that means one restart and level 22.
            while (WaitingForRestartReady(2)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Sorry sir, we're at the limit.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "You can't push it just a little further?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I'll need more data to analyse from another singularity.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Ok, lets try this again.", 1.5f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // TUTORIAL 35
        if (!IsSkip(2000))
        {
            // Argument 3: two restarts and tower level 23.
            while (WaitingForRestartReady(3)) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Jackson, how are we looking?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "We're getting closer but I'm not sure if even this is turning back the tide!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "So...", 1.5f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Yes sir we need to re-create the singularity.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Let me finish.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Sorry sir.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "I'm done. let's go around again.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // DIALOGUE 35
        if(!IsSkip(3000))
        {
            // Argument 4: three restarts and tower level 24.
            while (WaitingForRestartReady(4)) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "This is as far as we can take it sir, we'll have to create the singularity again!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Hey Walter.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Yes sir?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Why is it that we keep going back to exactly the same time and place?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I'm not sure? It may be that oscillation of gravitational waves that...", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Just push the button.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // DIALOGUE 36
        if (!IsSkip(4000))
        {
            // Argument 5: four restarts and tower level 25.
            while (WaitingForRestartReady(5)) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Urgh, anyone else getting sick of this?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Sir! The fate of the universe is in our hands!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "If we don't keep fighting the enemy wins!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Alright alright, I was just kidding.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "This is as far as we can go this cycle! We must create the singularity now!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // DIALOGUE 37
        if (!IsSkip(5000))
        {
            // Argument 6: five restarts and tower level 26.
            while (WaitingForRestartReady(6)) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "I'm guessing we don't have enough power to stop the tide?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I'm looking into it sir, it seems the enemy are able to keep up with our advances in power.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(sgtJackson, "What can we do?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "We might need one more cycle, but I'm close to being able to keep the black hole stable no matter the power!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(liuSimmons, "Then let's do it!", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        
        // DIALOGUE 38
        if (!IsSkip(6000))
        {
            // The last section waits for the sixth restart and then for tower level 18 in the new
            // cycle.
            while (WaitingForReset(6)) { yield return Wait(); }
            while (WaitingForTower(S4StartId)) { yield return Wait(); }
            if (!IsSkip())
            {
                yield return new WaitForSeconds(1f);
            }
            Dialog.BeginSpeech(liuSimmons, "So Walter, how's the black hole research?", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "I'm done! The black hole is stable.", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "So what now? We win?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "Well, the enemy seem to be able to multiply as fast as we can upgrade the weapon.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "So we just keep upgrading?", 2f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(offWalter, "We can sir! Or if we trigger another singularity we may be able to increase our efficiency for the next cycle!", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
            Dialog.BeginSpeech(cptONiel, "Well don't look at me, let the boss sort this one out.", 3f);
            while (WaitingForDialog()) { yield return Wait(); }
        }
        // Records 7000 as reached so later loads skip every section; the return value is ignored.
        IsSkip(7000);

        Log("Tutorial end");
        // With the tutorial finished, the guide hand is destroyed and cleared, so LateUpdate stops
        // updating it.
        Destroy(hand.Hand.gameObject);
        hand = null;
    }

    /// <summary>
    /// Clears progress and restarts the tutorial from the first section. It destroys any hand,
    /// re-enables the shop buttons the lessons may have locked, and calls Start, which stops the
    /// running coroutine. lastTutId is left as is; the first IsSkip(10) of the new run overwrites
    /// it.
    /// </summary>
    public void ResetToFactory()
    {
        tutorialId = 0;
        if (hand != null)
        {
            Destroy(hand.Hand.gameObject);
            hand = null;
        }
        StoreButton.interactable = true;
        StoreCloseButton.interactable = true;
        UpgradesButton.interactable = true;
        UpgradesCloseButton.interactable = true;
        Start();
    }

    void Log(string str)
    {
    }

    void PressAnim(Transform hand)
    {
        float t = (Time.time % 2f);
        Transform cursor = hand.transform.GetChild(0);
        cursor.localPosition = cursor.forward * Mathf.Lerp(0.3f, 0, Mathf.Abs(Mathf.Cos(Mathf.Clamp01(t * 1.5f) * 3.14f * 4 / 2)));
    }

    /// <summary>
    /// Drives the pointing hand. Callers set targets and an action; Update, called once per frame,
    /// moves the hand toward a screen-space point, animates its cursor child and sets the Image
    /// alpha. Changing the action first fades a visible hand out from its old place before the new
    /// animation starts.
    /// </summary>
    public class HandData
    {
        public enum Actions
        {
            Press,
            Drag,
            Stop,
        }

        /// <summary>
        /// Root of the instantiated hand prefab; its first child is the cursor that gets rotated,
        /// offset and scaled.
        /// </summary>
        public Transform Hand;
        /// <summary>
        /// Starts as Stop, so a new hand stays invisible until an animation is requested.
        /// </summary>
        public Actions Action = Actions.Stop;
        /// <summary>
        /// Press cycles through these one at a time; Drag travels along them from first to last.
        /// </summary>
        public Component[] Targets;
        /// <summary>
        /// Cursor rotation about the screen axis; SetAction resets it to zero.
        /// </summary>
        Quaternion desiredRotation = Quaternion.identity;
        /// <summary>
        /// Moment the current action begins; it can lie in the future while the previous action
        /// fades out.
        /// </summary>
        public float StartTime;
        /// <summary>
        /// Where the hand was when the action changed; Vector3.zero means there is no earlier
        /// position to fade from.
        /// </summary>
        Vector3 fromPosition;

        /// <summary>
        /// Buffer for GetWorldCorners shared by every hand, avoiding an array allocation per call.
        /// </summary>
        static Vector3[] _corners = new Vector3[4];

        /// <summary>
        /// Returns this for chaining, and must be called after DoPressAnim or DoDragAnim, since
        /// those reset the rotation.
        /// </summary>
        public HandData SetRotation(float rot)
        {
            desiredRotation = Quaternion.AngleAxis(rot, Vector3.forward);
            return this;
        }

        public HandData DoPressAnim(params Component[] items)
        {
            Targets = items;
            return SetAction(Actions.Press);
        }

        public HandData DoDragAnim(params Component[] items)
        {
            Targets = items;
            return SetAction(Actions.Drag);
        }

        /// <summary>
        /// Clears the targets; Update then fades the hand out and keeps it hidden.
        /// </summary>
        public HandData Stop()
        {
            Targets = null;
            return SetAction(Actions.Stop);
        }

        /// <summary>
        /// Delays the start by up to 0.3 s in proportion to the cursor's current alpha, so a fully
        /// visible hand gets the whole fade-out and a hidden one starts at once. Example: alpha 1
        /// gives StartTime = now + 0.3, and alpha 0 gives now. Requires an Image below the hand.
        /// </summary>
        HandData SetAction(Actions action)
        {
            SetRotation(0);
            Image cursor = Hand.GetComponentInChildren<Image>();
            StartTime = Time.time + cursor.color.a * 0.3f;
            // Reads the old Action before the next line overwrites it; a stopped, invisible hand
            // clears fromPosition so it does not slide in from a stale place.
            fromPosition = (Action == Actions.Stop && cursor.color.a <= 0f) ? Vector3.zero : Hand.position;
            Action = action;
            return this;
        }

        /// <summary>
        /// Screen-space point for a target, or Vector3.zero when none can be found (null target or
        /// no main camera); Update treats zero as keeping the hand where it is.
        /// </summary>
        Vector3 GetTargetPosition(Component cmp)
        {
            if (cmp == null)
            {
                return Vector3.zero;
            }

            // For UI targets, the centre is the average of the four world corners, projected
            // through the canvas's world camera, which therefore must be set.
            if (cmp.transform is RectTransform)
            {
                RectTransform rtransform = (RectTransform)cmp.transform;
                Canvas canvas = cmp.GetComponentInParent<Canvas>();
                rtransform.GetWorldCorners(_corners);
                Vector3 referenceCenter = Vector3.zero;
                for (int i = 0; i < _corners.Length; ++i )
                {
                    referenceCenter += _corners[i];
                }
                return canvas.worldCamera.WorldToScreenPoint(referenceCenter / 4f);
            }

            // For world objects, towers are pointed at slightly above their pivot and anything
            // else slightly in front along its facing, then the point is projected through the
            // main camera.
            Vector3 position = cmp.transform.position;
            if (cmp is Tower)
            {
                position += Vector3.up * 0.2f;
            }
            else
            {
                position += cmp.transform.forward * -0.1f;
            }
            Camera cam = Camera.main;
            if (cam == null)
            {
                return Vector3.zero;
            }
            return cam.WorldToScreenPoint(position);
        }

        /// <summary>
        /// With lerp above zero it blends toward the next target, so index + 1 must exist; Drag
        /// keeps item at most Targets.Length - 2 for this.
        /// </summary>
        Vector3 GetPosition(int index, float lerp)
        {
            Vector3 point = GetTargetPosition(Targets[index]);
            if (lerp > 0f)
            {
                point = Vector3.Lerp(point, GetTargetPosition(Targets[index + 1]), lerp);
            }
            return point;
        }

        public void Update()
        {
            // elapsedTime is negative while the previous action fades out. duration clamps it to
            // zero to give the new animation its own clock, and alpha fades in over its first half
            // second.
            float elapsedTime = Time.time - StartTime;
            float duration = Mathf.Max(elapsedTime, 0f);

            float alpha = Mathf.Clamp01(duration * 2f);
            Vector2 target = Vector2.zero;

            Vector2 localPos = Vector2.zero;
            float scaleNum = 0;

            switch (Action)
            {
                case Actions.Press:
                {
                    const float ReleaseTime = 1f;
                    // Each target gets a 2 s row, or 2.5 s when there are several, and the hand
                    // cycles through them. Example with three targets: duration 6 gives item 2 and
                    // t2 1.0, while duration 8 wraps back to target 0 with t2 0.5.
                    float rowTime = 2f + (Targets.Length > 1 ? ReleaseTime / 2 : 0);
                    int item = Mathf.FloorToInt(duration / rowTime);
                    float t2 = duration - item * rowTime;
                    target = GetPosition(item % Targets.Length, 0f);

                    // scaleNum is 1 - |cos| over roughly one full turn, which gives two press dips
                    // centred in the row. With rowTime 2, the clamp input runs 0 to 1 while t2
                    // goes from about 0.67 to 1.33; the cursor sits 10 units up at rest and drops
                    // to 0 at each press, shrinking to about 0.67 scale.
                    scaleNum = Mathf.Lerp(1f, 0, Mathf.Abs(Mathf.Cos(Mathf.Clamp01((t2 - rowTime / 2) * 1.5f + 0.5f) * 3.14f * 4 / 2)));
                    localPos.y = Mathf.Lerp(10f, 0f, scaleNum);

                    if (Targets.Length > 1)
                    {
                        // With several targets, the hand fades in over the first 0.2 s of each row
                        // and out over the last 0.2 s; e.g. rowTime 2.5 and t2 0.1 gives a factor
                        // of 0.5.
                        alpha *= Mathf.Clamp01(((rowTime / 2) - Mathf.Abs(t2 - rowTime / 2)) / 0.2f);
                    }
                    break;
                }
                case Actions.Drag:
                {
                    const float ReleaseTime = 0.8f;
                    // One second per leg plus 0.8 s, e.g. 1.8 s for two targets. The first 0.5 s
                    // holds at the first target, the next second eases to the second, and the rest
                    // holds there; t2 1.0 places the hand halfway along the eased path.
                    float rowTime = (Targets.Length - 1) * 1 + ReleaseTime;
                    float t2 = duration % rowTime;
                    float t3 = (t2 - 0.5f) / 1;
                    int item = Mathf.Clamp(Mathf.FloorToInt(t3), 0, Targets.Length - 2);
                    float itemAlpha = Mathf.Clamp01(t3 - item);
                    target = GetPosition(item, Easing.PowerInOut(0, 1, 3, itemAlpha));

                    // The press amount ramps up over 0.4 s after the cycle starts and down over
                    // 0.4 s before it ends, then is remapped to -0.3..0.7. The cursor is therefore
                    // pressed to about 0.74 scale while travelling, and lifted at about 1.18 scale
                    // at the cycle ends.
                    scaleNum = Easing.PowerOut(0, 1, 2, Mathf.Clamp01(((rowTime / 2) - Mathf.Abs(t2 - rowTime / 2)) / 0.4f));
                    localPos.y = Mathf.Lerp(10f, 0f, scaleNum);

                    scaleNum = Mathf.Lerp(-0.3f, 0.7f, scaleNum);
                    alpha *= Mathf.Clamp01(((rowTime / 2) - Mathf.Abs(t2 - rowTime / 2)) / 0.2f);
                    break;
                }
                case Actions.Stop:
                {
                    // Stop keeps the hand invisible.
                    alpha = 0;
                    break;
                }
            }

            // World targets cannot be projected without an active main camera, so in that case the
            // hand is hidden.
            if (Targets != null && Targets.Length > 0 && Targets[0] is Tower)
            {
                Camera cam = Camera.main;
                if (cam == null || !cam.isActiveAndEnabled)
                {
                    alpha = 0f;
                }
            }

            Canvas canvas = Hand.GetComponentInParent<Canvas>();
            Camera uiCamera = canvas.worldCamera;
            // A zero target means there is nowhere to point, so the hand keeps its position;
            // otherwise the screen point is turned back into a world point through the UI camera
            // with RayExt.ProjectTo.
            Vector3 point = (target == Vector2.zero ? Hand.position : RayExt.ProjectTo(uiCamera.ScreenPointToRay(target), Vector3.forward, 10f));

            Transform cursor = Hand.transform.GetChild(0);
            // Once the new action runs, the hand starts 0.5 units from the target, on the side of
            // its current position, and closes in over the first 0.5 s.
            if (elapsedTime >= 0f)
            {
                Vector3 direction = (Hand.position - point).normalized * 0.5f;
                const float PressTime = 0.5f;
                point += direction * Easing.PowerOut(1, 0, 2, Mathf2.Unlerp(0f, PressTime, elapsedTime));
                cursor.localRotation = desiredRotation;
                cursor.localPosition = localPos.Z(cursor.localPosition.z);
                cursor.localScale = Vector3.one / (1 + scaleNum * 0.5f);
            }
            else
            {
                // During the fade-out before the new action, time runs from 0 to 1 over 0.3 s
                // while alpha drops from 1 to 0. The hand drifts up to 0.5 units from fromPosition
                // toward the new point, and the cursor's scale and offset relax back to their
                // defaults.
                float time = (1 + elapsedTime / 0.3f);
                alpha = Mathf.Lerp(1f, 0f, time);
                if (fromPosition != Vector3.zero)
                {
                    float scale = Easing.PowerIn(0, 1, 2, time);
                    Vector3 direction = (point - fromPosition).normalized * 0.5f;
                    point = fromPosition + direction * scale;
                }

                float t3 = Easing.StatefulPowerInOut(time, Time.deltaTime / 0.3f, 1, 2);
                cursor.localScale = Vector3.Lerp(cursor.localScale, Vector3.one, t3);
                cursor.localPosition = Vector3.Lerp(cursor.localPosition, Vector3.zero, t3);
            }

            Image image = Hand.GetComponentInChildren<Image>();
            if (image != null)
            {
                Color color = image.color;
                color.a = alpha;
                image.color = color;
                // The Image is disabled at zero alpha, so an invisible hand is not drawn.
                image.enabled = color.a > 0;
            }
            Hand.position = point;
        }
    }
}
