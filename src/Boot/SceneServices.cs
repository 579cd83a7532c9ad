using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

// The services of the scene, under the root "Services": the PurchaseManager with every offer (Item_IAP) as its
// descendant, the AdvertManager, the TaskManager with its tasks (review, more games, Facebook, Twitter, rewarded ad)
// and the MissionManager with its missions.
//
// Offers, in the order the Upgrades tab lists them (the tutorial's hand points at the second card, which must be the
// first drop-pod upgrade): offline collection, drop pods, drop quality, production (for good, and for an hour), daily
// coins, drag-to-open (free), combo fusions, the supplies (a turret, biomass, coins, doubling), and the two rewards of
// the rewarded-ad task. At most twelve cards show at once, as many as the tab has room for. The In-App tab lists the
// real-money offers and the rewards the four social tasks bind to (at most eight cards). Promo codes, the Konami codes
// and the mission reward are in no tab.
public static partial class SceneBuilder
{
    const string AppId = "com.examplestudio.turretfusion";

    static readonly string[] NoCodes = new string[0];

    static partial void BuildServices()
    {
        var root = Node("Services", null).transform;

        purchases = Node<PurchaseManager>("PurchaseManager", root);
        var shop = purchases.transform;
        var upgradeList = BuildUpgradeOffers(Node("Upgrades", shop).transform);
        var inAppList = BuildInAppOffers(Node("InApp", shop).transform);
        BuildCodeOffers(Node("Codes", shop).transform);
        var missionReward = BuildRewardOffers(Node("Rewards", shop).transform);
        upgradeItems = upgradeList.ToArray();
        inAppItems = inAppList.ToArray();
        // Awake collects them again from the active children; this is the same list, in the same order.
        purchases.Items = shop.GetComponentsInChildren<Item_IAP>();

        adverts = Node<AdvertManager>("AdvertManager", root);

        taskManager = Node<TaskManager>("TaskManager", root);
        taskManager.AndroidAppId = AppId;
        var tasks = taskManager.transform;
        reviewTask = UrlTask(tasks, "Review", "Rate", "Rate the game", "https://play.google.com/store/apps/details?id={{AppId}}");
        moreTask = UrlTask(tasks, "MoreGames", "More games", "Try our other games", "https://play.google.com/store/apps/developer?id=Example+Studio");
        facebookTask = UrlTask(tasks, "Facebook", "Like", "Like us on Facebook", "https://www.facebook.com/examplestudio");
        twitterTask = UrlTask(tasks, "Twitter", "Follow", "Follow us on Twitter", "https://twitter.com/examplestudio");
        adTask = Node<TAdvert>("Advert", tasks);
        adTask.FileID = "Advert";
        adTask.Name = "Watch ad";
        adTask.CallToAction = "Watch an ad";
        adTask.Icon = blankSprite;
        adTask.Adverts = adverts;

        missionManager = Node<MissionManager>("MissionManager", root);
        BuildMissions(missionManager.transform, missionReward);
    }

    static partial void WireServices()
    {
        purchases.Game = game;
        purchases.TowerShop = towerShop;
        purchases.UpgradesUI = upgrades;

        for (int i = 0; i < missionManager.Items.Length; i++)
        {
            missionManager.Items[i].Game = game;
        }
    }

