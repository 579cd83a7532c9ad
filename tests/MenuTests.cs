/*
 * Drives the menus through typed commands, on a new game in a data folder of its own for every
 * test: clicks by hierarchy path, Escape presses, slider sets and waits of game time. The tests
 * then check the active page, the game's state and the lines the game prints for analytics,
 * notifications, sign-in and opened URLs, which Printed captures. Helpers such as OpenSettings and
 * PlayToTowerShop replay the player's steps in the order the game needs them. GameRun.Restart
 * reopens the same folder to test what is kept between starts.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TurretFusion.Tests
{
    // The back key, the main menu, its settings, Google Play sign-in and the phone's notifications.
    public class MenuTests
    {
        /// <summary>
        /// Hierarchy paths for the click and set commands: the menu page's panel, and the settings
        /// panel inside the menu.
        /// </summary>
        const string Menu = "Canvas/UIMenu/Panel/";
        const string Panel = "Canvas/UIMenu/Settings/Panel/";

        /// <summary>
        /// Looked up on each use, so it finds the GUI of the new start after GameRun.Restart.
        /// </summary>
        static GUIManagerTE Gui
        {
            get { return UnityEngine.Object.FindObjectOfType<GUIManagerTE>(); }
        }

        static UIMenu MenuPage
        {
            get { return Gui.Menu; }
        }

        static Settings Settings
        {
            get { return Scene.Instance.Settings; }
        }

        // What the game prints (Debug.Log) while the action runs.
        static string Printed(Action action)
        {
            // Debug.Log writes to the console here, so swapping Console.Out catches it; the
            // finally puts the old writer back even when a command's assert throws.
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Runs the commands in order through GameRun.Do, which fails the test on any answer
        /// containing "error".
        /// </summary>
        static string Printed(params string[] commands)
        {
            return Printed(() =>
            {
                foreach (var command in commands)
                    GameRun.Do(command);
            });
        }

        static void OpenMenu()
        {
            GameRun.Do("click Canvas/UIGame/BTN_Menu");
            GameRun.Do("wait 1");
        }

        static void OpenSettings()
        {
            // The settings are a panel inside the menu page, so the menu opens first.
            OpenMenu();
            GameRun.Do("click " + Menu + "BTN_Settings");
            GameRun.Do("wait 1");
        }

        static void BackToGame()
        {
            // Two presses: the first closes the settings panel and the second closes the menu, as
            // the back-key test checks step by step; so this fits only right after OpenSettings.
            GameRun.Do("key Escape");
            GameRun.Do("key Escape");
            GameRun.Do("wait 1");
            Assert.IsType<UIGame>(Gui.Active);
        }

        // A speech of the tutorial lies over the bottom of the screen; the player taps it away.
        static void EndSpeech()
        {
            // Clicks only when a speech shows, so it can be called either way; the half second of
            // game time follows in both cases.
            if (GameRun.Game.Tutorial.Dialog.IsActive)
                GameRun.Do("click Canvas/Tutorial/Dialog");
            GameRun.Do("wait 0.5");
        }

        static string LoginText
        {
            get { return MenuPage.GP_LoginTxt.text; }
        }

        // The tutorial's first pod opened and the tower shop open, as a new player gets there.
        static void PlayToTowerShop()
        {
            // The steps of a new player: 20 s for the first pod to land in slot 4, a tap to open
            // it, 10 s, the speech tapped away, 3 s more, then the store button.
            GameRun.Do("wait 20");
            GameRun.Do("click Game/Earth/World/Slot4");
            GameRun.Do("wait 10");
            EndSpeech();
            GameRun.Do("wait 3");
            GameRun.Do("click Canvas/UIGame/BTN_Store");
            GameRun.Do("wait 1");
        }

        // True when a slam's shake (CameraGame.Shake from TowerSlot.NotifySlam) starts while the game runs that long.
        static bool SlamShakeWithin(float seconds)
        {
            var camera = GameRun.Game.Stages[0].Camera;
            // Looks before each step of 0.05 s, so a shake already running counts; over 12 s that
            // is about 240 looks before it returns false.
            for (float t = 0; t < seconds; t += 0.05f)
            {
                if (camera.Shakes.Any(s => s.Duration == 0.1f && s.Intensity == 0.05f))
                    return true;
                GameRun.Do("wait 0.05");
            }
            return false;
        }

        [Fact]
        public void BackKeyClosesTheDialogThenTheTabThenOpensTheMenuWhoseBackClosesSettingsFirst()
        {
            // Escape backs out one level per press: the coin dialog closes with the coins at 30
            // and the shop still open, then the shop gives way to the game page, then the menu
            // opens, then only the settings panel closes, and last the menu closes back to the
            // game.
            GameRun.StartNew();
            PlayToTowerShop();
            Assert.IsType<UISTowers>(Gui.Active);
            GameRun.Do("click Canvas/TowerShop/List/Row(Clone)/BTN_BuyCoin");
            var dialog = GameRun.Game.DLG_CoinPurchase;
            Assert.True(dialog.IsShowing);

            GameRun.Do("key Escape");
            Assert.False(dialog.IsShowing);
            Assert.IsType<UISTowers>(Gui.Active);
            Assert.Equal(30, GameRun.Game.Coins);

            GameRun.Do("key Escape");
            GameRun.Do("wait 1");
            Assert.IsType<UIGame>(Gui.Active);

            GameRun.Do("key Escape");
            GameRun.Do("wait 1");
            Assert.Same(MenuPage, Gui.Active);
            GameRun.Do("click " + Menu + "BTN_Settings");
            Assert.True(MenuPage.SettingsUI.isActiveAndEnabled);

            GameRun.Do("key Escape");
            Assert.False(MenuPage.SettingsUI.gameObject.activeSelf);
            Assert.Same(MenuPage, Gui.Active);

            GameRun.Do("key Escape");
            GameRun.Do("wait 1");
            Assert.IsType<UIGame>(Gui.Active);
            Assert.False(MenuPage.gameObject.activeSelf);
        }

        [Fact]
        public void BackJustAfterTheMenuOpensTriesToMinimiseAndHereGoesBackToTheGame()
        {
            // Two seconds in, Escape opens the menu; a second Escape at once prints the minimise
            // attempt, yet the game page comes back and no quit is requested, unlike BTN_Minimise
            // in the quit test.
            GameRun.StartNew();
            GameRun.Do("wait 2");
            GameRun.Do("key Escape");
            Assert.Same(MenuPage, Gui.Active);

            var printed = Printed("key Escape", "wait 1");
            Assert.Contains("Attempting minimise", printed);
            Assert.IsType<UIGame>(Gui.Active);
            Assert.False(Engine.QuitRequested);
        }

        [Fact]
        public void VolumeSlidersSetTheMixerAndANewStartShowsTheSameValues()
        {
            GameRun.StartNew();
            OpenSettings();
            // nothing kept yet: the sliders read the mixer's own levels (0 dB, full)
            Assert.Equal(1f, MenuPage.SettingsUI.SLD_MusicVolume.value);

            // Both levels fit dB = -80 × (1 − value)³: 0.25 gives -80 × 0.421875 = -33.75, 0.5
            // gives -80 × 0.125 = -10, and 1 gives 0.
            GameRun.Do("set " + Panel + "SLD_MusicVolume 0.25");
            GameRun.Do("set " + Panel + "SLD_SoundVolume 0.5");
            float music, sound;
            Assert.True(Settings.MasterMixer.GetFloat("musicVol", out music));
            Assert.True(Settings.MasterMixer.GetFloat("soundVol", out sound));
            Assert.Equal(-80f * 0.75f * 0.75f * 0.75f, music, 3);
            Assert.Equal(-10f, sound, 3);

            // After a restart the mixer already holds -33.75 before the settings open, and the
            // sliders turn the decibels back into 0.25 and 0.5.
            GameRun.Restart();
            GameRun.Do("wait 1");
            Assert.True(Settings.MasterMixer.GetFloat("musicVol", out music));
            Assert.Equal(-33.75f, music, 3);
            OpenSettings();
            Assert.Equal(0.25f, MenuPage.SettingsUI.SLD_MusicVolume.value, 4);
            Assert.Equal(0.5f, MenuPage.SettingsUI.SLD_SoundVolume.value, 4);
        }

        [Fact]
        public void ScreenShakeToggleTurnsTheSlamShakeOffAndOn()
        {
            GameRun.StartNew();
            OpenSettings();
            GameRun.Do("click " + Panel + "TGL_ScreenShake");
            Assert.False(Settings.GetScreenShake());
            BackToGame();

            // the tutorial's first pod lands with a slam
            Assert.False(SlamShakeWithin(12));
            // The box in slot 4 shows the pod came down within those 12 s, so the false above
            // means its slam shook nothing.
            Assert.IsType<TowerBox>(GameRun.Game.Stages[0].TowerSlots[4].Tower);

            OpenSettings();
            GameRun.Do("click " + Panel + "TGL_ScreenShake");
            Assert.True(Settings.GetScreenShake());
            BackToGame();
            // With the shake on again: tap slot 4, wait 2 s, then drag slot 4 onto slot 5; that
            // slam must start a shake within 1 s.
            GameRun.Do("click Game/Earth/World/Slot4");
            GameRun.Do("wait 2");
            GameRun.Do("drag Game/Earth/World/Slot4 Game/Earth/World/Slot5");
            Assert.True(SlamShakeWithin(1));
        }

        [Fact]
        public void NotificationsToggleAsksForPermissionOnlyWhenTurnedOn()
        {
            GameRun.StartNew();
            GameRun.Do("wait 1");
            // Opening the settings reads the toggle without asking for permission; only turning it
            // on asks, and turning it off sends the setting analytics event with value False.
            var opening = Printed(OpenSettings);
            Assert.DoesNotContain("Notifications: permission", opening);
            Assert.True(MenuPage.SettingsUI.TGL_BannerNotif.isOn);

            var off = Printed("click " + Panel + "TGL_BannerNotif");
            Assert.DoesNotContain("Notifications: permission", off);
            Assert.Contains("Analytics: setting {type=notificationa, value=False}", off);
            Assert.False(Settings.GetNotifications());

            var on = Printed("click " + Panel + "TGL_BannerNotif");
            Assert.Contains("Notifications: permission", on);
            Assert.True(Settings.GetNotifications());
        }

        [Fact]
        public void BannerToggleShowsTheBannerAndWhileItShowsProductionIsAFifthHigher()
        {
            GameRun.StartNew();
            GameRun.Do("wait 1");
            var game = GameRun.Game;
            // One fixed time for all three readings, so only the banner can change the factor: 1.2
            // times plain while it shows, and plain again once it is hidden.
            var now = DateTime.Now;
            float plain = game.GetProductionFactor(now);
            Assert.False(Scene.Instance.Advertisements.BannerVisible);

            OpenSettings();
            GameRun.Do("click " + Panel + "TGL_BannerAds");
            GameRun.Do("wait 1");
            Assert.True(Scene.Instance.Advertisements.BannerVisible);
            Assert.Equal(plain * 1.2f, game.GetProductionFactor(now), 4);

            GameRun.Do("click " + Panel + "TGL_BannerAds");
            GameRun.Do("wait 1");
            Assert.False(Scene.Instance.Advertisements.BannerVisible);
            Assert.Equal(plain, game.GetProductionFactor(now), 4);
        }

        [Fact]
        public void SignInShowsThePlayersNameAndIsRememberedUntilSignOut()
        {
            GameRun.StartNew();
            OpenMenu();
            Assert.Equal("Login", LoginText);
            Assert.False(MenuPage.GP_Username.gameObject.activeSelf);

            // Signing in takes game time: the label reads Loading at once, and Log out, with a
            // non-empty name shown, after a second.
            GameRun.Do("click " + Menu + "GP_Panel/GP_Login");
            Assert.Equal("Loading", LoginText);
            GameRun.Do("wait 1");
            Assert.Equal("Log out", LoginText);
            Assert.True(MenuPage.GP_Username.gameObject.activeSelf);
            var name = MenuPage.GP_Username.text;
            Assert.NotEqual("", name);

            // a new start signs in silently
            GameRun.Restart();
            GameRun.Do("wait 1");
            OpenMenu();
            Assert.Equal("Log out", LoginText);
            Assert.Equal(name, MenuPage.GP_Username.text);

            // A tap while signed in signs out at once, with no wait, and the next start stays
            // signed out.
            GameRun.Do("click " + Menu + "GP_Panel/GP_Login");
            Assert.Equal("Login", LoginText);
            Assert.False(MenuPage.GP_Username.gameObject.activeSelf);
            GameRun.Restart();
            GameRun.Do("wait 1");
            OpenMenu();
            Assert.Equal("Login", LoginText);
        }

        [Fact]
        public void LoginTappedWhileTheSilentSignInRunsSignsInWhenThatFails()
        {
            GameRun.StartNew();
            // Escape opens the menu at once, before the start's silent attempt is over.
            GameRun.Do("key Escape");
            GameRun.Do("wait 0.3");
            // the silent attempt of the start takes 0.5 s
            Assert.True(GPGames.Instance.IsLoggingIn);
            GameRun.Do("click " + Menu + "GP_Panel/GP_Login");
            Assert.Equal("Loading", LoginText);

            // Within 2 s the silent attempt fails and the tapped sign-in succeeds after it; both
            // lines appear and the label ends at Log out.
            var printed = Printed("wait 2");
            Assert.Contains("PlayGames: silent sign-in failed", printed);
            Assert.Contains("PlayGames: sign-in succeeded", printed);
            Assert.Equal("Log out", LoginText);
        }

        [Fact]
        public void AchievementsAndCloudSavesSignInFirstWhenSignedOut()
        {
            GameRun.StartNew();
            OpenMenu();
            // Signed out, the achievements button signs in first and then lists 0 unlocked, and
            // the label changes to Log out.
            var achievements = Printed("click " + Menu + "GP_Panel/BTN_Achievements", "wait 1");
            Assert.Contains("PlayGames: sign-in succeeded", achievements);
            Assert.Contains("PlayGames: achievements unlocked (0)", achievements);
            Assert.Equal("Log out", LoginText);

            // Cloud saves write a save file under persistentDataPath/playgames/saves and turn on
            // Persistence.EnableCloudSave.
            var cloud = Printed("click " + Menu + "GP_Panel/BTN_CloudSaves", "wait 1");
            Assert.Contains("PlayGames: saved game 'TurretFusion' written", cloud);
            Assert.True(GameRun.Game.Persistence.EnableCloudSave);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "playgames", "saves", "TurretFusion.sav")));
        }

        [Fact]
        public void SocialButtonsOpenTheirPagesAndTheMenuReviewCountsForTheReviewTask()
        {
            GameRun.StartNew();
            OpenMenu();
            var review = MenuPage.ReviewTask;
            int reviews = review.CompleteCount;

            // Five buttons, each printing one OpenURL line in click order, so urls[0] belongs to
            // more games and urls[1] to the review; the last three also send url analytics with
            // source menu.
            var printed = Printed("click " + Menu + "BTN_MoreGames", "click " + Menu + "BTN_Review",
                "click " + Menu + "BTN_Facebook", "click " + Menu + "BTN_Twitter", "click " + Menu + "BTN_AlveLin");

            var urls = printed.Split('\n').Where(l => l.StartsWith("OpenURL: ")).ToArray();
            Assert.Equal(5, urls.Length);
            Assert.Contains(((TURL)MenuPage.MoreGamesTask).GetURL(), urls[0]);
            Assert.Contains(((TURL)review).GetURL(), urls[1]);
            Assert.Contains("OpenURL: https://www.facebook.com/examplestudio", printed);
            Assert.Contains("Analytics: url {type=facebook, source=menu}", printed);
            Assert.Contains("Analytics: url {type=twitter, source=menu}", printed);
            Assert.Contains("Analytics: url {type=sjs, source=menu}", printed);
            // The review task's count rises by exactly one over the five clicks.
            Assert.Equal(reviews + 1, review.CompleteCount);
        }

        [Fact]
        public void FactoryResetEmptiesTheBoardGivesBiomassAndCoinsAndStartsTheTutorialOver()
        {
            GameRun.StartNew();
            PlayToTowerShop();
            // Buying one tower with biomass leaves two towers on the stage: the opened pod's tower
            // and the bought one.
            GameRun.Do("click Canvas/TowerShop/List/Row(Clone)/BTN_BuyBio");
            var game = GameRun.Game;
            var laser = game.Shop.AllTowerTypes[0];
            Assert.Equal(1, laser.BuyCountBio);
            Assert.Equal(2, game.Stages[0].Towers.Count);
            GameRun.Do("key Escape");
            OpenMenu();
            EndSpeech();

            // The reset takes effect on the click: no towers, 1000 biomass, 60 coins, buy counts
            // back to 0, and one restart in the stats.
            GameRun.Do("click " + Menu + "BTN_FactoryReset");
            Assert.Empty(game.Stages[0].Towers);
            Assert.Equal(1000, game.BioMass);
            Assert.Equal(60, game.Coins);
            Assert.Equal(0, laser.BuyCountBio);
            Assert.Equal(1, game.GameStats.RestartCount);

            // Resuming starts the tutorial again: its store button hidden and its welcome speech
            // on screen, read through the screen command.
            GameRun.Do("click " + Menu + "BTN_Resume");
            GameRun.Do("wait 1");
            Assert.False(game.Tutorial.StoreButton.gameObject.activeSelf);
            Assert.Contains("Welcome to the front line", GameRun.Do("screen"));
        }

        [Fact]
        public void MinimiseOrQuitAndQuitEndTheGameSavingFirst()
        {
            GameRun.StartNew();
            GameRun.Do("wait 20");
            GameRun.Do("click Game/Earth/World/Slot4");
            GameRun.Do("wait 5");
            OpenMenu();
            EndSpeech();
            // BTN_Minimise prints the minimise attempt and, unlike the early back press, asks the
            // engine to quit.
            var printed = Printed("click " + Menu + "BTN_Minimise");
            Assert.Contains("Attempting minimise", printed);
            Assert.True(Engine.QuitRequested);
            // The biomass must already be above 1000 here, so the reload below checks a value
            // earned in play.
            var biomass = GameRun.Game.BioMass;
            Assert.True(biomass > 1000);

            // The restart brings back the biomass to whole-number precision and the laser in slot
            // 4, so the game was saved before quitting.
            GameRun.Restart();
            Assert.Equal(biomass, GameRun.Game.BioMass, 0);
            Assert.IsType<TowerLaser>(GameRun.Game.Stages[0].TowerSlots[4].Tower);
            OpenMenu();
            EndSpeech();
            GameRun.Do("click " + Menu + "BTN_Quit");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void LeavingTheGameSchedulesTheNotificationsAndComingBackClearsThem()
        {
            GameRun.StartNew();
            GameRun.Do("wait 1");
            var stats = GameRun.Game.GameStats;

            // Pausing schedules four notifications: #0 with "Capacity full!" after
            // MaxCollectionTime seconds, then #1, #2 and #3 at 46, 92 and 236 hours; resuming
            // cancels all four.
            var paused = Printed("pause");
            var scheduled = paused.Split('\n').Where(l => l.StartsWith("Notifications: scheduled")).ToArray();
            Assert.Equal(4, scheduled.Length);
            Assert.Contains("#0 in " + TimeSpan.FromSeconds(stats.MaxCollectionTime) + " ", scheduled[0]);
            Assert.Contains("Capacity full!", scheduled[0]);
            Assert.Contains("#1 in " + TimeSpan.FromHours(46) + " ", scheduled[1]);
            Assert.Contains("#2 in " + TimeSpan.FromHours(92) + " ", scheduled[2]);
            Assert.Contains("#3 in " + TimeSpan.FromHours(236) + " ", scheduled[3]);
            Assert.Contains("Notifications: cleared, 4 cancelled", Printed("resume"));

            // with daily coins bought (as the dailycoins= upgrade sets it), the 46-hour one tells of them
            stats.DailyCoins = 2;
            GameRun.Do("wait 1");
            // The 46-hour notice now carries the daily coins text; Single also proves that only
            // one line has that delay.
            var daily = Printed("pause").Split('\n').Single(l => l.Contains("#1 in " + TimeSpan.FromHours(46) + " "));
            Assert.Contains("\"Collect your daily coins.\"", daily);
        }

        [Fact]
        public void WithNotificationsOffLeavingSchedulesNothing()
        {
            GameRun.StartNew();
            OpenSettings();
            GameRun.Do("click " + Panel + "TGL_BannerNotif");
            BackToGame();

            // With notifications off, pausing schedules nothing, and resuming still reports a
            // clear, with 0 cancelled.
            var printed = Printed("pause", "resume");
            Assert.DoesNotContain("Notifications: scheduled", printed);
            Assert.Contains("Notifications: cleared, 0 cancelled", printed);
        }
    }
}
