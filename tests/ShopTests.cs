/*
 * Drives a running game through typed commands ("click", "key", "drag", "wait", "screen") sent to
 * GameRun.Do, then checks both the game objects and the text dump that "screen" returns. Each test
 * first calls StartPastTutorial, which writes the tutorial step by reflection and restarts, so it
 * begins with a reloaded game and all tab buttons shown. Scene paths are built from the Row and
 * Earth prefixes, from SlotOf for a tower's slot, and from Card, which finds an upgrade card's
 * path by searching the screen dump for its title. The asserted numbers depend on the game's
 * starting 1000 biomass and 30 coins.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace TurretFusion.Tests
{
    // The bottom tabs, the tower shop and the upgrades tab, played through the typed input.
    public class ShopTests
    {
        /// <summary>
        /// Path of the first tower-shop row; the tests add "[n]" to reach the n-th cloned row.
        /// </summary>
        const string Row = "Canvas/TowerShop/List/Row(Clone)";
        /// <summary>
        /// Prefix of Earth's slot objects; SlotOf and the drag commands add a slot's name to it.
        /// </summary>
        const string Earth = "Game/Earth/World/";

        // The job: each tab button opens its tab; the same button, the close button or the back key closes it.
        [Fact]
        public void TabButtonsOpenTheirTabsAndTheButtonCloseOrBackKeyClosesThem()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            // The three arrays are parallel: entry i is a tab, its opening button and the command
            // that closes it, so each of the four closing routes is tried once.
            var tabs = new UITab[] { game.Shop, game.Upgrades, game.CommandHub, game.InAppShop };
            string[] buttons = { "BTN_Store", "BTN_Upgrades", "BTN_CommandHub", "BTN_InApp" };
            string[] closes = { "click Canvas/UIGame/BTN_Store", "click Canvas/UIGame/BTN_TabClose", "key Escape", "key Escape" };
            for (int i = 0; i < tabs.Length; i++)
            {
                Do("click Canvas/UIGame/" + buttons[i], "wait 1");
                // Opening tab i must leave every other tab inactive, not just make tab i active.
                for (int j = 0; j < tabs.Length; j++)
                    Assert.Equal(i == j, tabs[j].gameObject.activeSelf);
                Assert.Equal(tabs[i], tabs[i].Manager.Active);

                Do(closes[i], "wait 1");
                Assert.False(tabs[i].gameObject.activeSelf);
                // After a tab closes, the manager falls back to the UIGame HUD as its active tab.
                Assert.IsType<UIGame>(tabs[i].Manager.Active);
            }
            // The tutorial menu stays hidden because StartPastTutorial moved the tutorial to its
            // last step.
            Assert.False(game.Tutorial.MenuUI.IsActive);
        }

        // The job: a tab's dot shows while the tab has something new and is closed.
        [Fact]
        public void ATabsDotShowsWhileItHasSomethingNewAndIsClosed()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            // Waiting lets the dots refresh before they are read. A fresh game already has news in
            // the upgrades tab but none in the command hub.
            Do("wait 2");
            Assert.True(Dot(game.Upgrades));
            Assert.False(Dot(game.CommandHub));
            Do("click Canvas/UIGame/BTN_Upgrades", "wait 1");
            // Opening a tab clears its dot, and closing it does not bring the dot back.
            Assert.False(Dot(game.Upgrades));
            Do("click Canvas/UIGame/BTN_TabClose", "wait 2");
            Assert.False(Dot(game.Upgrades));

            // Three turrets bought fulfil the mission "Buy 3 turrets with biomass": the command hub has news.
            Do("click Canvas/UIGame/BTN_Store", "wait 1");
            // Three biomass buys of the first row. The rising prices (100, 115, then about 132)
            // fit within the 1000 biomass.
            Do("click " + Row + "/BTN_BuyBio", "click " + Row + "/BTN_BuyBio", "click " + Row + "/BTN_BuyBio");
            Do("click Canvas/UIGame/BTN_TabClose", "wait 2");
            Assert.True(Dot(game.CommandHub));
            Do("click Canvas/UIGame/BTN_CommandHub", "wait 1");
            Assert.False(Dot(game.CommandHub));
            Do("click Canvas/UIGame/BTN_TabClose", "wait 2");
            Assert.False(Dot(game.CommandHub));

            // Two of them fused reach level 1, which lists the coin subsidy: new in the upgrades tab.
            Assert.False(Dot(game.Upgrades));
            // These are the turrets just bought; fusing the first two gives the first level-1
            // turret.
            var lasers = game.Stages[0].Towers.Where(t => t is TowerLaser).ToList();
            Do("drag " + SlotOf(lasers[0]) + " " + SlotOf(lasers[1]), "wait 2");
            // Levels count from 0, so the Mk2 that the fusion produces is level 1.
            Assert.Equal(1, game.GameStats.MaxTowerLevel);
            Assert.True(Dot(game.Upgrades));
        }

        // The job: the row shows the price; biomass and coins buy at cost x 1.15^purchases in that currency, and the
        // first coin purchase asks first.
        [Fact]
        public void TowerShopBuysWithBiomassAndCoinsAtRisingPricesAndAsksBeforeTheFirstCoinPurchase()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            var mk1 = game.Stages[0].TowerTypes[0];
            Do("click Canvas/UIGame/BTN_Store", "wait 1");
            // Before any purchase, the row shows the base costs: 100 biomass and 5 coins.
            Sees(Row + "/TXT_Title \"Laser Mk1\"");
            Sees(Row + "/BTN_BuyBio \"100\" interactable");
            Sees(Row + "/BTN_BuyCoin \"5\" interactable");

            // 1000 − 100 = 900 biomass, and one Mk1 appears on Earth.
            Do("click " + Row + "/BTN_BuyBio");
            Assert.Equal(900, game.BioMass, 0);
            Assert.Equal(1, Lasers(mk1));
            Do("wait 1");
            // The next biomass price is 100 × 1.15¹ = 115.
            Sees(Row + "/BTN_BuyBio \"115\"");
            Sees(Row + "/TXT_PurchasedCount \"1 purchased\"");

            // The first coin purchase opens a confirmation dialog and spends nothing until it is
            // confirmed.
            Do("click " + Row + "/BTN_BuyCoin", "wait 1");
            Sees("Canvas/DLG_CoinPurchase/Box/TXT_Title \"Spend coins?\"");
            Assert.Equal(30, game.Coins, 0);
            Do("click Canvas/DLG_CoinPurchase/Box/BTN_Cancel", "wait 1");
            Assert.Equal(30, game.Coins, 0);
            // Confirming charges the 5-coin base price: 30 → 25.
            Do("click " + Row + "/BTN_BuyCoin", "wait 1", "click Canvas/DLG_CoinPurchase/Box/BTN_OK", "wait 1");
            Assert.Equal(25, game.Coins, 0);
            // Later coin purchases skip the dialog. Price 5 × 1.15 = 5.75, yet 5 is charged; the
            // asserted values match rounding down.
            Do("click " + Row + "/BTN_BuyCoin", "wait 1");
            Assert.False(game.DLG_CoinPurchase.IsShowing);
            Assert.Equal(20, game.Coins, 0);

            // One biomass buy plus two coin buys make three lasers. Each currency keeps its own
            // count, so the biomass price stays 115 while the coin price becomes 5 × 1.15² ≈ 6.61,
            // shown as 6.
            Assert.Equal(3, Lasers(mk1));
            Assert.Equal(1, mk1.BuyCountBio);
            Assert.Equal(2, mk1.BuyCountCoin);
            Assert.Equal(2, game.GameStats.CoinTowerCount);
            Sees(Row + "/BTN_BuyBio \"115\"");
            Sees(Row + "/BTN_BuyCoin \"6\"");
            Sees(Row + "/TXT_PurchasedCount \"3 purchased\"");
        }

        [Fact]
        public void TooFewCoinsOffersTheShopAndAFullStageSaysNoSpaceAndTakesNothing()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            var mk1 = game.Stages[0].TowerTypes[0];
            // 30 − 27 leaves 3 coins, below the 5-coin price, so the coin buy opens "Not enough
            // coins" instead of the confirmation.
            game.NotifyCoinConsume(27); // shortcut: coins spent elsewhere
            Do("click Canvas/UIGame/BTN_Store", "wait 1", "click " + Row + "/BTN_BuyCoin", "wait 1");
            Sees("Canvas/DLG_GetMoreCoins/Box/TXT_Title \"Not enough coins\"");
            Assert.False(game.DLG_CoinPurchase.IsShowing);
            Assert.Equal(3, game.Coins, 0);
            Assert.Equal(0, mk1.BuyCountCoin);
            Do("click Canvas/DLG_GetMoreCoins/Box/BTN_OK", "wait 1");
            // OK on that dialog opens the in-app shop tab.
            Assert.True(game.InAppShop.gameObject.activeSelf);

            // Back goes to the tower shop it came from; meanwhile the pods fill the eight slots.
            Do("key Escape", "wait 45");
            Assert.True(game.Shop.IsActive);
            Assert.Null(game.Stages[0].GetAvailableSlot());
            // With no free slot, the biomass buy shows "No space" and leaves the biomass and the
            // purchase count unchanged.
            Do("click " + Row + "/BTN_BuyBio", "wait 1");
            Sees("Canvas/DLG_MessageBox/Box/TXT_Title \"No space\"");
            Assert.Equal(1000, game.BioMass, 0);
            Assert.Equal(0, mk1.BuyCountBio);
        }

        [Fact]
        public void RowsFollowTheUnlockedLevelAndTheGoldenToggleSwitchesAnUnlockedType()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            var types = game.Stages[0].TowerTypes;
            game.GameStats.NotifyMerge(types[5], 5); // shortcut: the player has fused up to Laser Mk6
            types[0].GoldenState = TowerType.GoldenStates.Unlocked; // as a golden gift leaves it
            Do("wait 2");
            Assert.True(Dot(game.Shop)); // a new row nobody bought yet

            Do("click Canvas/UIGame/BTN_Store", "wait 1");
            Assert.False(Dot(game.Shop));
            // Row 1 is Mk2, with base costs of 250 biomass and 10 coins.
            Sees(Row + "[1]/TXT_Title \"Laser Mk2\"");
            Sees(Row + "[1]/BTN_BuyBio \"250\"");
            Sees(Row + "[1]/BTN_BuyCoin \"10\"");
            // No third row is listed.
            Assert.DoesNotContain("Row(Clone)[2]", Screen());
            // Only row 0, whose type was set to Unlocked, has an active gold toggle.
            Sees(Row + "[0]/BTN_GoldToggle \"Gold\" interactable");
            Sees(Row + "[1]/BTN_GoldToggle \"Gold\" not interactable");

            // The toggle switches Unlocked to Enabled and shows the golden marker; a second click
            // switches it back.
            Do("click " + Row + "[0]/BTN_GoldToggle", "wait 1");
            Assert.Equal(TowerType.GoldenStates.Enabled, types[0].GoldenState);
            Assert.True(game.Shop.Items[0].GoldenMarker.gameObject.activeSelf);
            Do("click " + Row + "[0]/BTN_GoldToggle", "wait 1");
            Assert.Equal(TowerType.GoldenStates.Unlocked, types[0].GoldenState);
            // Clicking the inactive toggle of row 1 leaves that type at None.
            Do("click " + Row + "[1]/BTN_GoldToggle", "wait 1");
            Assert.Equal(TowerType.GoldenStates.None, types[1].GoldenState);
        }

        // The job: the upgrades are listed with their prices; coins or biomass buy one, and its commands apply; a
        // one-off shows as unlocked and cannot be bought twice.
        [Fact]
        public void UpgradesAreListedWithPricesAndBuyingOneTakesThePriceAndAppliesIt()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            Do("click Canvas/UIGame/BTN_Upgrades", "wait 1");
            // Each card's buy button shows its price, or "Free" for a zero cost.
            Sees(Card("Long absence") + "/BTN_Buy \"200\" interactable");
            Sees(Card("Drop pods") + "/BTN_Buy \"50\" interactable");
            Sees(Card("Overclock") + "/BTN_Buy \"5\" interactable");
            Sees(Card("Quick hands") + "/BTN_Buy \"Free\" interactable");
            Sees(Card("Biomass crate") + "/BTN_Buy \"3\" interactable");

            // Long absence costs 200 biomass (1000 → 800) and sets the collection limit to 4 ×
            // 3600 = 14400 s.
            Buy("Long absence");
            Assert.Equal(800, game.BioMass, 0);
            Assert.Equal(4 * 3600, game.GameStats.MaxCollectionTime);
            // Buying it lists a follow-up card whose prerequisite panel names the 4h step.
            Sees(Card("Longer absence") + "/BTN_Buy \"3\" interactable");
            Sees("Prereq/TXT_PrereqTitle \"4h\"");

            // Overclock costs 5 coins (30 → 25) and adds 50% production, a factor of 1.5.
            Buy("Overclock");
            Assert.Equal(25, game.Coins, 0);
            Sees("Canvas/UIGame/TXT_BioMassBonus \"+50%\"");
            Sees(Card("Overclock") + "/BTN_Buy \"Unlocked\" not interactable");
            // A one-off that is already bought cannot be bought again: coins stay at 25.
            Buy("Overclock");
            Assert.Equal(25, game.Coins, 0);
            Assert.Equal(1.5f, Scene.Instance.Purchases.GetProductionFactor());
        }

        [Fact]
        public void TimedBoostIsPoorValueBeforeLevelTwoThenShowsInTheHudUntilItsHourPasses()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            Do("click Canvas/UIGame/BTN_Upgrades", "wait 1");
            // Below level 2, the timed boost is refused with a "Poor value" dialog, and no coin is
            // taken.
            Buy("Overdrive");
            Sees("Canvas/DLG_NotRecommended/Box/TXT_Title \"Poor value\"");
            Assert.Equal(30, game.Coins, 0);
            Do("click Canvas/DLG_NotRecommended/Box/BTN_OK", "wait 1");

            game.GameStats.NotifyMerge(game.Stages[0].TowerTypes[2], 2); // shortcut: fused up to Laser Mk3
            // After level 2 it costs 1 coin (30 → 29), doubles production, and its button shows
            // the time left instead of a price.
            Buy("Overdrive");
            Assert.Equal(29, game.Coins, 0);
            Sees("Canvas/UIGame/TXT_BioMassBonus \"+100%\"");
            Sees(Card("Overdrive") + "/BTN_Buy \"59m\" not interactable");

            // Once the boost's entry has expired, the HUD bonus text empties, the price returns,
            // and the factor goes back to 1.
            EndTimedBonuses();
            Do("wait 1");
            Sees("Canvas/UIGame/TXT_BioMassBonus \"\"");
            Sees(Card("Overdrive") + "/BTN_Buy \"1\" interactable");
            Assert.Equal(1f, game.ProductionFactor);
        }

        [Fact]
        public void DropUpgradesSpeedUpAndImproveThePods()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            var dropper = game.Stages[0].BoxDropper;
            // 1000 + 1000 = 2000 biomass before buying.
            game.NotifyBioMassIncome(1000); // shortcut: biomass earned
            Do("click Canvas/UIGame/BTN_Upgrades", "wait 1");
            Buy("Drop pods");
            Assert.True(dropper.AllowDrop);
            Assert.Equal(10f, dropper.Drop.Interval);
            Buy("Faster drops");
            Assert.Equal(7f, dropper.Drop.Interval);
            // 2000 − 50 (Drop pods) − 500 (Faster drops) = 1450. The drop interval goes from 10 s
            // to 7 s.
            Assert.Equal(1450, game.BioMass, 0);

            game.GameStats.NotifyMerge(game.Stages[0].TowerTypes[2], 2); // shortcut: fused up to Laser Mk3
            // The tab is closed and reopened after the level change, before Better pods is bought.
            Do("click Canvas/UIGame/BTN_TabClose", "wait 1", "click Canvas/UIGame/BTN_Upgrades", "wait 1");
            Buy("Better pods");
            Assert.Equal(2, dropper.MaxTowerType);

            // A pod lands every 7 s.
            Do("click Canvas/UIGame/BTN_TabClose", "wait 1");
            int pods = Pods(game);
            Do("wait 7.2");
            // One 7 s interval passes in 7.2 s, but a drop already due may land too, so one or two
            // new pods are accepted.
            Assert.InRange(Pods(game), pods + 1, pods + 2);
        }

        [Fact]
        public void DailyCoinsSwipeOpeningAndComboFusingTurnOn()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            var types = game.Stages[0].TowerTypes;
            game.GameStats.NotifyMerge(types[3], 3); // shortcut: fused up to Laser Mk4
            Do("click Canvas/UIGame/BTN_Upgrades", "wait 1");
            Buy("Coin subsidy");
            Buy("Quick hands");
            Buy("Chain fusion");
            // Quick hands is free, so Coin subsidy and Chain fusion cost 8 coins together: 30 →
            // 22.
            Assert.Equal(22, game.Coins, 0);
            Sees("Canvas/UIGame/CoinPerDay/CoinTimer/Amount \"+2\"");
            // The 12 s wait lets at least two pods land for the swipe.
            Do("click Canvas/UIGame/BTN_TabClose", "wait 12");

            // One swipe from a pod over another opens both.
            var pods = game.Stages[0].Towers.OfType<TowerBox>().ToList();
            Assert.True(pods.Count >= 2);
            // With Quick hands bought, one swipe across two pods opens both.
            Do("drag " + SlotOf(pods[0]) + " " + SlotOf(pods[1]), "wait 1");
            Assert.True(pods[0].IsOpen && pods[1].IsOpen);

            // Two level-1 turrets fused beside a level-2 one give level 2, which fuses on its own with it.
            var stage = game.Stages[0];
            var mk2 = game.SpawnTower(types[1], true); // shortcut: a reward turret
            Do("wait 3");
            // XOR 1 picks the paired slot next to the Mk2: 2↔3, 4↔5.
            var near = stage.TowerSlots[Array.IndexOf(stage.TowerSlots, stage.GetSlotForTower(mk2)) ^ 1];
            // Puts a level-0 turret in the neighbour slot, either by opening the pod there or by
            // dragging a Mk1 into the empty slot.
            if (near.Tower is TowerBox)
                Do("click " + Earth + near.name, "wait 1");
            else if (near.Tower == null)
                Do("drag " + SlotOf(stage.Towers.First(t => t.Type == types[0])) + " " + Earth + near.name, "wait 1");
            var other = stage.Towers.First(t => t.Type == types[0] && t != near.Tower);
            // Fusing a second Mk1 there makes a Mk2 beside the spawned one, and the two fuse on
            // their own into types[2].
            Do("drag " + SlotOf(other) + " " + Earth + near.name, "wait 2");
            // Unity's == treats a destroyed object as null, so this shows the spawned Mk2 was used
            // up.
            Assert.True(mk2 == null);
            Assert.Contains(stage.Towers, t => t.Type == types[2]);
        }

        [Fact]
        public void SuppliesGrantATurretBiomassAndCoinsAndWindfallDoublesBoth()
        {
            StartPastTutorial();
            var game = GameRun.Game;
            Do("click Canvas/UIGame/BTN_Upgrades", "wait 1");
            Buy("Biomass crate");
            Assert.Equal(6000, game.BioMass, 0);
            // Biomass crate costs 3 coins (30 → 27) and gives 5000 biomass (1000 → 6000).
            Assert.Equal(27, game.Coins, 0);

            int lasers = Lasers(game.Stages[0].TowerTypes[0]);
            Buy("Supply drop");
            Assert.Equal(29, game.Coins, 0);
            // Supply drop takes 2000 biomass and gives 2 coins.
            Assert.Equal(4000, game.BioMass, 0);
            // The turret's reveal shows over the game: the tab closes.
            Assert.False(game.Upgrades.IsActive);
            Do("wait 3");
            Assert.Equal(lasers + 1, Lasers(game.Stages[0].TowerTypes[0]));

            Do("click Canvas/UIGame/BTN_Upgrades", "wait 1");
            // With 4000 biomass, below 10000, Windfall is refused with a message.
            Buy("Windfall");
            Sees("Get 10000 biomass first.");
            Do("click Canvas/DLG_NotRecommended/Box/BTN_OK", "wait 1");
            // Two crates take 6 coins (29 → 23) and bring biomass to 14000.
            Buy("Biomass crate");
            Buy("Biomass crate");
            Assert.Equal(23, game.Coins, 0);
            var biomass = game.BioMass;
            Buy("Windfall");
            Assert.Equal(26, game.Coins, 0);
            // Windfall doubles the biomass, plus up to 100 for income earned during the one-second
            // wait, and gives 3 coins.
            Assert.InRange(game.BioMass, 2 * biomass, 2 * biomass + 100);
        }

        // ---- helpers ----

        static readonly FieldInfo StepField = typeof(Tutorial).GetField("tutorialId", BindingFlags.NonPublic | BindingFlags.Instance);

        // Shortcut: a new game saved with the tutorial over (its last step), as a player who played it through has
        // it, so all four tab buttons show and no speech covers the tabs.
        static void StartPastTutorial()
        {
            GameRun.StartNew();
            // Step 7000 is written into the live tutorial; Restart then reloads the game with it,
            // and the wait lets the first frame settle.
            StepField.SetValue(GameRun.Game.Tutorial, 7000);
            GameRun.Restart();
            Do("wait 1");
        }

        // Shortcut: no clock can be moved on, so the hours of the timed bonuses pass by ending their entries now.
        static void EndTimedBonuses()
        {
            // prodBonuses is private, so the list and its entries are reached by reflection.
            var field = typeof(PurchaseManager).GetField("prodBonuses", BindingFlags.NonPublic | BindingFlags.Instance);
            var list = (IList)field.GetValue(Scene.Instance.Purchases);
            for (int i = 0; i < list.Count; i++)
            {
                var entry = list[i];
                var expire = entry.GetType().GetField("ExpireDate");
                // Entries that expire at DateTime.MaxValue are permanent, like Overclock, and are
                // left alone. Timed ones are set to have expired a second ago.
                if ((DateTime)expire.GetValue(entry) != DateTime.MaxValue)
                    expire.SetValue(entry, DateTime.Now.AddSeconds(-1));
                // If the entries are structs, SetValue changed a boxed copy, so storing it back is
                // needed for the change to reach the list.
                list[i] = entry;
            }
        }

        static bool Dot(UITab tab)
        {
            // The dot is the tab's notification icon; only its own active flag is read.
            return tab.ICO_Notification.gameObject.activeSelf;
        }

        static int Lasers(TowerType type)
        {
            return GameRun.Game.Stages[0].Towers.Count(t => t.Type == type);
        }

        static int Pods(Game game)
        {
            return game.Stages[0].Towers.Count(t => t is TowerBox);
        }

        static string SlotOf(Tower tower)
        {
            // Builds a drag or click target from the name of the tower's slot on Earth.
            return Earth + GameRun.Game.Stages[0].GetSlotForTower(tower).name;
        }

        // The path of the upgrade card with that title, as the screen shows it.
        static string Card(string title)
        {
            var mark = "/Panel/TXT_Title \"" + title + "\"";
            // The dump lists text objects as lines of "Text <path> ..."; First throws if no card
            // has that title.
            var line = Screen().Split('\n').First(l => l.StartsWith("Text ") && l.Contains(mark));
            // Removes the 5-character "Text " prefix and cuts at the mark, so "Text
            // X/Panel/TXT_Title \"Overclock\"" gives X.
            return line.Substring(5, line.IndexOf(mark) - 5);
        }

        static void Buy(string title)
        {
            Do("click " + Card(title) + "/BTN_Buy", "wait 1");
        }

        static void Do(params string[] commands)
        {
            // Commands run one after another, so any "wait" applies before the next click.
            foreach (var command in commands)
                GameRun.Do(command);
        }

        static string Screen()
        {
            // The "screen" command returns a text dump of the visible UI and scene objects.
            return GameRun.Do("screen");
        }

        static void Sees(string text)
        {
            // A plain substring match, so the text can be any part of a line of the dump.
            Assert.Contains(text, Screen());
        }
    }
}
