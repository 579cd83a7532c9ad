using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace TurretFusion.Tests
{
    // Play on a stage (pods, towers, grunts, fusing, moving, stages) through the typed input.
    public class StagePlayTests
    {
        // A new game of a player who has finished the tutorial. Unless pods is true, the pods are off and Earth is
        // empty, so that its slots hold only what the test puts there.
        static Game StartPastTutorial(bool pods = false)
        {
            // Starts a fresh game; the shortcut below makes it behave like the save of a player
            // past the tutorial.
            GameRun.StartNew();
            // Shortcut: the tutorial's step set past its end, as the save of a player who has finished it holds; the
            // tutorial then runs through at once, showing every button and turning the pod drops on.
            typeof(Tutorial).GetField("tutorialId", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(GameRun.Game.Tutorial, 7001);
            // The wait lets the tutorial run through before the pods are turned off. The tutorial
            // itself turns the drops on, so AllowDrop set earlier would be turned back on.
            GameRun.Do("wait 1");
            if (!pods)
            {
                // Shortcut: drops off, as before the drop-pod upgrade, and an empty Earth loaded over the first pod.
                var earth = GameRun.Game.Stages[0];
                earth.BoxDropper.AllowDrop = false;
                // Loading an empty StageMeta clears Earth, including the pod that has already
                // dropped.
                earth.RestoreMeta(new StageMeta());
                // Called after every change to the slots, as Place does too, so the stage reacts
                // to the new contents.
                earth.NotifySlotChanged();
            }
            return GameRun.Game;
        }

        // Shortcut: a tower that the player has bought or fused, in a known slot (the shop picks a random one).
        static Tower Place(Stage stage, int tier, int slot = -1)
        {
            // A negative slot passes null, so Spawn chooses the slot itself.
            var tower = stage.Spawn(stage.TowerTypes[tier], slot >= 0 ? stage.TowerSlots[slot] : null, true);
            stage.NotifySlotChanged();
            return tower;
        }

        static int Tier(Stage stage, int slot)
        {
            var tower = stage.TowerSlots[slot].Tower;
            // Gives -1 for an empty slot, and also for a tower whose type is not among this
            // stage's TowerTypes, since Array.IndexOf returns -1.
            return tower == null ? -1 : Array.IndexOf(stage.TowerTypes, tower.Type);
        }

        static string Slot(string stage, int slot)
        {
            return "Game/" + stage + "/World/Slot" + slot;
        }

        // A finger on a slot's screen point, as the event system reports it.
        static PointerEventData Finger(int id, Stage stage, int slot)
        {
            // Only the finger id and screen position are filled in. The position comes from the
            // main camera, so it is only right for the stage being shown.
            return new PointerEventData(null)
            {
                pointerId = id,
                position = Camera.main.WorldToScreenPoint(stage.TowerSlots[slot].transform.position)
            };
        }

        static string Number(float value)
        {
            // Invariant culture keeps a point as the decimal sign on any machine. For example,
            // 4.9f prints "4.9", 1.23456f prints "1.235" and 3f prints "3".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        static void AssertShown(string stageName)
        {
            // Two seconds give a stage switch time to finish before its name is read.
            GameRun.Do("wait 2");
            Assert.Contains("TXT_StageName \"" + stageName + "\"", GameRun.Do("screen"));
        }

        // ---- one test a job ----

        [Fact]
        public void PodsDropEachIntervalAndOpenIntoTheFirstTierTheSixthWithACoin()
        {
            var game = StartPastTutorial(true);
            var earth = game.Stages[0];
            Func<int> pods = () => earth.Towers.Count(t => t is TowerBox);
            var dropped = pods();
            // Waits until 0.1 s before the next drop, when no pod has landed yet. The extra 0.2 s
            // below ends 0.1 s after the drop, when exactly one has.
            GameRun.Do("wait " + Number(earth.BoxDropper.GetTimeTillDrop() - 0.1f));
            Assert.Equal(dropped, pods());
            GameRun.Do("wait 0.2");
            Assert.Equal(dropped + 1, pods());

            for (var opened = 1; opened <= 6; opened++)
            {
                // After a pod is opened, waits whole seconds until the next one drops.
                while (!earth.TowerSlots.Any(s => s.Tower is TowerBox))
                    GameRun.Do("wait 1");
                var slot = Array.FindIndex(earth.TowerSlots, s => s.Tower is TowerBox);
                GameRun.Do("click " + Slot("Earth", slot));
                GameRun.Do("wait 0.5");
                Assert.IsType<TowerLaser>(earth.TowerSlots[slot].Tower);
                Assert.Equal(0, Tier(earth, slot));
                // The 30 starting coins stay the same through the first five pods. The sixth pod
                // adds the one coin.
                Assert.Equal(opened < 6 ? 30 : 31, game.Coins);
            }
            GameRun.Do("wait 2");
            Assert.Contains("TXT_Coins \"31\"", GameRun.Do("screen"));
        }

        [Fact]
        public void KillsEarnTheGruntsIncomeTimesTheFactorOnEveryStage()
        {
            var game = StartPastTutorial();
            var earth = game.Stages[0];
            Place(earth, 0, 2);
            var income = earth.TowerTypes[0].GruntTypes[0].Grunt.Income * game.ProductionFactor;
            // Precision 3 compares to three decimal places, so float rounding in the factor does
            // not fail the test.
            Assert.Equal(income, GameRun.WaitForIncome(4), 3);
            var popup = earth.World.GetComponentsInChildren<IncomeDisplay>().Single();
            Assert.Equal("+" + UIGame.StringifyCost(income), popup.TextMesh.text);
            GameRun.Do("wait 3");
            var screen = GameRun.Do("screen");
            Assert.Contains("TXT_BioMass \"" + UIGame.StringifyCost(game.BioMassField.ValueD) + "\"", screen);
            // The displayed value may lag behind BioMass, but by no more than one kill's income.
            Assert.InRange(game.BioMass - game.BioMassField.ValueD, 0, income);
            Assert.Contains("TXT_BioMassInc \"+5\"", screen);

            // The planned cannons of the Moon and the ships of Space kill their grunts as they are shown.
            for (var s = 1; s <= 2; s++)
            {
                var stage = game.Stages[s];
                Place(stage, 0);
                // BTN_StageNext is only active once the next stage holds a tower, so the placed
                // tower must register before the click.
                GameRun.Do("wait 0.1");
                GameRun.Do("click Canvas/UIGame/TopBar/BTN_StageNext");
                var kill = stage.TowerTypes[0].GruntTypes[0].Grunt.Income * game.ProductionFactor;
                var before = game.BioMass;
                // Gives up after 40 half-second waits (20 s) if no kill has paid.
                for (var t = 0; t < 40 && game.BioMass - before < kill; t++)
                    GameRun.Do("wait 0.5");
                Assert.True(game.BioMass - before >= kill);
                Assert.Contains(stage.World.GetComponentsInChildren<IncomeDisplay>(),
                    p => p.TextMesh.text == "+" + UIGame.StringifyCost(kill));
            }
        }

        [Fact]
        public void FusingGivesTheNextTierRevealsANewLevelAndTheTopTierGoesToTheNextStage()
        {
            var game = StartPastTutorial();
            var earth = game.Stages[0];
            Place(earth, 0, 2);
            Place(earth, 0, 3);
            GameRun.Do("drag " + Slot("Earth", 2) + " " + Slot("Earth", 3));
            Assert.Null(earth.TowerSlots[2].Tower);
            Assert.Equal(1, Tier(earth, 3));
            // Only the first tower of a new tier starts a reveal. After 6 s it is over and the
            // count is back to 0.
            Assert.Equal(1, Reveal_TowerUnlocked.ShowCount);
            var reveal = UnityEngine.Object.FindObjectOfType<Reveal_TowerUnlocked>();
            // Each quad's mesh is a single four-vertex quad.
            Assert.All(new[] { reveal.BackgroundQuad, reveal.ForegroundQuad, reveal.GlowQuad },
                q => Assert.Equal(4, q.GetComponent<MeshFilter>().sharedMesh.vertexCount));
            GameRun.Do("wait 6");
            Assert.Equal(0, Reveal_TowerUnlocked.ShowCount);

            // The same level a second time: no reveal.
            Place(earth, 0, 2);
            Place(earth, 0, 6);
            GameRun.Do("drag " + Slot("Earth", 2) + " " + Slot("Earth", 6));
            Assert.Equal(1, Tier(earth, 6));
            Assert.Equal(0, Reveal_TowerUnlocked.ShowCount);

            // Index 5 is Earth's top tier. Fusing two of them empties both slots and puts a tier-0
            // tower on the Moon.
            Place(earth, 5, 4);
            Place(earth, 5, 5);
            GameRun.Do("drag " + Slot("Earth", 4) + " " + Slot("Earth", 5));
            Assert.Null(earth.TowerSlots[4].Tower);
            Assert.Null(earth.TowerSlots[5].Tower);
            Assert.Equal(game.Stages[1].TowerTypes[0], game.Stages[1].Towers.Single().Type);
            Assert.Equal(1, game.StageId);
            // AssertShown waits two more seconds on top of these three.
            GameRun.Do("wait 3");
            AssertShown("Moon");
        }

        [Fact]
        public void DraggingMovesToAnEmptySlotReturnsFromAnotherTypeAndATapFires()
        {
            var game = StartPastTutorial();
            var earth = game.Stages[0];
            var laser = (TowerLaser)Place(earth, 0, 0);
            GameRun.Do("drag " + Slot("Earth", 0) + " " + Slot("Earth", 2));
            Assert.Null(earth.TowerSlots[0].Tower);
            Assert.Same(laser, earth.TowerSlots[2].Tower);

            // Every other slot holds another type: dropped on one, the tower goes back to its own slot.
            for (var i = 0; i < 8; i++)
                if (i != 2)
                    Place(earth, 1 + i % 2, i);
            GameRun.Do("drag " + Slot("Earth", 2) + " " + Slot("Earth", 3));
            GameRun.Do("wait 1");
            Assert.Same(laser, earth.TowerSlots[2].Tower);
            Assert.Equal(new[] { 1, 2, 0, 2, 1, 2, 1, 2 }, Enumerable.Range(0, 8).Select(i => Tier(earth, i)));

            // Just after a shot, a tap brings the next shot on at once, not an interval later.
            var interval = earth.TowerTypes[0].Interval;
            // Polls in 0.05 s steps until a shot has fired within the last 0.1 s.
            while (laser.Shoot.TimeSince > 0.1f)
                GameRun.Do("wait 0.05");
            GameRun.Do("click " + Slot("Earth", 2));
            // The tap moves the shot timer forward by nearly the whole interval. With an interval
            // of 2, TimeSince is already above 1.4.
            Assert.True(laser.Shoot.TimeSince > interval - 0.6f);
            GameRun.Do("wait 0.6");
            // A new shot has fired within the 0.6 s, so the time since it is small again.
            Assert.True(laser.Shoot.TimeSince < 0.5f);
        }

        [Fact]
        public void ASwipeOpensThePodsItCrossesAndLeavesEveryOtherTowerInItsSlot()
        {
            var game = StartPastTutorial();
            var earth = game.Stages[0];
            // What the Quick hands upgrade does.
            game.Purchases.Execute("DragOpen", "dragopen=true", 1);
            // Shortcut: pods dropped on known slots (the dropper picks random ones).
            foreach (var i in new[] { 0, 1, 2, 3, 4, 6 })
                earth.BoxDropper.DropTower(-1, earth.TowerSlots[i]);
            GameRun.Do("wait 1");
            GameRun.Do("drag " + Slot("Earth", 0) + " " + Slot("Earth", 2));
            // Dragging from one pod to another opens both into tier 0.
            Assert.Equal(new[] { 0, 0 }, new[] { Tier(earth, 0), Tier(earth, 2) });

            // Shortcut: the event system's calls for a swipe that lifts on the frame it reaches the next pod, and for
            // one that a second finger joins there (the typed drag holds still before it lifts, with one finger).
            var touch = UnityEngine.Object.FindObjectOfType<InteractionStage>();
            foreach (var secondFinger in new[] { false, true })
            {
                // The first pass swipes pod 4 to pod 6, the second pod 1 to pod 3. In both, the
                // start opens and the reached pod stays closed.
                int from = secondFinger ? 1 : 4, to = from + 2;
                touch.OnPointerDown(Finger(0, earth, from));
                touch.OnDrag(Finger(0, earth, to));
                if (secondFinger)
                {
                    touch.OnPointerDown(Finger(1, earth, 5));
                    touch.OnPointerUp(Finger(1, earth, 5));
                }
                touch.OnPointerUp(Finger(0, earth, to));
                GameRun.Do("wait 1");
                Assert.Equal(0, Tier(earth, from));
                Assert.IsType<TowerBox>(earth.TowerSlots[to].Tower);
            }
        }

        [Fact]
        public void StageArrowsButtonsAndPinchGoBetweenUnlockedStagesAndNoFurther()
        {
            var game = StartPastTutorial();
            // A tower on the Moon unlocks it. Deep Space has none, so Next is inactive on the Moon
            // and BTN_Stage3 stays there.
            Place(game.Stages[1], 0, 0);
            AssertShown("Earth");
            Assert.Contains("not active", TypedInput.Execute("click Canvas/UIGame/TopBar/BTN_StagePrev"));

            GameRun.Do("click Canvas/UIGame/TopBar/BTN_StageNext");
            AssertShown("Moon");
            Assert.Contains("not active", TypedInput.Execute("click Canvas/UIGame/TopBar/BTN_StageNext"));
            GameRun.Do("click Canvas/UIGame/TopBar/BTN_StagePrev");
            AssertShown("Earth");

            GameRun.Do("click Canvas/UIGame/TopBar/BTN_Stage2");
            AssertShown("Moon");
            GameRun.Do("click Canvas/UIGame/TopBar/BTN_Stage3");
            AssertShown("Moon");
            Assert.Equal(1, game.StageId);
            GameRun.Do("click Canvas/UIGame/TopBar/BTN_Stage1");
            AssertShown("Earth");

            // A factor of 0.5 moves one stage forward and 2 one stage back. Neither goes past the
            // unlocked stages.
            GameRun.Do("pinch 0.5");
            AssertShown("Moon");
            GameRun.Do("pinch 0.5");
            AssertShown("Moon");
            Assert.Equal(1, game.StageId);
            GameRun.Do("pinch 2");
            AssertShown("Earth");
            Assert.Equal(0, game.StageId);
        }

        [Fact]
        public void StagesNotShownKeepEarningFromTheirTowers()
        {
            var game = StartPastTutorial();
            var earth = game.Stages[0];
            Place(earth, 5, 0);
            Place(earth, 5, 1);
            // The top-tier fusion leaves Earth empty and puts a cannon on the Moon. The five
            // seconds let the view move there first.
            GameRun.Do("drag " + Slot("Earth", 0) + " " + Slot("Earth", 1));
            GameRun.Do("wait 5");
            GameRun.Do("click Canvas/UIGame/TopBar/BTN_StagePrev");
            AssertShown("Earth");
            Assert.Empty(earth.Towers);

            // Earth, shown, has nothing that earns; the Moon's cannon shoots every 5 s of real time while it is not
            // shown. The game's clock is moved six seconds back (as for a player looking at Earth, not an absence: that is over 10 s).
            var kill = game.Stages[1].TowerTypes[0].GruntTypes[0].Grunt.Income * game.ProductionFactor;
            var before = game.BioMass;
            game.LastUpdateTime = game.LastUpdateTime.AddSeconds(-6);
            GameRun.Do("wait 0.02");
            var earned = game.BioMass - before;
            Assert.True(earned >= kill);
            // Income comes in whole kills, so the amount earned is a multiple of one kill.
            Assert.Equal(0, earned % kill, 3);
        }

        // ---- the rules, branches and error paths these jobs rest on ----

        [Fact]
        public void DroppedBetweenTowersATowerFusesWithTheNearestOfItsType()
        {
            var game = StartPastTutorial();
            var earth = game.Stages[0];
            for (var i = 0; i < 8; i += 2)
                Place(earth, 0, i);
            Place(earth, 1, 3);
            // Dropped on Slot3 (another type), the nearest Mk1 is Slot2's, not Slot6's across the board.
            GameRun.Do("drag " + Slot("Earth", 0) + " " + Slot("Earth", 3));
            Assert.Equal(new[] { -1, -1, 1, 1, 0, -1, 0, -1 }, Enumerable.Range(0, 8).Select(i => Tier(earth, i)));
        }

        [Fact]
        public void FusingTheTopTierWithNoRoomOnTheNextStageFailsAndKeepsBothTowers()
        {
            var game = StartPastTutorial();
            var earth = game.Stages[0];
            var moon = game.Stages[1];
            // All eight Moon slots are filled, so the top-tier fusion below has nowhere to go.
            for (var i = 0; i < 8; i++)
                Place(moon, 0, i);
            var a = Place(earth, 5, 0);
            var b = Place(earth, 5, 1);
            GameRun.Do("drag " + Slot("Earth", 0) + " " + Slot("Earth", 1));
            GameRun.Do("wait 1");
            Assert.Contains("TXT_Title \"Fuse failed\"", GameRun.Do("screen"));
            Assert.Same(a, earth.TowerSlots[0].Tower);
            Assert.Same(b, earth.TowerSlots[1].Tower);
            Assert.Equal(8, moon.Towers.Count);
            Assert.Equal(0, game.StageId);
        }

        [Fact]
        public void PodsFallOnlyWhileAllowedAndOnFreeSlotsAndOpenWithinTheDropQuality()
        {
            var game = StartPastTutorial();
            var earth = game.Stages[0];
            // With drops off, twelve seconds bring no pod.
            GameRun.Do("wait 12");
            Assert.Empty(earth.Towers);

            // What the drop-pod and pod-quality upgrades do.
            game.Purchases.Execute("DropPods", "dropinterval=5", 1);
            game.Purchases.Execute("PodQuality", "dropquality=3", 1);
            // With a 5 s interval, 41 s allow eight drops (8 × 5 = 40), one for each slot.
            GameRun.Do("wait 41");
            Assert.All(earth.TowerSlots, s => Assert.IsType<TowerBox>(s.Tower));
            for (var i = 0; i < 8; i++)
                GameRun.Do("click " + Slot("Earth", i));
            GameRun.Do("wait 11");
            var tiers = Enumerable.Range(0, 8).Select(i => Tier(earth, i)).ToArray();
            // A drop quality of 3 lets pods open into tiers 0 to 2. More than one distinct tier
            // shows the result is not fixed.
            Assert.All(tiers, t => Assert.InRange(t, 0, 2));
            Assert.True(tiers.Distinct().Count() > 1);
            Assert.Equal(8, earth.Towers.Count);
        }

        [Fact]
        public void OnTheMoonACannonMovesToAnEmptySlotAndInSpaceShipsFuseOrStayWhereDropped()
        {
            var game = StartPastTutorial();
            var moon = game.Stages[1];
            var cannon = Place(moon, 0, 0);
            GameRun.Do("wait 0.1");
            GameRun.Do("click Canvas/UIGame/TopBar/BTN_StageNext");
            AssertShown("Moon");
            GameRun.Do("drag " + Slot("Moon", 0) + " " + Slot("Moon", 5));
            Assert.Null(moon.TowerSlots[0].Tower);
            Assert.Same(cannon, moon.TowerSlots[5].Tower);

            var space = game.Stages[2];
            var ship = Place(space, 0);
            GameRun.Do("wait 0.1");
            GameRun.Do("click Canvas/UIGame/TopBar/BTN_StageNext");
            AssertShown("Deep Space");
            // A screen point in pixels. The ship should come to rest within 150 of it.
            var drop = new Vector3(540, 700, 0);
            var from = Camera.main.WorldToScreenPoint(ship.transform.position);
            GameRun.Do("drag " + Number(from.x) + " " + Number(from.y) + " " + Number(drop.x) + " " + Number(drop.y));
            // it settles within a second, and wanders off at random a second or more later
            GameRun.Do("wait 1.5");
            var at = Camera.main.WorldToScreenPoint(ship.transform.position);
            Assert.True(Vector2.Distance(at, drop) < 150, "ship at " + at);

            var other = Place(space, 0);
            GameRun.Do("wait 1");
            // [1] and [0] pick the second and first ship clones under TowerArea. Fusing them
            // leaves a single tier-1 ship.
            GameRun.Do("drag Game/Space/World/TowerArea/TowerShip1(Clone)[1] Game/Space/World/TowerArea/TowerShip1(Clone)[0]");
            GameRun.Do("wait 1");
            Assert.Equal(space.TowerTypes[1], space.Towers.Single().Type);
        }
    }
}
