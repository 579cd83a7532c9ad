/*
 * These tests cover missions, stats, artillery, gifts, the black hole, recreating the universe and
 * the rank, by driving a running game through GameRun commands. They check results in the game's
 * objects and in the text that the "screen" command prints. Each test first calls StartFarOn,
 * which marks the tutorial done, runs its setup through the game's own methods, then restarts so
 * that the state the test sees is the state loaded back from the save. The helpers wrap repeated
 * command sequences: opening the command hub, fusing two top ships on Space, and asking to
 * recreate. Most steps are followed by a "wait" so that animations and UI refreshes settle before
 * anything is read.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TurretFusion.Tests
{
    // Missions, stats, artillery, gifts, the black hole, recreating the universe, the rank.
    public class ProgressionTests
    {
        /// <summary>
        /// Root of the command hub; the stats, towers and missions paths below are built on it.
        /// </summary>
        const string Hub = "Canvas/CommandHub/";
        /// <summary>
        /// Used with an index such as [0] to pick one mission row among the clones, and bare in the
        /// test that expects a single row.
        /// </summary>
        const string Missions = Hub + "Missions/List/Mission(Clone)";
        const string Gift = "Game/Earth/World/GiftPivot/Gift(Clone)";

        [Fact]
        public void FulfilledMissionIsClaimedForACoinAndTheNextOneShows()
        {
            // Five plain merges are exactly the count the first mission asks for, so it shows as
            // claimable.
            var game = StartFarOn(g => Merges(g, 5));
            OpenHub();
            Assert.Equal("5 / 5", Shown(Missions + "[0]/TXT_Progress"));
            Assert.Equal("+1 Coin", Shown(Missions + "[0]/BTN_Buy/Text"));
            // Stat0 holds the restart count, so with no round ended yet it shows a placeholder
            // instead of a number.
            Assert.Equal("--- ", Shown(Hub + "Stats/Stat0/TXT_Value"));
            // Three missions are open at once before any claim.
            Assert.Equal(3, OpenMissionRows());
            var coins = game.Coins;

            // Claiming removes the row, and the wait gives the list time to rebuild before it is
            // read.
            Do("click " + Missions + "[0]/BTN_Buy");
            Do("wait 0.5");
            Assert.Equal(coins + 1, game.Coins);
            // its row goes, and the next mission of its line shows
            Assert.Equal("Fusion expert", Shown(Missions + "[1]/TXT_Title"));
            // The next mission of the same line keeps the 5 merges already made and shows them
            // against its own larger goal.
            Assert.Equal("5 / 25", Shown(Missions + "[1]/TXT_Progress"));
            // The claimed row is replaced rather than just removed, so there are still three rows
            // and all three are open.
            Assert.Equal(3, OpenMissionRows());
            Assert.Equal(3, MissionRows().Length);
        }

        [Fact]
        public void FulfilledMissionUnlocksItsAchievementOnceSignedIn()
        {
            StartFarOn(g => Merges(g, 5));
            // The sign-in path writes the unlocked achievements to this file; it must not exist
            // before signing in.
            var file = Path.Combine(Application.persistentDataPath, "playgames", "achievements.txt");
            Do("wait 1");
            Assert.False(File.Exists(file));

            // The sign-in button sits in the menu panel, so the menu is opened first.
            Do("click Canvas/UIGame/BTN_Menu");
            Do("wait 1");
            Do("click Canvas/UIMenu/Panel/GP_Panel/GP_Login");
            Do("wait 2");
            // not "Fusion expert" (5 / 25), not yet earned
            Assert.Equal(new[] { "achievement_fusion_rookie" }, File.ReadAllLines(file));
        }

        [Fact]
        public void MissionOfTwoCountsShowsAPercentageAndClaimsSurviveASave()
        {
            // Setup runs before the restart, so the claim counts set here must come back from the
            // save for Veteran to be the only row left.
            var game = StartFarOn(g =>
            {
                // a player who has claimed every other mission, fused 300 turrets (more than the 100 asked) and opened
                // 50 pods
                foreach (var mission in UnityEngine.Object.FindObjectOfType<MissionManager>().Items.Where(m => m.FileId != "Veteran"))
                    mission.ClaimCount = 1;
                // Merges beyond the 100 the mission asks for must not lift its figure past what
                // the pods allow.
                Merges(g, 300);
                for (int i = 0; i < 50; i++)
                    g.GameStats.NotifyPodOpened();
            });
            OpenHub();
            Assert.Equal("Veteran", Shown(Missions + "/TXT_Title"));
            // Veteran tracks two counts, so it shows a percentage rather than "a / b": 75% here,
            // and 100% once 50 more pods are opened.
            Assert.Equal("75%", Shown(Missions + "/TXT_Progress"));
            // An unfinished mission shows no claim button, so no text is found at that path.
            Assert.Null(Shown(Missions + "/BTN_Buy/Text"));

            // The pods are opened after loading, so the row is checked again to see that it
            // refreshes on its own.
            for (int i = 0; i < 50; i++)
                game.GameStats.NotifyPodOpened();
            Do("wait 0.5");
            Assert.Equal("100%", Shown(Missions + "/TXT_Progress"));
            Assert.Equal("+1 Coin", Shown(Missions + "/BTN_Buy/Text"));
        }

        [Fact]
        public void StatsShowRestartsMergesTheFastestRoundAndATurretRowPerLevel()
        {
            StartFarOn(g =>
            {
                // A single merge, counted once in Stat1 whatever level it reached.
                g.GameStats.NotifyMerge(null, 3);
                // The round is backdated so that the restart records it as the fastest one: 1.6
                // days is 38.4 hours, which is 1d 14h 24m.
                g.GameStats.RoundStartTime = DateTime.Now - TimeSpan.FromDays(1.6);
                // Ending the round adds one restart to Stat0 and sets the fastest round from
                // RoundStartTime.
                g.GameStats.NotifyRestart();
            });
            OpenHub();
            Assert.Equal("1", Shown(Hub + "Stats/Stat0/TXT_Value"));
            Assert.Equal("1", Shown(Hub + "Stats/Stat1/TXT_Value"));
            Assert.Equal("1d 14h 24m", Shown(Hub + "Stats/Stat2/TXT_Value"));

            Do("click " + Hub + "BTN_TabTowers");
            Do("wait 0.5");
            var rows = Hub + "Towers/List/StatRow(Clone)";
            // The merge reached level 3, so there is one row per tier from Mk1 to Mk4 (rows [0] to
            // [3]) and no fifth row.
            Assert.Equal("Laser Mk1", Shown(rows + "[0]/TXT_Title"));
            Assert.Equal("Laser Mk4", Shown(rows + "[3]/TXT_Title"));
            Assert.Null(Shown(rows + "[4]/TXT_Title"));

            // whole days beside the hours left, none under a day
            var cases = new[]
            {
                Tuple.Create(TimeSpan.FromMinutes(45), "45m"),
                Tuple.Create(TimeSpan.FromDays(1), "1d 00m"),
                Tuple.Create(new TimeSpan(2, 12, 5, 0), "2d 12h 05m"),
            };
            // For each case, the hub is closed, the fastest round is set directly, and the hub is
            // opened again so that Stat2 is drawn with the new value.
            foreach (var c in cases)
            {
                Do("click Canvas/UIGame/BTN_TabClose");
                Do("wait 1");
                GameRun.Game.GameStats.FastestRoundRestart = c.Item1;
                OpenHub();
                Assert.Equal(c.Item2, Shown(Hub + "Stats/Stat2/TXT_Value"));
            }
        }

        [Fact]
        public void FullArtilleryBarDropsTenTimesTheIncomeAndStartsOver()
        {
            // Fifty merges fill the artillery bar, and three tier-2 turrets on Earth give an
            // income for the strike to multiply.
            var game = StartFarOn(g => { Merges(g, 50); Spawn(g, 0, 2, 3); });
            Assert.True(Strike());
            // The expected drop is the estimated base income times the production factor times 10,
            // rounded the same way the test rounds it.
            var expected = Mathf.RoundToInt(game.EstimateAverageBaseIncome() * game.ProductionFactor * 10);
            var before = game.GameStats.TotalBiomass;

            Do("click Canvas/UIGame/ArtilleryBar/BTN_Invoke");
            Assert.Equal(expected, game.AsteroidBonus.BonusAmount);
            // The upper bound of 100 leaves room for ordinary income that arrives while the strike
            // lands.
            Assert.InRange(game.GameStats.TotalBiomass - before, expected, expected + 100);
            // Each strike makes five asteroid objects under AsteroidBonus.
            Assert.Equal(5, Asteroids(game));

            Do("wait 3");
            // After 3 s the asteroids are gone and the bar has started over, so the button is no
            // longer active.
            Assert.Equal(0, Asteroids(game));
            Assert.False(Strike());
        }

        [Fact]
        public void ArtilleryNeedsFiftyMergesOffTheBlackHoleAndKeepsItsCountInTheSave()
        {
            // One spawn on stage 3 gives the black hole a level, so that its stage can be visited
            // later; 49 merges are one short of a full bar.
            var game = StartFarOn(g => { Merges(g, 49); Spawn(g, 3, 0, 1); });
            Assert.False(Strike());
            // The 50th merge fills the bar, and the short wait lets the button become active.
            Merges(game, 1);
            Do("wait 0.2");
            Assert.True(Strike());

            // BTN_Stage4 opens stage index 3, the black hole, where the strike button stays
            // inactive even with a full bar.
            Do("click Canvas/UIGame/TopBar/BTN_Stage4");
            Do("wait 0.2");
            Assert.Equal(3, game.StageId);
            Assert.False(Strike());
            Do("click Canvas/UIGame/TopBar/BTN_Stage1");
            Do("wait 0.2");
            // The strike is used on Earth, so the bar is empty again before the restart.
            Do("click Canvas/UIGame/ArtilleryBar/BTN_Invoke");

            // After reloading, the bar must still be empty: the count after the strike is kept in
            // the save, not refilled.
            GameRun.Restart();
            Do("wait 1");
            Assert.False(Strike());
        }

        [Fact]
        public void GiftAfterARestartRevealsAGoldenTurretWhoseKillsEarnDouble()
        {
            // One ended round, a level-4 fusion and five tiers on Earth make exactly one gift due.
            var game = StartFarOn(g => { g.GameStats.NotifyRestart(); g.GameStats.NotifyMerge(null, 4); Tiers(g, 5); });
            var earth = game.Stages[0];
            Assert.Single(earth.Gifts);

            Do("click " + Gift);
            Assert.Empty(earth.Gifts);
            Assert.Equal(1, game.GameStats.TotalGiftsOpened);
            Assert.Equal(1, Reveal_TowerUnlocked.ShowCount);
            var golden = earth.TowerTypes.Where(t => t.GoldenState != TowerType.GoldenStates.None).ToArray();
            // The golden turret is one of the five tiers placed on Earth, so its index falls
            // between 0 and 4.
            var tier = Array.IndexOf(earth.TowerTypes, golden.Single());
            Assert.InRange(tier, 0, 4);
            // The reveal shown when the gift opens takes several seconds; the hub is only opened
            // after it ends.
            Do("wait 6");
            OpenHub();
            Do("click " + Hub + "BTN_TabTowers");
            Do("wait 0.5");
            // The golden tier's stat row marks its income with an x2 suffix.
            Assert.EndsWith("/s x2", Shown(Hub + "Towers/List/StatRow(Clone)[" + tier + "]/TXT_Description"));

            // the same walker pays twice as much to the golden turret as to a plain one
            var grunt = earth.World.GetComponentsInChildren<Grunt>().First();
            var start = game.GameStats.TotalBiomass;
            // Drop pods are skipped so that the kill is paid to a real plain turret.
            earth.NotifyDeath(earth.Towers.First(t => t.Type != golden[0] && !(t is TowerBox)), grunt);
            var plain = game.GameStats.TotalBiomass - start;
            earth.NotifyDeath(earth.Towers.First(t => t.Type == golden[0]), grunt);
            // The second kill's gain is the total gain minus the first one; it is compared to
            // twice the plain gain to 3 decimals.
            Assert.Equal(2 * plain, game.GameStats.TotalBiomass - start - plain, 3);
        }

        [Fact]
        public void ThirdGiftOfThePatternIsADuplicateWorthFiveCoins()
        {
            // three gifts due: one restart, level 12 in this round
            var game = StartFarOn(g => { g.GameStats.NotifyRestart(); g.GameStats.NotifyMerge(null, 12); Tiers(g, 5); });
            // Each pass opens one gift, waits for the reveal and restarts, leaving two golden
            // tiers after two passes.
            for (int i = 0; i < 2; i++)
            {
                Do("click " + Gift);
                Do("wait 6");
                GameRun.Restart();
                Do("wait 1");
            }
            // Restart replaces the game object, so the reference is read again.
            game = GameRun.Game;
            Assert.Equal(2, Golden(game));
            var coins = game.Coins;

            Do("click " + Gift);
            Do("wait 6");
            // The third gift makes no new golden tier; it pays 5 coins instead.
            Assert.Equal(2, Golden(game));
            Assert.Equal(3, game.GameStats.TotalGiftsOpened);
            Assert.Equal(coins + 5, game.Coins);
        }

        [Fact]
        public void FirstRoundHasNoGiftUntilAnUpgradeIsPaidWithMoney()
        {
            // A level-12 fusion in the first round, with no restart yet, is not enough for a gift.
            var game = StartFarOn(g => { g.GameStats.NotifyMerge(null, 12); Spawn(g, 0, 0, 1); });
            Assert.Empty(game.Stages[0].Gifts);

            // the billing stand-in answers unpaid: the test's own call pays
            game.Purchases.NotifyPurchase(game.InAppShop.Items[0], "$");
            // Once a purchase is paid, the first round gets its gift.
            Assert.Single(game.Stages[0].Gifts);
        }

        [Fact]
        public void TopShipsFuseIntoTheBlackHoleWhosePlanetsPayPerLevelAndATapSpawnsOne()
        {
            // Four top-tier ships on Space are enough for two fusions.
            var game = StartFarOn(g => Spawn(g, 2, 5, 4));
            var stage = (StageBlackHole)game.Stages[3];
            for (int level = 1; level <= 2; level++)
            {
                // Each fusion of two top ships raises the black hole by one level and switches the
                // view to its stage (index 3).
                FuseTwoShips();
                Assert.Equal(level, stage.Level);
                Assert.Equal(3, game.StageId);
            }
            // All four ships have been used up in the two fusions.
            Assert.Empty(game.Stages[2].Towers);

            // nothing else earns: the biomass rises by whole planets
            var perPlanet = stage.BlackHole.IncomePerLevel * 2 * game.ProductionFactor;
            // a planet spawned high falls for up to some 45 s
            var planets = GameRun.WaitForIncome(60) / perPlanet;
            Assert.True(planets >= 1);
            Assert.Equal(Math.Round(planets), planets, 3);

            // The test waits until the spawn clock reads between 2.5 s and 4 s, so that a reset by
            // the tap cannot be confused with a recent automatic spawn.
            while (stage.BlackHole.TimeSinceSpawn < 2.5f || stage.BlackHole.TimeSinceSpawn > 4f)
                Do("wait 0.25");
            // a falling planet may be swallowed meanwhile: the tap's spawn shows in the clock it resets
            Do("tap 540 700");
            // The clock falling under 1 s shows that the tap spawned a planet.
            Assert.True(stage.BlackHole.TimeSinceSpawn < 1);
        }

        [Fact]
        public void BlackHoleAtItsMaximumRefusesAnotherFuse()
        {
            // One hundred spawns on stage 3 put the black hole at level 100, the maximum in this
            // test.
            var game = StartFarOn(g => { Spawn(g, 2, 5, 2); Spawn(g, 3, 0, 100); });
            FuseTwoShips();
            Assert.Equal("Black hole is too unstable! You must create singularity.",
                Shown("Canvas/DLG_MergeFailed/Box/TXT_Text"));
            Assert.Equal(100, ((StageBlackHole)game.Stages[3]).Level);
            // The refused fusion keeps both ships on Space and leaves the level unchanged.
            Assert.Equal(2, game.Stages[2].Towers.Count);
        }

        [Fact]
        public void RecreatingStartsAFreshFasterRoundWithAGift()
        {
            var game = StartFarOn(g =>
            {
                // Setup fills every stage that recreating must clear: turrets on stages 0 and 1, a
                // level-10 black hole, a large biomass and a 3-hour round.
                Tiers(g, 3);
                Spawn(g, 1, 0, 2);
                Spawn(g, 3, 0, 10);
                g.NotifyBioMassIncome(1e9);
                g.GameStats.RoundStartTime = DateTime.Now - TimeSpan.FromHours(3);
            });
            var coins = game.Coins;
            ClickRecreate();
            Assert.Equal("Recreate the universe?", Shown("Canvas/DLG_ConfirmRecreate/Box/TXT_Title"));
            Do("click Canvas/DLG_ConfirmRecreate/Box/BTN_OK");

            // Recreating resets biomass to 1000 and pays 30 coins.
            Assert.Equal(1000, game.BioMass);
            Assert.Equal(coins + 30, game.Coins);
            // Only drop pods may remain on the first three stages.
            Assert.All(game.Stages.Take(3), s => Assert.DoesNotContain(s.Towers, t => !(t is TowerBox)));
            Assert.Equal(0, ((StageBlackHole)game.Stages[3]).Level);
            Assert.Equal(0, game.StageId);
            Assert.Equal(1, game.GameStats.RestartCount);
            // The 3-hour round becomes the fastest one; the upper bound allows for time that
            // passed during the test.
            Assert.InRange(game.GameStats.FastestRoundRestart, TimeSpan.FromHours(3), TimeSpan.FromHours(3.1));
            Assert.Single(game.Stages[0].Gifts);
            Do("wait 1");
            // One ended round gives a +10% biomass bonus on screen.
            Assert.Equal("+10%", Shown("Canvas/UIGame/TXT_BioMassBonus"));
            // after a restart the badge shows the last rank
            Assert.Equal(3, game.Tutorial.RankUI.Rank);
        }

        [Fact]
        public void RecreateNeedsTheRequiredLevelCancelKeepsAllAndTheHundredthIsRewarded()
        {
            var game = StartFarOn(g =>
            {
                // 99 rounds with every gift opened: none in the ships' way
                for (int i = 0; i < 99 * 3; i++)
                    g.GameStats.NotifyGiftOpened();
                for (int i = 0; i < 99; i++)
                    g.GameStats.NotifyRestart();
                Spawn(g, 2, 5, 2);
                // At level 9 the black hole is one short of what recreating needs; the fusion
                // below brings it to 10.
                Spawn(g, 3, 0, 9);
            });
            ClickRecreate();
            Assert.Equal("The black hole must reach level 10 before the universe can be recreated.",
                Shown("Canvas/DLG_FailedRecreate/Box/TXT_Details"));
            Do("click Canvas/DLG_FailedRecreate/Box/BTN_OK");
            Do("wait 1");

            FuseTwoShips();
            ClickRecreate();
            // Cancel leaves the level and the restart count as they were.
            Do("click Canvas/DLG_ConfirmRecreate/Box/BTN_Cancel");
            Do("wait 1");
            Assert.Equal(10, ((StageBlackHole)game.Stages[3]).Level);
            Assert.Equal(99, game.GameStats.RestartCount);

            ClickRecreate();
            // Confirming ends the 100th round, which opens the milestone dialog.
            Do("click Canvas/DLG_ConfirmRecreate/Box/BTN_OK");
            Do("wait 1");
            Assert.Equal(100, game.GameStats.RestartCount);
            Assert.Equal("Milestone", Shown("Canvas/DLG_100Reward/Box/TXT_Title"));
            Assert.Equal("You have reached 100. Well done, Captain!", Shown("Canvas/DLG_100Reward/Box/TXT_Text"));
        }

        // The same dialog shows when the black hole reaches level 100: its text holds for both and promises nothing.
        [Fact]
        public void BlackHoleReachingLevelHundredShowsTheMilestone()
        {
            // Starting at level 99, one fusion lands exactly on 100.
            var game = StartFarOn(g => { Spawn(g, 2, 5, 2); Spawn(g, 3, 0, 99); });
            FuseTwoShips();
            Assert.Equal(100, ((StageBlackHole)game.Stages[3]).Level);
            Assert.Equal("You have reached 100. Well done, Captain!", Shown("Canvas/DLG_100Reward/Box/TXT_Text"));
        }

        [Fact]
        public void RankRisesWithTheNextStageOnceNoRevealOrSpeechShows()
        {
            // Two tier-5 turrets on Earth: merging them unlocks the next stage.
            var game = StartFarOn(g => Spawn(g, 0, 5, 2));
            var rank = game.Tutorial.RankUI;
            Assert.Equal(0, rank.Rank);
            // Slot paths of the two turrets, used as the two ends of the drag.
            var slots = game.Stages[0].TowerSlots.Where(s => s.Tower != null && s.Tower.Type == game.Stages[0].TowerTypes[5])
                .Select(s => "Game/Earth/World/" + s.name).ToArray();

            Do("drag " + slots[0] + " " + slots[1]);
            Do("wait 1");
            Assert.Equal(1, game.GetUnlockedStageId());
            Assert.Equal(1, Reveal_TowerUnlocked.ShowCount);
            // The reveal of the new stage is still showing, so the rank has not moved yet.
            Assert.Equal(0, rank.Rank);
            // a speech begins during the reveal
            rank.Dialog.BeginSpeech(rank.Dialog.GetCharacter("Sergeant"), "Hold the line!");
            Do("wait 6");
            // The reveal has ended, but the speech still holds the rank back.
            Assert.Equal(0, Reveal_TowerUnlocked.ShowCount);
            Assert.Equal(0, rank.Rank);

            // Dismissing the speech lets the rank rise to 1 and start a pulse that stops within
            // 2.5 s.
            Do("click Canvas/Tutorial/Dialog");
            Do("wait 0.5");
            Assert.Equal(1, rank.Rank);
            Assert.True(rank.IMG_RankPulse.enabled);
            Do("wait 2");
            Assert.False(rank.IMG_RankPulse.enabled);
        }

        static string Do(string command)
        {
            return GameRun.Do(command);
        }

        // A game past the tutorial; `setup` moves the player on through the game's own methods, then it quits and starts
        // again from that save. Shortcut: in play these states take hours.
        static Game StartFarOn(Action<Game> setup)
        {
            GameRun.StartNew();
            var step = new MemoryStream();
            var writer = new SerialWriter(step);
            writer.SerializeInline(7000); // the tutorial's last step
            writer.SerializeInline(0);
            // Rewound so that the reader starts at the first value written.
            step.Position = 0;
            GameRun.Game.Tutorial.Serialize(new SerialReader(step));
            setup(GameRun.Game);
            // Setup only changes the running game; the restart saves it and loads it back.
            GameRun.Restart();
            Do("wait 1");
            return GameRun.Game;
        }

        /// <summary>
        /// Level-0 merges, which only add to the merge count.
        /// </summary>
        static void Merges(Game game, int count)
        {
            for (int i = 0; i < count; i++)
                game.GameStats.NotifyMerge(null, 0);
        }

        static void Spawn(Game game, int stage, int tier, int count)
        {
            for (int i = 0; i < count; i++)
                game.SpawnTower(game.Stages[stage].TowerTypes[tier], false);
        }

        /// <summary>
        /// Places one turret of each tier from 0 to count - 1 on Earth.
        /// </summary>
        static void Tiers(Game game, int count)
        {
            for (int tier = 0; tier < count; tier++)
                Spawn(game, 0, tier, 1);
        }

        static void OpenHub()
        {
            Do("click Canvas/UIGame/BTN_CommandHub");
            Do("wait 0.5");
        }

        static void ClickRecreate()
        {
            // BTN_Stage4 shows stage index 3, where the recreate button is; the 3 s wait lets the
            // view settle.
            Do("click Canvas/UIGame/TopBar/BTN_Stage4");
            Do("wait 3");
            Do("click Canvas/UIGame/BlackHole/Contents/BTN_Recreate");
            Do("wait 1");
        }

        // on Space, one top ship dragged onto another
        static void FuseTwoShips()
        {
            // The top-tier ship clones on Space; [0] is dragged onto [1].
            const string ship = "Game/Space/World/TowerArea/TowerShip6(Clone)";
            Do("click Canvas/UIGame/TopBar/BTN_Stage3");
            Do("wait 3");
            Do("drag " + ship + "[0] " + ship + "[1]");
            Do("wait 1");
        }

        static UIMission_Item[] MissionRows()
        {
            return UnityEngine.Object.FindObjectOfType<UIMissions>().GetComponentsInChildren<UIMission_Item>();
        }

        static int OpenMissionRows()
        {
            // A row counts as open while its mission has not been claimed.
            return MissionRows().Count(row => row.Mission.ClaimCount == 0);
        }

        static int Asteroids(Game game)
        {
            // Only direct children named Asteroid(Clone) are counted.
            return game.AsteroidBonus.transform.Cast<Transform>().Count(t => t.name == "Asteroid(Clone)");
        }

        static bool Strike()
        {
            // The bar is full exactly when its invoke button can be clicked.
            return GameRun.Game.ArtilleryBar.BTN_Invoke.interactable;
        }

        static int Golden(Game game)
        {
            return game.Stages[0].TowerTypes.Count(t => t.GoldenState != TowerType.GoldenStates.None);
        }

        // The text that `screen` prints for the Text at this path, or null when it shows none.
        static string Shown(string path)
        {
            // The quote after the path keeps one path from matching a longer one that starts the
            // same way, such as Stat0 and Stat01.
            var start = "Text " + path + " \"";
            // CR is trimmed so that the final quote is the last character even when lines end in
            // CRLF.
            var line = Do("screen").Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(start));
            // For Text Canvas/X "5 / 5", the start is cut off, then the closing quote, which
            // leaves 5 / 5.
            return line == null ? null : line.Substring(start.Length, line.Length - start.Length - 1);
        }
    }
}