    // The Upgrades tab, in its order.
    static List<Item_IAP> BuildUpgradeOffers(Transform parent)
    {
        var list = new List<Item_IAP>();

        // Card 0: always listed (Away2 takes its place once Away1 is bought, and stays listed).
        var away1 = Offer(parent, "Away1", "Long absence", "Collect income for up to 4 hours while you are away.", "200 biomass", "away=4");
        away1.BiomassCost = 200;
        Setting(away1, false);
        list.Add(away1);

        var away2 = Offer(parent, "Away2", "Longer absence", "Collect income for up to 8 hours while you are away.", "3 coins", "away=8");
        away2.CoinCost = 3;
        away2.Requirements.Prerequisite = away1;
        away2.PrereqShortName = "4h";
        Setting(away2, true);
        list.Add(away2);

        // Card 1: the tutorial's drop-pod upgrade (it turns the drops on; the tutorial speaks of every 10 seconds).
        var drop1 = Offer(parent, "DropPods1", "Drop pods", "Call in a drop pod every 10 seconds.", "50 biomass", "dropinterval=10");
        drop1.BiomassCost = 50;
        Setting(drop1, false);
        list.Add(drop1);

        var drop2 = Offer(parent, "DropPods2", "Faster drops", "A drop pod every 7 seconds.", "500 biomass", "dropinterval=7");
        drop2.BiomassCost = 500;
        drop2.Requirements.Prerequisite = drop1;
        drop2.PrereqShortName = "10s";
        Setting(drop2, false);
        list.Add(drop2);

        var drop3 = Offer(parent, "DropPods3", "Rapid drops", "A drop pod every 5 seconds.", "3k biomass", "dropinterval=5");
        drop3.BiomassCost = 3000;
        drop3.Requirements.Prerequisite = drop2;
        drop3.PrereqShortName = "7s";
        Setting(drop3, true);
        list.Add(drop3);

        var quality1 = Offer(parent, "DropQuality1", "Better pods", "Drop pods may hold level 2 turrets.", "1k biomass", "dropquality=2");
        quality1.BiomassCost = 1000;
        quality1.Requirements.RequiredTowerLevel = 2;
        Setting(quality1, false);
        list.Add(quality1);

        var quality2 = Offer(parent, "DropQuality2", "Elite pods", "Drop pods may hold level 3 turrets.", "8k biomass", "dropquality=3");
        quality2.BiomassCost = 8000;
        quality2.Requirements.Prerequisite = quality1;
        quality2.PrereqShortName = "Lv2";
        Setting(quality2, true);
        list.Add(quality2);

        var prod = Offer(parent, "ProdBonus", "Overclock", "All turrets produce 50% more biomass, for good.", "5 coins", "prodbonus=1.5");
        prod.CoinCost = 5;
        Setting(prod, true);
        list.Add(prod);

        // A timed boost for a coin, or for an ad (the ad task may bind to it as an overlay). Poor value before level 2.
        var overdrive = Offer(parent, "Overdrive", "Overdrive", "Double production for 1 hour.", "1 coin", "prodbonus=2,1");
        overdrive.CoinCost = 1;
        overdrive.AdPurchasable = true;
        overdrive.Recommendations.RequiredTowerLevel = 2;
        list.Add(overdrive);

        var daily = Offer(parent, "DailyCoins", "Coin subsidy", "Receive 2 coins every new day.", "3 coins", "dailycoins=2");
        daily.CoinCost = 3;
        daily.Requirements.RequiredTowerLevel = 1;
        Setting(daily, true);
        list.Add(daily);

        var drag = Offer(parent, "DragOpen", "Quick hands", "Open drop pods with a swipe.", "Free", "dragopen=true");
        drag.CoinCost = 0;
        Setting(drag, false);
        list.Add(drag);

        var combo = Offer(parent, "ComboTower", "Chain fusion", "A fusion may fuse once more on its own.", "5 coins", "combotower=1");
        combo.CoinCost = 5;
        combo.Requirements.RequiredTowerLevel = 3;
        Setting(combo, false);
        list.Add(combo);

        // Supplies, bought again and again: one offer for each grant command that no upgrade above has.
        var supply = Offer(parent, "SupplyDrop", "Supply drop", "A turret of your newest kind and 2 coins.", "2k biomass", "tower", "coins=2");
        supply.BiomassCost = 2000;
        list.Add(supply);

        var crate = Offer(parent, "BiomassCrate", "Biomass crate", "5,000 biomass.", "3 coins", "biomaas=5000");
        crate.CoinCost = 3;
        list.Add(crate);

        // Poor value while there is little to double.
        var windfall = Offer(parent, "Windfall", "Windfall", "Double your biomass and your coins.", "10 coins", "biomassX=2", "coinsX=2");
        windfall.CoinCost = 10;
        windfall.Recommendations.RequiredBiomass = 10000;
        windfall.Recommendations.RequiredCoins = 20;
        list.Add(windfall);

        // Listed only while the rewarded-ad task is bound to them ("Watch ad", then "Claim"); one at a time.
        var adBoost = Offer(parent, "AdProdBoost", "Ad boost", "{{Action}} to double production for 4 hours.", "Watch ad", "prodbonus=2,4");
        adBoost.AdPurchasable = true;
        list.Add(adBoost);

        var adCoins = Offer(parent, "AdCoins", "Ad coins", "{{Action}} for 2 coins.", "Watch ad", "coins=2");
        adCoins.AdPurchasable = true;
        list.Add(adCoins);

        return list;
    }

