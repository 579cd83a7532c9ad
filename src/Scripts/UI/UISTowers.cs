/*
 * Tower shop tab: keeps one UISTowers_Item row per unlocked tower type, checks and charges bio or
 * coin prices, and spawns bought towers through Game. RequireItems builds the type list on first
 * use, resizes the rows and moves the ad reward onto the newest unlocked row. Activate, Serialize
 * and UpdateNotificationIcon call it. Serialize reads and writes per-type buy counts, merge counts
 * and golden state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISTowers : UITab
{
    public AudioSourceRandomizer Sound_PurchaseDefault;

    public TowerType[] AllTowerTypes;

    public List<UISTowers_Item> Items;

    public UISTowers_Item ItemPrefab;

    public RectTransform ItemListParent;

    public DLG_Confirm DLG_GetMoreCoins;

    public int UnlockedTowersId {
        // Tower level minus 4, clamped to a valid type index: level 6 gives 2, while level 3 or no
        // game gives 0.
        get { return Game == null || Game.GameStats == null ? 0 : Mathf.Clamp(Game.GameStats.GameTowerLevel - 4, 0, AllTowerTypes.Length - 1); }
    }
    public int MaxTowerId { get { return Game.GameStats.MaxTowerLevel; } }

    private int oldUnlockedTowersId = 0;
    private int oldMaxTowerLevel = 0;

    public void RequireItems(int unlockedCount = -1)
    {
        // Built from every stage's tower types except those of the last stage.
        if (AllTowerTypes == null || AllTowerTypes.Length == 0)
        {
            var types = new List<TowerType>();
            for (int i = 0; i < Game.Stages.Length - 1; i++)
            {
                types.AddRange(Game.Stages[i].TowerTypes);
            }
            AllTowerTypes = types.ToArray();
        }
        try
        {
            if (unlockedCount == -1)
            {
                unlockedCount = UnlockedTowersId + 1;
            }
            // Rows past the unlocked count are destroyed from the end; new rows are capped by the
            // number of types and bound to their index.
            while (Items.Count > unlockedCount && Items.Count > 0)
            {
                var item = Items[Items.Count - 1];
                Destroy(item.gameObject);
                Items.RemoveAt(Items.Count - 1);
            }
            while (Items.Count < unlockedCount && Items.Count < AllTowerTypes.Length)
            {
                var tvis = ItemPrefab.Instantiate(ItemListParent, false, false);
                tvis.SetValue(new Item(this, Items.Count));
                tvis.gameObject.SetActive(true);
                Items.Add(tvis);
            }

            // The ad reward goes on the row at UnlockedTowersId, and only from index 1; a previous
            // reward row is cleared when the target changes.
            bool rewardAvailable = AdTask != null && AdTask.GetIsReady() && UnlockedTowersId >= 1;
            UISTowers_Item rewardTarget = rewardAvailable ? Items[UnlockedTowersId] : null;
            if (RewardItem != null && RewardItem != rewardTarget)
            {
                RewardItem.SetRewardPurchasable(null);
                RewardItem = null;
            }
            if (rewardTarget != null && RewardItem == null)
            {
                RewardItem = rewardTarget;
                RewardItem.SetRewardPurchasable(AdTask);
            }
        } catch (Exception e)
        {
            Debug.LogError("Error in RequireItems: " + e);
        }
    }

    /// <summary>
    /// Row data, resolved by index into the shop's AllTowerTypes on each read.
    /// </summary>
    public class Item
    {
        public UISTowers Shop;
        public int TowerId;

        public Item(UISTowers shop, int id)
        {
            Shop = shop;
            TowerId = id;
        }

        public TowerType Type {
            get { return Shop.AllTowerTypes[TowerId]; }
        }

        public string Name {
            get { return Type.Name; }
        }

        public Sprite Thumbnail {
            get { return Type.Thumbnail; }
        }

        public float AverageIncome {
            get { return Type.EstimateAverageIncome(); }
        }
        public string AverageIncomeStr{ get { return UIGame.StringifyCost(AverageIncome); } }

        public int BuyCountBio {
            get { return Type.BuyCountBio; }
        }

        public int BuyCountCoin {
            get { return Type.BuyCountCoin; }
        }

        public int MergeCount {
            get { return Type.MergeCount; }
        }

        public int BuyCount {
            get { return BuyCountCoin + BuyCountBio; }
        }

        public int BuildCount { get { return BuyCount + MergeCount; } }

        public long CostBio {
            // Price grows 15% per purchase in that currency only: base 100 after 3 bio buys costs
            // floor(100×1.15³) = 152.
            get { return (long)Math.Floor(Type.CostBio * Mathf.Pow(1.15f, BuyCountBio)); }
        }

        public long CostCoin {
            get { return (long)Math.Floor(Type.CostCoin * Mathf.Pow(1.15f, BuyCountCoin)); }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public Game Game
    {
        get { return Scene.Instance.Game; }
    }

    public void Awake()
    {
        // The template row is hidden so only instantiated copies appear.
        ItemPrefab.gameObject.SetActive(false);
        base.Awake();
    }

    public override void Activate()
    {
        base.Activate();
        RequireItems();
    }

    public void Update()
    {
        base.Update();
    }

    public bool CanBuyItem(Item item, string currency)
    {
        var game = Game;
        if (game == null) return false;
        // Claim and free need only an item; bio and coin compare the current price to the balance;
        // other currencies fail.
        switch (currency)
        {
            case "claim":
            case "free":
                return item != null;
            case "bio":
                return item != null && item.CostBio <= game.BioMass;
            case "coin":
                return item != null && item.CostCoin <= game.Coins;
            default:
                return false;
        }
    }

    public bool BuyItem(UISTowers_Item itemVis, string currency, bool confirmed = false)
    {
        var item = itemVis.Item;
        if (!CanBuyItem(item, currency))
        {
            // Only a failed coin purchase offers a way to get more coins.
            switch (currency)
            {
                case "coin":
                    DLG_GetMoreCoins.Show();
                    break;
            }
            return false;
        }
        // The first coin tower needs confirmation: this call returns false, and on yes the dialog
        // re-enters with confirmed set.
        if (currency == "coin" && !confirmed && Game.GameStats.CoinTowerCount == 0)
        {
            Game.DLG_CoinPurchase.Show(result => { if (result) BuyItem(itemVis, currency, true); });
            return false;
        }
        bool isFree = currency == "free" || currency == "claim";
        // Nothing is charged when the tower fails to spawn.
        if (Game.SpawnTower(item.Type, isFree) == null)
        {
            return false;
        }

        switch (currency)
        {
            case "claim":
            case "free":
                break;
            case "bio":
                Game.NotifyBioMassConsume(item.CostBio);
                break;
            case "coin":
                Game.NotifyCoinConsume(item.CostCoin);
                break;
            default:
                Debug.LogError("Unable to buy tower with " + currency);
                break;
        }

        Game.GameStats.NotifyTowerPurchase(item.Type, currency);

        UpdateNotificationIcon();

        if (Sound_PurchaseDefault != null)
        {
            Sound_PurchaseDefault.Play();
        }

        return true;
    }

    public TAdvert AdTask;

    public UISTowers_Item RewardItem;

    public void Serialize(Serializer serializer)
    {
        // Ensures AllTowerTypes is built before indexing it.
        RequireItems();
        var types = AllTowerTypes;
        // Data up to version 3 holds one fewer tower type.
        int count = serializer.Version <= 3 ? types.Length - 1 : types.Length;
        for (int i = 0; i < count; i++)
        {
            var type = types[i];
            // Each value is passed to SerializeInline and its result assigned back, so the same
            // lines serve reading and writing.
            type.BuyCountBio = serializer.SerializeInline(type.BuyCountBio);
            type.BuyCountCoin = serializer.SerializeInline(type.BuyCountCoin);
            type.MergeCount = serializer.SerializeInline(type.MergeCount);
            if (serializer.Version >= 12)
            {
                // From version 12, golden state is stored as a byte widened to short.
                type.GoldenState = (TowerType.GoldenStates)(byte)serializer.SerializeInline((short)(byte)type.GoldenState);
            }
            // When loading version 12 or older, Enabled is downgraded to Unlocked.
            if (serializer.IsReading && serializer.Version <= 12 && type.GoldenState == TowerType.GoldenStates.Enabled)
            {
                type.GoldenState = TowerType.GoldenStates.Unlocked;
            }
        }
    }

    public bool IsItemNoteworthy(Item item)
    {
        if (RewardItem != null && RewardItem.Item == item)
        {
            return true;
        }
        // Otherwise an item is noteworthy when it was never bought, is beyond the first type, is
        // the newest unlocked one and is affordable with bio.
        return item.BuyCount == 0 && item.TowerId > 0 && item.TowerId == UnlockedTowersId && CanBuyItem(item, "bio");
    }

    public override void UpdateNotificationIcon()
    {
        RequireItems();
        int count = 0;
        // The badge counts only while the tab is closed, so opening the tab clears the badge.
        if (!IsActive)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (IsItemNoteworthy(Items[i].Item))
                {
                    count++;
                }
            }
        }
        ICO_Notification.gameObject.SetActive(count > 0);
    }
}
