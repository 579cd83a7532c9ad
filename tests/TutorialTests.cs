using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace TurretFusion.Tests
{
    public class TutorialTests
    {
        /// <summary>
        /// Path prefix of Earth's objects; slot names are appended to it.
        /// </summary>
        const string Earth = "Game/Earth/World/";
        /// <summary>
        /// A tap on the dialog moves the tutorial to its next speech.
        /// </summary>
        const string TapSpeech = "click Canvas/Tutorial/Dialog";

        // The job: a new game's tutorial played through steps 10 to 90 and on to step 110, whose step is saved.
        [Fact]
        public void NewGamePlaysStepsTenToNinetyReachesStep110AndSavesTheStep()
        {
            GameRun.StartNew();
            PlayStepsTenToNinety();
            var stage0 = GameRun.Game.Stages[0];

            // Two level-1 towers fuse into level 2 beside the pod's; fusing those two gives level 3 (GameTowerLevel 2).
            Do("click Canvas/UIGame/BTN_Store", "wait 1", "click Canvas/TowerShop/List/Row(Clone)/BTN_BuyBio", "wait 1",
                "click Canvas/UIGame/BTN_TabClose", "wait 1");
            // Slot7 holds the tower from the pod opened at the end of steps 10 to 90. The bought
            // tier-0 laser is the one elsewhere.
            var bought = stage0.Towers.First(t => t is TowerLaser && t.Type == stage0.TowerTypes[0] && SlotOf(t) != Earth + "Slot7");
            Do("drag " + SlotOf(bought) + " " + Earth + "Slot7", "wait 1");
            // Slot7's new tier-1 tower joins the tier-1 tower already on Slot4, giving tier 2.
            Do("drag " + Earth + "Slot7 " + Earth + "Slot4", "wait 1");
            // The speech is held back while the new tier's reveal shows, and appears within five
            // seconds after.
            Assert.DoesNotContain("Such power!", Screen());
            Do("wait 5");
            Sees("Such power!");
            Do(TapSpeech, "wait 1");
            Sees("This level of tower will be able to destroy the largest of creatures with ease!");
            Do(TapSpeech, "wait 1");

            GameRun.Restart();
            // Restart reloads the save; 120 is the step saved once these speeches are done.
            Assert.Equal(120, Step());
            Do("wait 3");
            var screen = Screen();
            Assert.DoesNotContain("Welcome to the front line", screen);
            Assert.Contains("BTN_Store \"Turrets\" interactable", screen);
            Assert.Contains("BTN_InApp \"Shop\" interactable", screen);
        }

        // A save made in the middle of a step replays that step, not the ones before.
        [Fact]
        public void QuitDuringTheStoreStepReplaysItOnTheNextStart()
        {
            GameRun.StartNew();
            Do("wait 2", TapSpeech, "wait 3", "click " + Earth + "Slot4", "wait 5", TapSpeech, "wait 1",
                "click Canvas/UIGame/BTN_Store", "wait 1");
            Sees("We can use this biomass to manufacture turrets.");

            GameRun.Restart();
            // The save holds step 50, the store step that was under way, so it replays from its
            // start.
            Assert.Equal(50, Step());
            Do("wait 3");
            var screen = Screen();
            Assert.DoesNotContain("Welcome to the front line", screen);
            Assert.DoesNotContain("BTN_Upgrades", screen);
            Do("click Canvas/UIGame/BTN_Store", "wait 1");
            // During the replayed store step, Close stays off until a turret is bought.
            Sees("BTN_TabClose \"Close\" not interactable");
            Sees("We can use this biomass to manufacture turrets.");
        }

        // WaitingForTower: a step waits for its tower level, and while the new level's reveal shows.
        [Fact]
        public void LaterStepsStartAtTheirTowerLevelOnceTheRevealIsOver()
        {
            StartAtSavedStep(120);

            // Level 2 is not the level step 120 waits for, so six seconds bring no speech.
            FuseInto(2);
            Do("wait 6");
            Assert.DoesNotContain("These new turrets", Screen());

            FuseInto(3);
            // Level 3 has been reached, but its reveal still shows, so the speech waits.
            Do("wait 1");
            Assert.DoesNotContain("These new turrets", Screen());
            Do("wait 5");
            Sees("These new turrets should make short work of the enemy!");
            Do(TapSpeech, "wait 1");
            Sees("And we are harvesting biomass now at a record rate!");
            Do(TapSpeech, "wait 1");
            Assert.Equal(130, Step());

            FuseInto(4);
            Do("wait 6");
            Sees("Excellent work Captain!");
        }

        // Step 115 only runs with no coins: it waits for the first coin and then tells of it.
        [Fact]
        public void CoinStepWaitsForTheFirstCoinWhenThePlayerHasNone()
        {
            // Shortcut: the 30 starting coins spent through the game's own method before the save of step 115.
            StartAtSavedStep(115, () => GameRun.Game.NotifyCoinConsume(30));
            // Spending the 30 coins leaves exactly zero, the state in which step 115 runs.
            Assert.Equal(0, GameRun.Game.Coins);
            Assert.Equal(115, Step());
            Do("wait 5");
            Assert.DoesNotContain("That drop pod contained a coin!", Screen());
            GameRun.Game.NotifyCoinIncome(1); // shortcut: the coin a pod gives
            Do("wait 1");
            // The coin speech comes between one and three seconds after the coin.
            Assert.DoesNotContain("That drop pod contained a coin!", Screen());
            Do("wait 2");
            Sees("That drop pod contained a coin!");
        }

        // Step 200 waits for level 6 and for the game to be off Earth; it then sends the player back to Earth.
        [Fact]
        public void MajorStepStartsOnLevelSixOffEarthAndLeadsBackToEarth()
        {
            StartAtSavedStep(200);
            var game = GameRun.Game;

            FuseInto(6);
            Do("wait 3");
            // Level 6's fusion is Earth's top tier, so the game is now on the Moon.
            Assert.Equal(game.Stages[1], game.Stage);
            Do("wait 7");
            Sees("Command have promoted you to Major!");
            for (var i = 0; i < 5; i++)
            {
                Do(TapSpeech, "wait 1");
            }
            Sees("Don't forget to check back at ground zero for un-opened drop pods!");
            Do(TapSpeech, "wait 2");
            // The step stays 200 until the player is back on Earth.
            Assert.Equal(200, Step());

            Do("click Canvas/UIGame/TopBar/BTN_StagePrev", "wait 2");
            Assert.Equal(game.Stages[0], game.Stage);
            Assert.Equal(205, Step());
        }

        // Step 1000 waits for the first restart of the round (the black hole's), then tells of the bonus.
        [Fact]
        public void RestartStepWaitsForTheFirstRestartThenShowsTheBonus()
        {
            StartAtSavedStep(1000);
            Do("wait 5");
            Assert.Equal(0, GameRun.Game.GameStats.RestartCount);
            // Without a restart, no dialog is open at this step.
            Assert.DoesNotContain("Tutorial/Dialog/", Screen());

            // Shortcut: the black hole's restart button (UIBlackHole) calls Game.RestartGame.
            GameRun.Game.RestartGame();
            Do("wait 1");
            Assert.Contains("Tutorial/Dialog/", Screen());
            for (var i = 0; i < 12; i++)
            {
                Do(TapSpeech, "wait 1");
            }
            Sees("All biomass production is now 10% faster!");
            Assert.Equal(1000, Step());
        }

        // The menu's factory reset starts the tutorial over from its first step, takes the hand away, and is saved.
        [Fact]
        public void FactoryResetFromTheMenuStartsTheTutorialOver()
        {
            GameRun.StartNew();
            Do("wait 2", TapSpeech, "wait 3", "click " + Earth + "Slot4", "wait 5", TapSpeech, "wait 2");
            Assert.Equal(50, Step());
            // At step 50 the pointing hand is shown.
            Assert.Contains("Hand(Clone)", GameRun.Do("tree Canvas/Tutorial"));

            Do("click Canvas/UIGame/BTN_Menu", "wait 1", "click Canvas/UIMenu/Panel/BTN_FactoryReset", "wait 1",
                "click Canvas/UIMenu/Panel/BTN_Resume", "wait 1");
            var screen = Screen();
            Assert.Contains("Welcome to the front line Captain", screen);
            Assert.DoesNotContain("BTN_Store", screen);
            Assert.DoesNotContain("Hand(Clone)", GameRun.Do("tree Canvas/Tutorial"));
            // The reset sets the step back to 10 and leaves only the first speech's buttons.
            Assert.Equal(10, Step());

            Do(TapSpeech, "wait 3");
            Sees("We've delivered your first turret, tap the drop pod to open it.");
            // One hand only, not a leftover from before the reset plus a new one.
            Assert.Single(GameRun.Game.Tutorial.GetComponentsInChildren<RectTransform>(), t => t.name == "Hand(Clone)");
            GameRun.Restart();
            // Restarting saves step 30, the pod step reached after the reset.
            Assert.Equal(30, Step());
        }

        // A factory reset once the shop has closed at step 50 turns the buttons back on: steps 10 to 90 play again.
        [Fact]
        public void FactoryResetAfterTheShopStepPlaysStepsTenToNinetyAgain()
        {
            GameRun.StartNew();
            Do("wait 2", TapSpeech, "wait 3", "click " + Earth + "Slot4", "wait 5", TapSpeech, "wait 1",
                "click Canvas/UIGame/BTN_Store", "wait 1", "click Canvas/TowerShop/List/Row(Clone)/BTN_BuyBio", "wait 1",
                "click Canvas/UIGame/BTN_TabClose", "wait 1", TapSpeech, "wait 1");
            Assert.Equal(60, Step());

            // No waits between these clicks; the reset and resume take effect before the steps
            // below.
            Do("click Canvas/UIGame/BTN_Menu", "wait 1", "click Canvas/UIMenu/Panel/BTN_FactoryReset",
                "click Canvas/UIMenu/Panel/BTN_Resume");
            PlayStepsTenToNinety();
        }

        // Steps 10 to 90 as the player plays them, each speech checked in what `screen` prints.
        static void PlayStepsTenToNinety()
        {
            Do("wait 2");
            Sees("Welcome to the front line Captain");
            Do(TapSpeech, "wait 3");
            Sees("We've delivered your first turret, tap the drop pod to open it.");
            Do("click " + Earth + "Slot4", "wait 5");
            Sees("Destroying invaders will earn us biomass.");
            Assert.DoesNotContain("BTN_Store", Screen());
            Do(TapSpeech, "wait 1");
            Do("click Canvas/UIGame/BTN_Store", "wait 1");
            Sees("We can use this biomass to manufacture turrets.");
            Do("click Canvas/TowerShop/List/Row(Clone)/BTN_BuyBio", "wait 1", "click Canvas/UIGame/BTN_TabClose", "wait 1");
            Sees("Try dragging these two towers together Captain!");
            Sees("BTN_Store \"Turrets\" not interactable");
            Assert.DoesNotContain("BTN_Upgrades", Screen());
            Do("drag " + Earth + "Slot7 " + Earth + "Slot4", "wait 7");
            Sees("Two identical towers will fuse into a more powerful one.");
            Do(TapSpeech, "wait 1");
            Do("click Canvas/UIGame/BTN_Upgrades", "wait 1");
            Sees("Drop pods are ready!");
            // Pods stay off until the upgrade below is bought.
            Assert.False(GameRun.Game.Stages[0].BoxDropper.AllowDrop);
            Do("click Canvas/Upgrades/List/Item(Clone)[1]/BTN_Buy", "wait 5");
            Sees("Low level towers will now fall onto any spare platforms.");
            Assert.True(GameRun.Game.Stages[0].BoxDropper.AllowDrop);
            Assert.DoesNotContain("BTN_InApp", Screen());
            Do(TapSpeech, "wait 2");
            // The pod called in lands on Slot7; opening it gives the second turret step 90 waits for.
            Assert.IsType<TowerBox>(GameRun.Game.Stages[0].TowerSlots[7].Tower);
            Do("click " + Earth + "Slot7", "wait 2");
            Sees("BTN_Store \"Turrets\" interactable");
            Sees("BTN_Upgrades \"Upgrades\" interactable");
            Sees("BTN_InApp \"Shop\" interactable");
            Sees("BTN_CommandHub \"Command\" interactable");
            // At least 90 rather than equal, since the tutorial may already have moved past step
            // 90.
            Assert.True(Step() >= 90);
        }

        // Shortcut: a save of a later step, made by the game's own save on quit (a player who got there has it).
        static void StartAtSavedStep(int step, System.Action before = null)
        {
            GameRun.StartNew();
            if (before != null)
            {
                // Runs on the new game before the step is set, so its effect is saved along with
                // the step.
                before();
            }
            // Must be set before Restart, whose save on quit writes the step that the next start
            // loads.
            StepField.SetValue(GameRun.Game.Tutorial, step);
            GameRun.Restart();
        }

        // Shortcut: two towers of the level below come as rewards (Game.SpawnTower, as the "tower" purchase command
        // gives them; each lands after its reveal); the player drags one onto the other.
        static void FuseInto(int level)
        {
            // Level counts from 0: the two towers are TowerTypes[level - 1], and their fusion is
            // TowerTypes[level]. FuseInto(6) fuses Earth's top tier.
            var type = GameRun.Game.Stages[0].TowerTypes[level - 1];
            var a = GameRun.Game.SpawnTower(type, true);
            var b = GameRun.Game.SpawnTower(type, true);
            // Three seconds let both rewards land after their reveals, so both have slots to drag
            // between.
            Do("wait 3");
            Do("drag " + SlotOf(a) + " " + SlotOf(b));
        }

        static string SlotOf(Tower tower)
        {
            // Assumes the tower has a slot on Earth; its name completes the path.
            return Earth + GameRun.Game.Stages[0].GetSlotForTower(tower).name;
        }

        /// <summary>
        /// The same private field StagePlayTests sets; it holds the tutorial's step number.
        /// </summary>
        static readonly FieldInfo StepField = typeof(Tutorial).GetField("tutorialId", BindingFlags.NonPublic | BindingFlags.Instance);

        static int Step()
        {
            return (int)StepField.GetValue(GameRun.Game.Tutorial);
        }

        static void Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                GameRun.Do(command);
            }
        }

        static string Screen()
        {
            return GameRun.Do("screen");
        }

        static void Sees(string text)
        {
            Assert.Contains(text, Screen());
        }
    }
}
