using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TurretFusion.Tests
{
    // Save, load, offline income, bad saves, cloud save. The game's clocks are wall-clock (DateTime.Now):
    // an absence is shown by the game's own Persistence rewriting its save as if written that long ago.
    public class PersistenceTests
    {
        static Game Game
        {
            get { return GameRun.Game; }
        }

        // (a restart's Engine.Reset puts the data folder back to an earlier test's folder)
        static string SavePath
        {
            get { return Path.Combine(Application.persistentDataPath, "save.sav"); }
        }

        static string CloudPath
        {
            get { return Path.Combine(Application.persistentDataPath, "playgames", "saves", "TurretFusion.sav"); }
        }

        static string Do(string command)
        {
            return GameRun.Do(command);
        }

        static Item_IAP Item(string fileId)
        {
            return Game.Purchases.Items.First(i => i.FileId == fileId);
        }

        static GameMeta Meta(byte[] save)
        {
            return Game.Persistence.GetGameMeta(save);
        }

        static string FileId(StageMeta.TowerMeta tower)
        {
            // An empty slot, where the TowerMeta tests false, gives null.
            return tower ? tower.Type.FileId : null;
        }

        static string Shown()
        {
            return Do("screen");
        }

        // The game has quit; its save is written again as if the player had quit `away` ago, then the game starts.
        static void ComeBackAfter(TimeSpan away)
        {
            Do("quit");
            // The quit has saved; moving the last update time back and saving again makes the next
            // start see `away` pass.
            Game.LastUpdateTime -= away;
            Game.Persistence.SaveGame(Game, false);
            GameRun.Restart();
        }

        // Both copies of the local save are written over.
        static void WriteLocalSave(byte[] save)
        {
            File.WriteAllBytes(SavePath, save);
            // The game keeps its save twice, as this file and as Base64 in PlayerPrefs, and the
            // two match after a save.
            PlayerPrefs.SetString(Persistence.GameSaveKey, Convert.ToBase64String(save));
            PlayerPrefs.Save();
        }

        // While the game is paused, `away` passes on the wall clock: every time the game keeps is moved back.
        static void AwayWhilePaused(TimeSpan away)
        {
            // All three times move together, so each sees the same absence on resume.
            Game.LastUpdateTime -= away;
            Game.Persistence.LastSaveTime -= away;
            Game.Persistence.LastCloudSaveTime -= away;
        }

        // A new game whose first pod (the tutorial's) has landed and been opened, then played on for `seconds`.
        static void PlayNewGame(int seconds)
        {
            GameRun.StartNew();
            Do("wait 20");
            Do("click Game/Earth/World/Slot4");
            Do("wait " + seconds);
        }

        // A new game with its laser, signed in to Play Games from the menu.
        static void StartSignedIn()
        {
            PlayNewGame(1);
            Do("click Canvas/UIGame/BTN_Menu");
            Do("wait 1");
            Do("click Canvas/UIMenu/Panel/GP_Panel/GP_Login");
            Do("wait 1");
            Do("click Canvas/UIMenu/Panel/BTN_Resume");
            Do("wait 1");
        }

        // Another device's save after a minute of play, and the same game saved there after an hour more of play.
        static byte[][] OtherDevicesSaves()
        {
            PlayNewGame(60);
            Do("quit");
            var save = File.ReadAllBytes(SavePath);
            // The second save is the same game with an hour more play time: the longer game of the
            // cloud tests.
            Game.PlayTime += TimeSpan.FromHours(1);
            Game.Persistence.SaveGame(Game, false);
            return new[] { save, File.ReadAllBytes(SavePath) };
        }

        static void WriteCloudSave(byte[] save)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CloudPath));
            File.WriteAllBytes(CloudPath, save);
        }

        [Fact]
        public void QuitSavesAndANewStartLoadsEverything()
        {
            PlayNewGame(3);

            // Later progress, set through the game's own methods: 50 fusions fill the artillery bar, towers on the
            // other stages, the black hole at level 2, shop counts, a golden type, an upgrade, a timed bonus, a task
            // and a claimed mission.
            Game.GameStats.TotalMerges = Game.ArtilleryBar.MergePerBonus;
            // Setting the total to MergePerBonus fills the bar, and a second of play makes its
            // button tappable.
            Do("wait 1");
            Assert.True(Game.ArtilleryBar.BTN_Invoke.interactable);
            Do("click Canvas/Tutorial/Dialog");
            Do("wait 1");
            Do("click Canvas/UIGame/ArtilleryBar/BTN_Invoke");
            Do("wait 1");
            Assert.False(Game.ArtilleryBar.BTN_Invoke.interactable);
            var stages = Game.Stages;
            Game.SpawnTower(stages[1].TowerTypes[0], false);
            Game.SpawnTower(stages[2].TowerTypes[0], false);
            Game.SpawnTower(stages[3].TowerTypes[0], false);
            Game.SpawnTower(stages[3].TowerTypes[0], false);
            var laser = stages[0].TowerTypes[0];
            Game.GameStats.NotifyTowerPurchase(laser, "coin");
            // This is a level-0 merge, so the type's MergeCount is 1 after the load.
            Game.GameStats.NotifyMerge(laser, 0);
            laser.GoldenState = TowerType.GoldenStates.Enabled;
            Game.Purchases.NotifyPurchase(Item("Away1"), "bio");
            Game.Purchases.NotifyPurchase(Item("Overdrive"), "coin");
            Game.ReviewTask.CompleteCount = 1;
            var mission = Game.CommandHub.TabMissions.Items[0];
            mission.ClaimCount = 1;
            Do("wait 1");

            var coins = Game.Coins;
            var biomass = Game.BioMass;
            var metas = stages.Select(s => s.GetMeta(new StageMeta())).ToArray();
            var types = metas.Select(m => m.Towers.Select(FileId).ToArray()).ToArray();
            Assert.Equal(4, types.Sum(m => m.Count(t => t != null)));
            GameRun.Restart();

            // both copies of the save are the same
            var save = File.ReadAllBytes(SavePath);
            Assert.Equal(save, Convert.FromBase64String(PlayerPrefs.GetString(Persistence.GameSaveKey)));

            stages = Game.Stages;
            Assert.Equal(coins, Game.Coins);
            // Biomass can only grow over the restart, by at most 60 s of income; the −1 allows for
            // rounding.
            Assert.InRange(Game.BioMass, biomass - 1, biomass + 60 * Game.EstimateAverageBaseIncome() * Game.ProductionFactor);
            for (var s = 0; s < stages.Length; s++)
                Assert.Equal(types[s], stages[s].GetMeta(new StageMeta()).Towers.Select(FileId));
            // a laser turret goes on firing in the phase it had (planned turrets plan anew, the black hole has none)
            var laserMeta = stages[0].TowerSlots[4].GetMeta();
            Assert.Equal(metas[0].Towers[4].Offset, laserMeta.Offset, 0.1f);
            Assert.Equal(2, ((StageBlackHole)stages[3]).Level);

            laser = stages[0].TowerTypes[0];
            Assert.Equal(1, laser.BuyCountCoin);
            Assert.Equal(1, laser.MergeCount);
            Assert.Equal(TowerType.GoldenStates.Enabled, laser.GoldenState);
            Assert.Equal(4 * 60 * 60, Game.GameStats.MaxCollectionTime);
            Assert.Equal(2f, Game.Purchases.GetProductionFactor());
            // The timed bonus ends between 55 minutes and an hour from now, having been bought
            // seconds ago.
            Assert.InRange(Game.Purchases.GetNextProductionFactorTimeout(), DateTime.Now.AddMinutes(55), DateTime.Now.AddHours(1));
            Assert.Equal(1, Game.ReviewTask.CompleteCount);
            Assert.Equal(1, Game.CommandHub.TabMissions.Items[0].ClaimCount);
            Do("wait 1");
            // Used once, the artillery bar stays spent after the load.
            Assert.False(Game.ArtilleryBar.BTN_Invoke.interactable);
            // the tutorial goes on from the step it had reached (a new game hides the tower shop's button)
            Assert.Contains("Button Canvas/UIGame/BTN_Store", Shown());
        }

        [Fact]
        public void PauseSavesAndSoDoesEveryTwoMinutesOfPlay()
        {
            PlayNewGame(5);

            Do("pause");
            // Compared as float, so small differences drop out.
            Assert.Equal((float)Game.BioMass, (float)Meta(File.ReadAllBytes(SavePath)).Biomass);
            Assert.True(Game.BioMass > 1000);
            Do("resume");

            // within two minutes of a save no other is written
            var savedAt = Game.Persistence.LastSaveTime;
            Do("wait 5");
            Assert.Equal(savedAt, Game.Persistence.LastSaveTime);
            // Play went on since that save, so the file no longer matches.
            Assert.NotEqual((float)Game.BioMass, (float)Meta(File.ReadAllBytes(SavePath)).Biomass);

            // two minutes pass on the clock
            Game.Persistence.LastSaveTime -= TimeSpan.FromSeconds(121);
            // The save time is now 121 s back, just past two minutes, so this frame saves.
            Do("wait 0.1");
            Assert.Equal((float)Game.BioMass, (float)Meta(File.ReadAllBytes(SavePath)).Biomass);
            // The autosave rewrites the PlayerPrefs copy too.
            Assert.Equal(File.ReadAllBytes(SavePath), Convert.FromBase64String(PlayerPrefs.GetString(Persistence.GameSaveKey)));
        }

        [Fact]
        public void HoursAwayCreditTheCappedIncomeOfEveryStageAndShowIt()
        {
            PlayNewGame(1);
            // a player past the tutorial's pod upgrade who has fused up to level 2 and has a turret on the moon
            // (set through the game's own methods)
            var stages = Game.Stages;
            Game.Purchases.NotifyPurchase(Item("DropPods1"), "bio");
            Game.SpawnTower(stages[0].TowerTypes[2], false);
            Game.GameStats.NotifyMerge(stages[0].TowerTypes[2], 2);
            Game.SpawnTower(stages[1].TowerTypes[0], false);
            Do("wait 1");

            ComeBackAfter(TimeSpan.FromHours(3));

            var before = Meta(File.ReadAllBytes(SavePath)).Biomass;
            // This is the per-second income of every tower on every stage, scaled by the
            // production factor.
            var perSecond = Game.StageMetas.Where(m => m.Towers != null).SelectMany(m => m.Towers)
                .Where(t => t).Sum(t => t.Type.EstimateAverageIncome()) * Game.ProductionFactor;
            // The check allows 10 s below and 30 s above the cap's 7200 s, for the ticks around
            // the restart.
            var credited = Game.BioMass - before;
            // two hours (GameStats.MaxCollectionTime), not three
            Assert.InRange(credited, 7190 * perSecond, 7230 * perSecond);
            Assert.True(Game.DLG_Collection.IsShowing);
            // The dialog shows the credited sum as StringifyCost formats it.
            Assert.Contains("TXT_Income \"+" + UIGame.StringifyCost((float)credited) + "\"", Shown());
            Do("wait 1");
            Do("click Canvas/DLG_Collection/Box/BTN_OK");
            Do("wait 1");
            Assert.False(Game.DLG_Collection.IsShowing);
        }

        [Fact]
        public void BelowLevelTwoOrUnderAMinuteAwayTheIncomeComesWithoutADialogEvenBeforePodDropsAreBought()
        {
            PlayNewGame(1);
            Assert.False(Game.Stages[0].BoxDropper.AllowDrop);

            // the laser earns 10 biomass every 2 s (plus a tick of live play)
            ComeBackAfter(TimeSpan.FromMinutes(2));
            Do("wait 1");
            // 120 s at 5 a second is 600; the extra second of live play and some slack give the
            // 640.
            Assert.InRange(Game.BioMass - Meta(File.ReadAllBytes(SavePath)).Biomass, 600, 640);
            Assert.False(Game.DLG_Collection.IsShowing);

            Game.GameStats.NotifyMerge(null, 2); // a player who has fused up to level 2
            ComeBackAfter(TimeSpan.FromSeconds(30));
            Do("wait 1");
            // 30 s at 5 a second is 150; at level 2, an absence this short still shows no dialog.
            Assert.InRange(Game.BioMass - Meta(File.ReadAllBytes(SavePath)).Biomass, 150, 170);
            Assert.False(Game.DLG_Collection.IsShowing);
            Assert.False(Game.DLG_NoCollection.IsShowing);
        }

        [Fact]
        public void NothingEarnedShowsTheNoCollectionDialogAndEachNewDayGivesTheDailyCoins()
        {
            GameRun.StartNew();
            Do("wait 3");
            // a player who has fused up to level 2 and bought the coin subsidy, then reset the game (what the menu's
            // button does; the tutorial's speech covers it now)
            Game.GameStats.NotifyMerge(null, 2);
            Game.Purchases.NotifyPurchase(Item("DailyCoins"), "coin");
            Game.FactoryResetGame();
            Do("wait 1");
            var coins = Game.Coins;

            ComeBackAfter(TimeSpan.FromDays(2));

            // After the reset the board is empty, so two days away earn nothing and biomass stays
            // 1000.
            Assert.Equal(1000, Game.BioMass);
            Assert.True(Game.DLG_NoCollection.IsShowing);
            // two coins a day (over New Year the game gives none: it counts days of the year, SLIPS 5.2)
            Assert.Equal(coins + (DateTime.Now.DayOfYear > 2 ? 4 : 0), Game.Coins);
        }

        [Fact]
        public void ACorruptSaveIsReportedAndANewGameGoesOn()
        {
            PlayNewGame(2);
            Do("quit");
            var save = File.ReadAllBytes(SavePath);
            // A save cut to half its bytes.
            WriteLocalSave(save.Take(save.Length / 2).ToArray());

            GameRun.Restart();
            Do("wait 1");
            Assert.Contains("save file is corrupt", Shown());
            Do("click Canvas/DLG_MessageBox/Box/BTN_OK");
            Do("wait 20");
            Assert.Equal(1000, Game.BioMass);
            Assert.IsType<TowerBox>(Game.Stages[0].TowerSlots[4].Tower);
            Do("click Game/Earth/World/Slot4");
            Do("wait 5");
            Assert.True(Game.BioMass > 1000);
        }

        [Fact]
        public void ASaveFromANewerVersionIsNotLoadedNorOverwrittenUntilThePlayerAgrees()
        {
            PlayNewGame(2);
            Do("quit");
            // the same save as a newer version of the game would write it
            var save = File.ReadAllBytes(SavePath);
            using (var stream = new MemoryStream(save))
                new SerialWriter(stream).SerializeInline(Persistence.SerialVersion + 1);
            WriteLocalSave(save);

            GameRun.Restart();
            Do("wait 1");
            Assert.Contains("newer version", Shown());
            Assert.Equal(1000, Game.BioMass);
            Assert.IsNotType<TowerLaser>(Game.Stages[0].TowerSlots[4].Tower);
            // cancelled: local saving stays off, the newer save stays
            Do("click Canvas/DLG_LocalDisabled/Box/BTN_Cancel");
            GameRun.Restart();
            // After the cancel and a restart, the file is still the newer save, byte for byte.
            Assert.Equal(save, File.ReadAllBytes(SavePath));

            // agreed: the game saves over it
            Do("wait 1");
            // The newer save still stands, so the dialog showed again at this start.
            Do("click Canvas/DLG_LocalDisabled/Box/BTN_OK");
            GameRun.Restart();
            int version;
            Game.Persistence.GetGameMeta(File.ReadAllBytes(SavePath), out version);
            Assert.Equal(Persistence.SerialVersion, version);
        }

        [Fact]
        public void TheCloudSaveButtonWeighsTheCloudSaveAgainstTheGameInPlay()
        {
            var other = OtherDevicesSaves()[0];
            StartSignedIn();
            Assert.Contains("Button Canvas/UIGame/BTN_CloudSave", Shown());
            // meanwhile the other device has saved to the same account's cloud
            WriteCloudSave(other);

            var biomass = Game.BioMass;
            Do("click Canvas/UIGame/BTN_CloudSave");
            Do("wait 1");
            var screen = Shown();
            var localStats = screen.Split('\n').Single(l => l.Contains("LocalStats")).Split('"')[1];
            // The screen shows the line break escaped, so "30 Coins\n" is 10 characters and
            // Substring(10) leaves the biomass.
            Assert.StartsWith("30 Coins\\n", localStats);
            // The value lies between the biomass before the tap and now, since play runs on while
            // the dialog opens.
            Assert.InRange(float.Parse(localStats.Substring(10).Replace(" Biomass", "")), biomass, Game.BioMass);
            // The cloud biomass is shown as a whole number, through a cast to long.
            Assert.Contains("CloudStats \"30 Coins\\n" + UIGame.StringifyCost((long)Meta(other).Biomass) + " Biomass\"", screen);

            // Cancel: cloud saving stays off and the button shows again
            Do("click Canvas/DLG_CloudConflict/Box/BTN_Cancel");
            Do("wait 1");
            Assert.False(Game.Persistence.EnableCloudSave);
            Assert.Contains("Button Canvas/UIGame/BTN_CloudSave", Shown());
            Assert.Equal(other, File.ReadAllBytes(CloudPath));

            // Local: the game in play goes to the cloud
            Do("click Canvas/UIGame/BTN_CloudSave");
            Do("wait 1");
            Do("click Canvas/DLG_CloudConflict/Box/BTN_Local");
            Do("wait 1");
            Assert.True(Game.Persistence.EnableCloudSave);
            // Once cloud saving is on, the button is gone.
            Assert.DoesNotContain("BTN_CloudSave", Shown());
            Assert.InRange(Meta(File.ReadAllBytes(CloudPath)).Biomass, biomass, Game.BioMass);
            // Local won even though the other device's game had more biomass.
            Assert.True(Game.BioMass < Meta(other).Biomass);
        }

        [Fact]
        public void TheCloudChoiceLoadsItAndLaterSavesAndReturnsGoThroughTheCloud()
        {
            var other = OtherDevicesSaves();
            StartSignedIn();
            WriteCloudSave(other[0]);
            Do("click Canvas/UIGame/BTN_CloudSave");
            Do("wait 1");
            Do("click Canvas/DLG_CloudConflict/Box/BTN_Cloud");
            Do("wait 1");
            Assert.IsType<TowerLaser>(Game.Stages[0].TowerSlots[4].Tower);
            // At least the cloud's biomass, since play runs on after the load.
            Assert.True(Game.BioMass >= Meta(other[0]).Biomass);
            Assert.True(Game.Persistence.EnableCloudSave);

            // ten minutes of play pass on the clock: the next autosave also goes to the cloud
            Game.Persistence.LastSaveTime -= TimeSpan.FromMinutes(10);
            Game.Persistence.LastCloudSaveTime -= TimeSpan.FromMinutes(10);
            // Both times went back ten minutes, so this autosave writes both the file and the
            // cloud save.
            Do("wait 1");
            Assert.Equal(File.ReadAllBytes(SavePath), File.ReadAllBytes(CloudPath));

            // the player leaves for ten minutes, while the other device saves its longer game to the cloud
            Do("pause");
            WriteCloudSave(other[1]);
            // Eleven minutes pass, so the last save is over ten minutes old at resume.
            AwayWhilePaused(TimeSpan.FromMinutes(11));
            Do("resume");
            Do("wait 1");
            // the game was saved ten minutes ago, so the player is asked; Cloud loads the longer game
            Assert.True(Game.Persistence.DLG_CloudConflict.IsShowing);
            Do("click Canvas/DLG_CloudConflict/Box/BTN_Cloud");
            Do("wait 1");
            // Over an hour of play time shows that other[1], the longer game, was loaded.
            Assert.True(Game.PlayTime > TimeSpan.FromHours(1));
        }

        // Local in the conflict that sign-in opens puts the game in play in the cloud, so the next start keeps it.
        [Fact]
        public void LocalInTheConflictAtSignInKeepsTheGameInPlayAfterARestart()
        {
            var other = OtherDevicesSaves()[1];
            PlayNewGame(1);
            WriteCloudSave(other);
            Game.Persistence.LastSaveTime -= TimeSpan.FromMinutes(1); // the player has played on since the last save
            Do("click Canvas/UIGame/BTN_Menu");
            Do("wait 1");
            Do("click Canvas/UIMenu/Panel/GP_Panel/GP_Login");
            Do("wait 1");
            // Sign-in finds the other device's game in the cloud and asks; Local keeps this one.
            Do("click Canvas/DLG_CloudConflict/Box/BTN_Local");
            Do("wait 1");
            Do("click Canvas/UIMenu/Panel/BTN_Resume");
            Do("wait 30");

            GameRun.Restart();
            Do("wait 1");
            // Under an hour of play shows that the start kept this game rather than the longer one
            // in the cloud.
            Assert.True(Game.PlayTime < TimeSpan.FromHours(1));
            Assert.True(Game.Persistence.EnableCloudSave);
        }

        [Fact]
        public void WithNoCloudSaveTheButtonSavesThereAndASignedInStartLoadsALongerGameFromIt()
        {
            var other = OtherDevicesSaves()[1];
            StartSignedIn();
            Do("click Canvas/UIGame/BTN_CloudSave");
            Do("wait 1");
            Assert.True(Game.Persistence.EnableCloudSave);
            Assert.DoesNotContain("BTN_CloudSave", Shown());
            Assert.Equal(File.ReadAllBytes(SavePath), File.ReadAllBytes(CloudPath));
            Do("quit");
            WriteCloudSave(other);

            GameRun.Restart();
            Do("wait 1");
            // The signed-in start loaded the longer cloud game.
            Assert.True(Game.PlayTime > TimeSpan.FromHours(1));
            Assert.True(Game.Persistence.EnableCloudSave);
        }
    }
}