    // The In-App tab: real-money offers, then the rewards the four social tasks bind to.
    static List<Item_IAP> BuildInAppOffers(Transform parent)
    {
        var list = new List<Item_IAP>();

        var pouch = Offer(parent, "CoinPouch", "Coin pouch", "20 coins.", "$0.99", "coins=20");
        pouch.ProductId = "coins_20";
        pouch.ProductIdGoogle = AppId + ".coins_20";
        list.Add(pouch);

        var chest = Offer(parent, "CoinChest", "Coin chest", "100 coins.", "$0.99", "coins=100");
        chest.ProductId = "coins_100";
        chest.ProductIdGoogle = AppId + ".coins_100";
        list.Add(chest);

        var forever = Offer(parent, "ProdForever", "Double production", "All turrets produce twice the biomass, for good.", "$2.99", "prodbonus=2");
        forever.ProductId = "prod_x2";
        forever.ProductIdGoogle = AppId + ".prod_x2";
        Setting(forever, true);
        list.Add(forever);

        var starter = Offer(parent, "StarterPack", "Starter pack", "30 coins and three turrets of your newest kind.", "$2.99", "coins=30", "tower=3");
        starter.ProductId = "starter_pack";
        starter.ProductIdGoogle = AppId + ".starter_pack";
        starter.ProductType = ProductType.NonConsumable;
        starter.Data.Type = ProductType.NonConsumable;
        list.Add(starter);

        var taskCoins10 = Offer(parent, "TaskCoins10", "Thank you!", "{{Action}} and get 10 coins.", "Task", "coins=10");
        taskCoins10.AdPurchasable = true;
        list.Add(taskCoins10);

        var taskCrate = Offer(parent, "TaskCrate", "Biomass crate", "{{Action}} and get 5,000 biomass.", "Task", "biomaas=5000");
        taskCrate.AdPurchasable = true;
        list.Add(taskCrate);

        var taskBiomass = Offer(parent, "TaskBiomass", "Biomass gift", "{{Action}} to double your biomass.", "Task", "biomassX=2");
        taskBiomass.AdPurchasable = true;
        list.Add(taskBiomass);

        var taskDoubler = Offer(parent, "TaskCoinDoubler", "Coin doubler", "{{Action}} to double your coins.", "Task", "coinsX=2");
        taskDoubler.AdPurchasable = true;
        list.Add(taskDoubler);

        var taskTower = Offer(parent, "TaskTower", "Turret gift", "{{Action}} for a free turret.", "Task", "tower");
        taskTower.AdPurchasable = true;
        list.Add(taskTower);

        return list;
    }

    // Promo codes (In-App tab's code field) and the two Konami sequences (UIGame): once each.
    static void BuildCodeOffers(Transform parent)
    {
        var bonus5 = Offer(parent, "CodeBonus5", "Bonus", "5 free coins.", "Code", "coins=5");
        bonus5.Codes = new[] { "BONUS5" };
        bonus5.ProductType = ProductType.NonConsumable;
        bonus5.Data.Type = ProductType.NonConsumable;

        var konami1 = Offer(parent, "Konami1", "Secret 1", "10 secret coins.", "Code", "coins=10");
        konami1.Codes = new[] { "__KONAMI1" };
        konami1.ProductType = ProductType.NonConsumable;
        konami1.Data.Type = ProductType.NonConsumable;

        var konami2 = Offer(parent, "Konami2", "Secret 2", "10,000 secret biomass.", "Code", "biomaas=10000");
        konami2.Codes = new[] { "__KONAMI2" };
        konami2.ProductType = ProductType.NonConsumable;
        konami2.Data.Type = ProductType.NonConsumable;
    }

    // The missions' reward: the claim button says "+1 Coin".
    static Item_IAP BuildRewardOffers(Transform parent)
    {
        return Offer(parent, "MissionCoin", "+1 Coin", "One coin.", "Mission", "coins=1");
    }

