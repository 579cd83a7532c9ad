/*
 * These tests cover the in-app shop, promo codes, restore, rewarded ads, the offer tasks and the
 * secret codes typed with stage buttons. Each test starts a new game with StartPastTutorial and
 * opens a tab. It finds buttons the way a player would, by the text ButtonShowing reads from the
 * "screen" output, and checks the game's counters, the dialog texts and, through Printed, what the
 * game writes to the console. StartWithAdOnUpgrade retries new games until the randomly bound ad
 * task lands on the kind of upgrade a test needs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace TurretFusion.Tests
{
    // The in-app shop, promo codes, restore, rewarded ads, tasks and the secret codes.
    public class ServicesTests
    {
        const string InApp = "Canvas/InAppShop/";
        const string CodeField = InApp + "CodePanel/CodeField";

        /// <summary>
        /// Read anew on every use, so it follows the new game object after GameRun.Restart.
        /// </summary>
        static Game Game
        {
            get { return GameRun.Game; }
        }

        // A new game of a player who has finished the tutorial (its part of the save, read by the game's own
        // Tutorial.Serialize: every tab button shows), has ended `restarts` rounds and fused a turret of `level`
        // in this one (GameStats.NotifyMerge, as a fusion does).
        static void StartPastTutorial(int level = 0, int restarts = 0)
        {
            GameRun.StartNew();
            var save = new MemoryStream();
            var writer = new SerialWriter(save);
            writer.SerializeInline(7000); // the tutorial's last step
            writer.SerializeInline(0);
            // Rewound so that Tutorial.Serialize reads the two values from the start.
            save.Position = 0;
            Game.Tutorial.Serialize(new SerialReader(save));
            for (int i = 0; i < restarts; i++)
                Game.GameStats.NotifyRestart();
            if (level > 0)
                Game.GameStats.NotifyMerge(null, level);
            // Lets the UI catch up with the changed stats before the test opens a tab.
            GameRun.Do("wait 3");
        }

        // The rewarded-ad task binds to a random ad-purchasable upgrade (UIShop.cs:95): new games until it binds to
        // a priced upgrade (an overlay on its card) or to an ad-only one (a "Watch ad" card). Opens the Upgrades tab.
        static UISInApp_Item StartWithAdOnUpgrade(bool priced)
        {
            // Up to 40 new games are tried; a test that cannot get the wanted binding fails with
            // the exception below.
            for (int attempt = 0; attempt < 40; attempt++)
            {
                StartPastTutorial(2);
                OpenTab("BTN_Upgrades");
                var card = Cards(Game.Upgrades).FirstOrDefault(c => c.GetTask() == Game.AdTask);
                // A Currency of "task" marks an ad-only card; any other currency is a priced one.
                if (card != null && (card.Currency != "task") == priced)
                    return card;
            }
            throw new InvalidOperationException("the ad task never bound to the wanted kind of upgrade");
        }

        static UISInApp_Item[] Cards(UIShop shop)
        {
            return shop.ItemListParent.GetComponentsInChildren<UISInApp_Item>();
        }

        // The path of the button that the screen shows with that text (as the player finds it), or null.
        static string ButtonShowing(string text, string pathPart = "/")
        {
            // The text is matched inside its quotes, so "Claim" does not match a longer label that
            // merely contains it.
            var shown = " \"" + text + "\"";
            foreach (var line in GameRun.Do("screen").Split('\n'))
            {
                int end = line.IndexOf(shown);
                // The line must be a button, and pathPart must appear before the text; the default
                // "/" accepts any path.
                if (line.StartsWith("Button ") && end > 0 && line.Substring(0, end).Contains(pathPart))
                    return line.Substring(7, end - 7);
            }
            return null;
        }

        // The text that the screen shows at that path.
        static string Shown(string textPath)
        {
            var start = "Text " + textPath + " \"";
            // Unlike the null-returning lookup, First throws when nothing at that path is shown,
            // which fails the test.
            var line = GameRun.Do("screen").Split('\n').First(l => l.StartsWith(start));
            // The value ends at the last quote on the line, which also drops any trailing CR.
            return line.Substring(start.Length, line.LastIndexOf('"') - start.Length);
        }

        // What the game prints (Debug.Log) while the commands run.
        static string Printed(params string[] commands)
        {
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                foreach (var command in commands)
                    GameRun.Do(command);
            }
            finally
            {
                // Restored in finally, so a command that throws does not leave console output
                // captured.
                Console.SetOut(old);
            }
            return writer.ToString();
        }

        static float MusicDb()
        {
            float db;
            // Music volume in decibels on the master mixer; the ad test checks it is the same
            // after the ad as before.
            Scene.Instance.Settings.MasterMixer.GetFloat("musicVol", out db);
            return db;
        }

        static int TowersOf(TowerType type)
        {
            // Counts towers of that type across all stages, drop pods included if they share the
            // type.
            return Game.Stages.Sum(s => s.Towers.Count(t => t.Type == type));
        }

        // Turrets on every stage, drop pods left out.
        static int Turrets()
        {
            return Game.Stages.Sum(s => s.Towers.Count(t => !(t is TowerBox)));
        }

        static void Submit(string code)
        {
            // Sets the field's text and submits, then waits for the result dialog.
            GameRun.Do("set " + CodeField + " \"" + code + "\"");
            GameRun.Do("click " + InApp + "CodePanel/BTN_Submit");
            GameRun.Do("wait 1");
        }

        static void Ok(string dialog)
        {
            GameRun.Do("click Canvas/" + dialog + "/Box/BTN_OK");
            GameRun.Do("wait 1");
        }

        static void OpenTab(string button)
        {
            GameRun.Do("click Canvas/UIGame/" + button);
            GameRun.Do("wait 1");
        }

        static void PressStages(string digits)
        {
            // One stage-button click per digit in the string, with a single wait after all of
            // them.
            foreach (var digit in digits)
                GameRun.Do("click Canvas/UIGame/TopBar/BTN_Stage" + digit);
            GameRun.Do("wait 1");
        }

        [Fact]
        public void RealMoneyOffersShowTheStorePriceAndAnUnpaidPurchaseGrantsNothing()
        {
            StartPastTutorial();
            OpenTab("BTN_InApp");
            // The 20-coin pouch card; its buy text is the price shown to the player.
            var pouch = Cards(Game.InAppShop).First(c => c.Item.ProductId == "coins_20");
            var price = pouch.TXT_Buy.text;
            var coins = Game.Coins;

            // The button is found by its price and by a path containing ItemPremium, so a
            // non-premium card with the same text is not clicked.
            var printed = Printed("click " + ButtonShowing(price, "ItemPremium"), "wait 1");

            // the store's own price string, and its unpaid answer logged
            Assert.Contains("coins_20 for " + price + " (unpaid)", printed);
            Assert.Contains("OnPurchaseFailed", printed);
            // An unpaid purchase changes neither the coins nor the item's purchase count.
            Assert.Equal(coins, Game.Coins);
            Assert.Equal(0, pouch.Item.PurchaseCount);
        }

        [Fact]
        public void APaidPurchaseGrantsItsRewardOnceAndANonConsumableStaysOwnedAfterARestart()
        {
            StartPastTutorial();
            OpenTab("BTN_InApp");
            var starter = Cards(Game.InAppShop).First(c => c.Item.ProductId == "starter_pack").Item;
            var coins = Game.Coins;
            int towers = Turrets();

            // The next purchase is answered as paid.
            StandInBilling.PayNextPurchase();
            // The starter pack is the fourth premium card, found by its price.
            GameRun.Do("click " + ButtonShowing("$2.99", "ItemPremium(Clone)[3]"));
            GameRun.Do("wait 1");

            Assert.Equal(coins + 30, Game.Coins);
            // The starter pack also adds three turrets, drop pods not counted.
            Assert.Equal(towers + 3, Turrets());
            Assert.Equal(1, starter.PurchaseCount);
            Assert.Equal(1, Game.GameStats.IAPUpgradeCount);

            GameRun.Restart();
            starter = Game.Purchases.Items.First(i => i.ProductId == "starter_pack");
            Assert.Equal(1, starter.PurchaseCount);
            // After the restart the coins come back from the save; a precision of 0 allows for a
            // fractional stored value.
            Assert.Equal(coins + 30, Game.Coins, 0);
            // owned: no longer offered
            OpenTab("BTN_InApp");
            Assert.DoesNotContain(Cards(Game.InAppShop), c => c.Item == starter);
            // Three premium cards are left once the starter pack is owned.
            Assert.Equal(3, Cards(Game.InAppShop).Count(c => c.Item.IsPremium));
        }

        [Fact]
        public void PromoCodesGrantOnceAndAnswerUsedInvalidOrAHint()
        {
            StartPastTutorial();
            OpenTab("BTN_InApp");
            var coins = Game.Coins;

            // An empty code is answered with a hint that names a code.
            Submit("");
            Assert.Equal("Try BONUS5", Shown("Canvas/DLG_CodeFailedDialog/Box/TXT_Text"));
            Ok("DLG_CodeFailedDialog");

            // Surrounding spaces and lower case are accepted.
            Submit(" bonus5 ");
            Assert.Equal("Success", Shown("Canvas/DLG_CodeDialog/Box/TXT_Title"));
            Assert.Equal(coins + 5, Game.Coins);
            Ok("DLG_CodeDialog");

            // A second use grants nothing more.
            Submit("BONUS5");
            Assert.Equal("Code used", Shown("Canvas/DLG_CodeDialog/Box/TXT_Title"));
            Assert.Equal(coins + 5, Game.Coins);
            Ok("DLG_CodeDialog");

            Submit("NOPE");
            Assert.Equal("Invalid code", Shown("Canvas/DLG_CodeFailedDialog/Box/TXT_Title"));
            // An invalid code stays in the field.
            Assert.Equal("NOPE", Game.InAppShop.CodeField.text);
            Ok("DLG_CodeFailedDialog");

            // once BONUS5 is used, the hint points elsewhere
            Submit("");
            Assert.StartsWith("Looking for more codes", Shown("Canvas/DLG_CodeFailedDialog/Box/TXT_Text"));
        }

        [Fact]
        public void RestoreSaysItCannotRestoreOnThisPlatform()
        {
            StartPastTutorial();
            OpenTab("BTN_InApp");

            var printed = Printed("click " + InApp + "BTN_Restore", "wait 1");

            Assert.Contains("RestorePurchases FAIL", printed);
            Assert.Equal("Restore failed", Shown("Canvas/DLG_RestoreFailed/Box/TXT_Title"));
            Assert.Equal("Cannot restore purchases on " + Application.platform, Shown("Canvas/DLG_RestoreFailed/Box/TXT_Text"));
        }

        [Fact]
        public void FreeTowerOverlayPlaysTheAdThenSpawnsTheNewestTowerFreeWithTheSoundBack()
        {
            StartPastTutorial(5); // level 5: the second tower row (UnlockedTowersId = level - 4)
            OpenTab("BTN_Store");
            // The tower type of the second row, which the tower level of 5 makes available.
            var type = Game.Shop.AllTowerTypes[1];
            int towers = TowersOf(type);
            var coins = Game.Coins;
            var music = MusicDb();

            // The Free button sits on the overlay of row 1.
            GameRun.Do("click " + ButtonShowing("Free", "Row(Clone)[1]/RewardOverlay"));
            GameRun.Do("wait 1");

            Assert.Equal(music, MusicDb());
            Assert.Equal(towers + 1, TowersOf(type));
            Assert.Equal(coins, Game.Coins);
            // A free tower is not counted as bought with biomass or coins.
            Assert.Equal(0, type.BuyCountBio + type.BuyCountCoin);
            // watched and rewarded at once: nothing left to claim, nothing owed to a later ad task's claim
            Assert.Equal(0, Game.AdTask.UnclaimedCount);
        }

        [Fact]
        public void AdOverlayOnAPricedUpgradeGrantsTheUpgradeFree()
        {
            var card = StartWithAdOnUpgrade(true);
            var coins = Game.Coins;

            // The overlay on the priced upgrade card shows the Free button.
            GameRun.Do("click " + ButtonShowing("Free", "RewardOverlay"));
            GameRun.Do("wait 1");

            Assert.Equal(1, card.Item.PurchaseCount);
            Assert.True(Game.Purchases.IsItemActive(card.Item));
            // With the granted upgrade active, the production factor is 2.
            Assert.Equal(2f, Game.Purchases.GetProductionFactor());
            // No coins are spent.
            Assert.Equal(coins, Game.Coins);
        }

        [Fact]
        public void AdTaskInTheUpgradesTabPlaysTheAdThenShowsClaimAndClaimingGrantsItsItem()
        {
            var item = StartWithAdOnUpgrade(false).Item;
            var watch = ButtonShowing("Watch ad");

            // Two seconds are enough for the ad to finish and the card to switch to Claim.
            var printed = Printed("click " + watch, "wait 2");

            // Nothing that plays the ad or rebuilds the card may throw.
            Assert.DoesNotContain("Exception", printed);
            var claim = ButtonShowing("Claim");
            Assert.NotNull(claim);
            // Watching alone grants nothing; the item only comes with the claim.
            Assert.Equal(0, item.PurchaseCount);

            GameRun.Do("click " + claim);
            GameRun.Do("wait 1");

            Assert.Equal(1, item.PurchaseCount);
            Assert.Null(ButtonShowing("Claim"));
            Assert.Equal(0, Game.AdTask.UnclaimedCount);
        }

        [Fact]
        public void TaskOffersOpenTheirUrlThenClaimGrantsTheItemOnceEvenAfterARestart()
        {
            // Level 14 and one ended round make the offer tasks, social ones included, visible.
            StartPastTutorial(14, 1);
            OpenTab("BTN_InApp");
            foreach (var name in new[] { "Rate", "More games", "Like", "Follow" })
                Assert.NotNull(ButtonShowing(name));
            // The item that the review task grants.
            var item = Cards(Game.InAppShop).Single(c => c.GetTask() == Game.ReviewTask).Item;

            var printed = Printed("click " + ButtonShowing("Rate"), "wait 2");
            // Rate opens the game's store page, logged by OpenURL, and grants nothing yet.
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.examplestudio.turretfusion", printed);
            Assert.Equal(0, item.PurchaseCount);

            GameRun.Do("click " + ButtonShowing("Claim"));
            GameRun.Do("wait 3");
            // The claim grants the item once; after it, neither Claim nor Rate is offered.
            Assert.Equal(1, item.PurchaseCount);
            Assert.Null(ButtonShowing("Claim"));
            Assert.Null(ButtonShowing("Rate"));

            // Shortcut: the save also holds, in the place of "More games", a task that this version no longer has.
            Game.MoreTask.FileID = "Retired";
            Game.MoreTask.CompleteCount = Game.MoreTask.ClaimedCount = 1;
            GameRun.Restart();
            GameRun.Do("wait 3");
            // The review claim comes back from the save.
            Assert.Equal(1, Game.ReviewTask.ClaimedCount);
            // The counts stored under the other FileID are not applied to the More games task, so
            // its offer returns.
            Assert.Equal(0, Game.MoreTask.ClaimedCount);
            OpenTab("BTN_InApp");
            Assert.Null(ButtonShowing("Rate"));
            Assert.NotNull(ButtonShowing("More games"));
            Assert.NotNull(ButtonShowing("Follow"));

            // With the tab closed, the last two offers go at once (shortcut: as a cloud save claimed on another
            // device brings them); the next refresh drops both.
            GameRun.Do("click Canvas/UIGame/BTN_TabClose");
            foreach (var task in new[] { Game.FacebookTask, Game.TwitterTask })
                task.CompleteCount = task.ClaimedCount = 1;
            // The refresh that runs with the tab closed must not throw when two offers go at once.
            Assert.DoesNotContain("Exception", Printed("wait 3"));
            OpenTab("BTN_InApp");
            Assert.NotNull(ButtonShowing("More games"));
            Assert.Null(ButtonShowing("Like"));
            Assert.Null(ButtonShowing("Follow"));
        }

        [Fact]
        public void TasksWaitForTheirLevelsAndSocialOnesForARestart()
        {
            StartPastTutorial(6);
            OpenTab("BTN_InApp");
            // A level-6 fusion is not enough for the Rate offer.
            Assert.Null(ButtonShowing("Rate"));
            GameRun.Do("click Canvas/UIGame/BTN_TabClose");

            // After this fusion, Rate and More games appear, but the social offers still wait for
            // an ended round.
            Game.GameStats.NotifyMerge(null, 14); // a fusion to level 14, in the first round
            GameRun.Do("wait 3");
            OpenTab("BTN_InApp");
            Assert.NotNull(ButtonShowing("Rate"));
            Assert.NotNull(ButtonShowing("More games"));
            Assert.Null(ButtonShowing("Like"));
            Assert.Null(ButtonShowing("Follow"));
        }

        [Fact]
        public void TheMenuReviewButtonCreditsTheReviewTaskWhichTheShopThenOffersToClaim()
        {
            StartPastTutorial(7);
            GameRun.Do("click Canvas/UIGame/BTN_Menu");
            GameRun.Do("wait 1");

            // The menu's review button opens the store page and credits one unclaimed completion
            // of the review task.
            var printed = Printed("click Canvas/UIMenu/Panel/BTN_Review", "wait 1");
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=", printed);
            Assert.Equal(1, Game.ReviewTask.UnclaimedCount);

            GameRun.Do("click Canvas/UIMenu/Panel/BTN_Resume");
            GameRun.Do("wait 1");
            OpenTab("BTN_InApp");
            // The shop then offers the same item for claiming, and claiming grants it once.
            var item = Cards(Game.InAppShop).Single(c => c.GetTask() == Game.ReviewTask).Item;
            GameRun.Do("click " + ButtonShowing("Claim"));
            GameRun.Do("wait 1");
            Assert.Equal(1, item.PurchaseCount);
        }

        [Fact]
        public void StageButtonsSpellTheSecretCodesThatGrantTheirItemsOnce()
        {
            StartPastTutorial();
            var coins = Game.Coins;
            // The items behind the two secret codes, read back to check their purchase counts.
            var konami1 = Game.Purchases.GetCodeItem("__KONAMI1");
            var konami2 = Game.Purchases.GetCodeItem("__KONAMI2");

            // This digit sequence is the code of __KONAMI2, which is granted once.
            PressStages("12124343");
            Assert.Equal("Secret code unlocked!", Shown("Canvas/DLG_CodeDialog/Box/TXT_Text"));
            Assert.Equal(1, konami2.PurchaseCount);
            Ok("DLG_CodeDialog");

            // This shorter sequence is __KONAMI1's code, which pays 10 coins.
            PressStages("1234321");
            Assert.Equal("Secret code unlocked!", Shown("Canvas/DLG_CodeDialog/Box/TXT_Text"));
            Assert.Equal(coins + 10, Game.Coins);
            Ok("DLG_CodeDialog");

            // spelt again (after another digit, which starts every code over): nothing more
            PressStages("41234321");
            // A code that was already granted opens no dialog and pays nothing more.
            Assert.False(Game.InAppShop.DLG_CodeDialog.IsShowing);
            Assert.Equal(coins + 10, Game.Coins);
            Assert.Equal(1, konami1.PurchaseCount);
        }
    }
}