    // Listed in order; the mission list shows the first three unclaimed ones whose prerequisite is fulfilled.
    static void BuildMissions(Transform parent, Item_IAP reward)
    {
        var list = new List<Mission>();
        var fuse5 = MakeMission(parent, list, "Fuse5", "Fusion rookie", "Fuse 5 turrets.", reward, null,
            Mission.Parameter.Variables.MergeCount, 5);
        fuse5.AndroidId = "achievement_fusion_rookie";
        var pods10 = MakeMission(parent, list, "Pods10", "Pod cracker", "Open 10 drop pods.", reward, null,
            Mission.Parameter.Variables.TotalPodsOpened, 10);
        var buy3 = MakeMission(parent, list, "Buy3", "Arms dealer", "Buy 3 turrets with biomass.", reward, null,
            Mission.Parameter.Variables.BioTowerCount, 3);
        var fuse25 = MakeMission(parent, list, "Fuse25", "Fusion expert", "Fuse 25 turrets.", reward, fuse5,
            Mission.Parameter.Variables.MergeCount, 25);
        fuse25.AndroidId = "achievement_fusion_expert";
        MakeMission(parent, list, "Level4", "Heavy artillery", "Reach turret level 4.", reward, null,
            Mission.Parameter.Variables.MaxTowerLevel, 4);
        MakeMission(parent, list, "CoinUpgrade", "Investor", "Buy an upgrade with coins.", reward, null,
            Mission.Parameter.Variables.CoinUpgradeCount, 1);
        MakeMission(parent, list, "Biomass10k", "Biomass hoarder", "Earn 10k biomass in total.", reward, buy3,
            Mission.Parameter.Variables.TotalBiomass, 10000);
        MakeMission(parent, list, "Income100", "Production line", "Earn 100 biomass a second.", reward, null,
            Mission.Parameter.Variables.BioIncome, 100);
        MakeMission(parent, list, "Unique4", "Collector", "Have 4 kinds of turret at once.", reward, null,
            Mission.Parameter.Variables.UniqueTowers, 4);
        MakeMission(parent, list, "Pods50", "Pod veteran", "Open 50 drop pods.", reward, pods10,
            Mission.Parameter.Variables.TotalPodsOpened, 50);
        MakeMission(parent, list, "Coins10", "Coin saver", "Earn 10 coins in total.", reward, null,
            Mission.Parameter.Variables.TotalCoins, 10);
        MakeMission(parent, list, "CoinTower", "Big spender", "Buy a turret with coins.", reward, null,
            Mission.Parameter.Variables.CoinTowerCount, 1);
        var round8 = MakeMission(parent, list, "Round8", "Conqueror", "Reach turret level 8 in one round.", reward, null,
            Mission.Parameter.Variables.GameTowerLevel, 8);
        round8.AndroidId = "achievement_conqueror";
        var supporter = MakeMission(parent, list, "Supporter", "Supporter", "Buy an offer for real money.", reward, null,
            Mission.Parameter.Variables.IAPUpgradeCount, 1);
        supporter.ShowWhenComplete = true;
        var restart = MakeMission(parent, list, "Restart1", "Big bang", "Recreate the universe.", reward, round8,
            Mission.Parameter.Variables.RestartCount, 1);
        restart.AndroidId = "achievement_big_bang";
        restart.ShowWhenComplete = true;

        // Two counts at once: the progress reads as a percentage.
        var veteran = MakeMission(parent, list, "Veteran", "Veteran", "Fuse 100 turrets and open 100 drop pods.", reward, fuse25,
            Mission.Parameter.Variables.MergeCount, 100);
        veteran.Parameters = new[]
        {
            Param(Mission.Parameter.Variables.MergeCount, 100),
            Param(Mission.Parameter.Variables.TotalPodsOpened, 100),
        };
        veteran.AndroidId = "achievement_veteran";

        missionManager.Items = list.ToArray();
    }

    // One offer with Unity's defaults filled in: sold for nothing until a price is set (-1 = not in that currency).
    static Item_IAP Offer(Transform parent, string fileId, string name, string description, string costStr, params string[] commands)
    {
        var item = Node<Item_IAP>(fileId, parent);
        item.FileId = fileId;
        item.Data = new Item_IAP.InAppData();
        item.Data.Name = name;
        item.Data.Description = description;
        item.Data.CostStr = costStr;
        item.Data.Type = ProductType.Consumable;
        item.ProductType = ProductType.Consumable;
        item.Thumbnail = blankSprite;
        item.BiomassCost = -1;
        item.CoinCost = -1;
        item.Codes = NoCodes;
        item.Commands = commands;
        item.Requirements = new Item_IAP.RequirementsData();
        item.Recommendations = new Item_IAP.RequirementsData();
        item.Bonus = new Item_IAP.BonusSchedule();
        item.Bonus.BonusFactor = 1f;
        return item;
    }

    // A setting-type upgrade: bought once, re-applied on load, listed as done when showWhenUnlocked.
    static void Setting(Item_IAP item, bool showWhenUnlocked)
    {
        item.ProductType = ProductType.NonConsumable;
        item.Data.Type = ProductType.NonConsumable;
        item.IsPersistent = true;
        item.ShowWhenUnlocked = showWhenUnlocked;
    }

    static TURL UrlTask(Transform parent, string fileId, string name, string callToAction, string url)
    {
        var task = Node<TURL>(fileId, parent);
        task.FileID = fileId;
        task.Name = name;
        task.CallToAction = callToAction;
        task.Icon = blankSprite;
        task.AndroidURL = url;
        return task;
    }

    static Mission MakeMission(Transform parent, List<Mission> list, string fileId, string name, string description, Item_IAP reward,
        Mission prerequisite, Mission.Parameter.Variables variable, float count)
    {
        var mission = Node<Mission>(fileId, parent);
        mission.FileId = fileId;
        mission.Name = name;
        mission.Description = description;
        mission.Icon = blankSprite;
        mission.Reward = reward;
        mission.Prerequisite = prerequisite;
        mission.Parameters = new[] { Param(variable, count) };
        list.Add(mission);
        return mission;
    }

    static Mission.Parameter Param(Mission.Parameter.Variables variable, float count)
    {
        var parameter = new Mission.Parameter();
        parameter.Variable = variable;
        parameter.Count = count;
        return parameter;
    }
}
