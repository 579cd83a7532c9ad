/*
 * Drives one row of the tower shop. SetValue binds a UISTowers.Item, and each LateUpdate re-reads
 * that item and its TowerType to refresh the icon, gold styling, counts, buy buttons and
 * notification dot. Purchases go through the Shop with a currency string: "bio", "coin" or "free".
 * A successful bio or coin purchase stamps buyTime, and the icon wobble animates from that time.
 * An optional reward overlay, made from a prefab by SetRewardPurchasable, lets a task pay for the
 * item through BuyReward.
 */
using Ext;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISTowers_Item : MonoBehaviour
{
    public UISTowers Shop;
    public UIRewardOverlay RewardOverlayPrefab;
    public Image Icon;

    public Text TXT_Title;
    public Text TXT_Description;
    public Text TXT_PurchasedCount;

    public Button BTN_BuyBio;
    private Text TXT_BuyBio;

    public Button BTN_BuyCoin;
    private Text TXT_BuyCoin;

    public Text TXT_BuildCount;

    public Image Notification;

    public Material GoldUIMaterial;
    public Color GoldColour = new Color(1f, 0.80f, 0.2f, 1f);
    public RectTransform GoldenMarker;
    public Button BTN_GoldToggle;

    public UISTowers.Item Item;
    public UIRewardOverlay RewardUI;
    public TaskItem Task;


    public TowerType Type { get { return Item.Type; } }
    public void SetValue(UISTowers.Item value)
    {
        Item = value;
        if (Item != null)
        {
            if (TXT_Title != null) TXT_Title.text = Item.Name;
            UpdateDescription();
        }
    }

    /// <summary>
    /// Replaces any existing overlay: the old one is destroyed first, and a null task leaves none.
    /// The new overlay is moved to second-to-last among its siblings, so the child that was last
    /// stays drawn above it.
    /// </summary>
    public void SetRewardPurchasable(TaskItem task)
    {
        if (RewardUI != null)
        {
            Destroy(RewardUI.gameObject);
            RewardUI = null;
        }
        if (task != null)
        {
            RewardUI = RewardOverlayPrefab.Instantiate(transform, true, false);
            RewardUI.Initialise(task, this);
            RewardUI.transform.SetSiblingIndex(RewardUI.transform.parent.childCount - 2);
        }
    }

    private float buyTime;
    public float TimeSinceBuy { get { return Time.time - buyTime; } }

    /// <summary>
    /// The -999 sentinels make the first comparison in LateUpdate differ, so the labels get
    /// written. After that, Changed updates them only when the item's value moves.
    /// </summary>
    private int buyCount = -999;
    private int buildCount = -999;
    private long costBio = -999;
    private long costCoin = -999;

    private UISInApp.BuyButtonData buttonData;


    public void OnEnable()
    {
        if (Item != null)
        {
            UpdateDescription();
        }
    }

    private void UpdateDescription()
    {
        if (TXT_Description != null)
        {
            // Towers with any golden state (unlocked or enabled) get " x2" after the income,
            // giving text of the form "+<income>/s x2".
            TXT_Description.text = "+" + Item.AverageIncomeStr + "/s" + (Type.GoldenState != TowerType.GoldenStates.None ? " x2" : string.Empty);
        }
    }

    public void LateUpdate()
    {
        Icon.sprite = Item.Thumbnail;

        bool hasGoldOption = Type.GoldenState != TowerType.GoldenStates.None;
        bool goldEnabled = Type.GoldenState == TowerType.GoldenStates.Enabled;

        float timeSince = TimeSinceBuy;
        // The scale wobble decays after a purchase as 0.3·sin(50t)·0.008^t. At t=0.5 the damping
        // 0.008^0.5 ≈ 0.089 limits the swing to about ±2.7%, and by t=1 it is under ±0.24%.
        Icon.transform.localScale = Vector3.one * (1f - 0.3f * Mathf.Sin(timeSince * 50) * Mathf.Pow(0.008f, timeSince));

        if (Type != null)
        {
            Icon.material = hasGoldOption ? GoldUIMaterial : null;
        }
        if (GoldenMarker != null)
        {
            GoldenMarker.gameObject.SetActive(goldEnabled);
        }
        // The property is written only when it differs from the wanted value, so no change is made
        // on frames where it already matches.
        if (BTN_GoldToggle != null && BTN_GoldToggle.interactable != hasGoldOption)
        {
            BTN_GoldToggle.interactable = hasGoldOption;
        }
        if (TXT_Title != null)
        {
            TXT_Title.color = goldEnabled ? GoldColour : Color.white;
        }
        if (TXT_Description != null)
        {
            TXT_Description.color = hasGoldOption ? GoldColour : Color.white;
        }

        if (TXT_PurchasedCount != null && Changed(ref buyCount, Item.BuyCount))
        {
            TXT_PurchasedCount.text = string.Format(Scene.Instance.Translations.PurchasedCount, buyCount.ToString());
        }
        if (TXT_BuildCount != null && Changed(ref buildCount, Item.BuildCount))
        {
            TXT_BuildCount.text = string.Format(Scene.Instance.Translations.BuiltCount, buildCount.ToString());
        }

        if (BTN_BuyBio != null)
        {
            // The enabled state is recomputed every frame against current balances. The cost text
            // is rebuilt only when the cost changes, and its Text child is looked up lazily,
            // inactive children included.
            SetButtonEnabled(BTN_BuyBio, Shop.CanBuyItem(Item, "bio"));
            if (Changed(ref costBio, Item.CostBio))
            {
                if (TXT_BuyBio == null) TXT_BuyBio = BTN_BuyBio.GetComponentInChildren<Text>(true);
                TXT_BuyBio.text = UIGame.StringifyCost(costBio);
            }
        }
        if (BTN_BuyCoin != null)
        {
            SetButtonEnabled(BTN_BuyCoin, Shop.CanBuyItem(Item, "coin"));
            if (Changed(ref costCoin, Item.CostCoin))
            {
                if (TXT_BuyCoin == null) TXT_BuyCoin = BTN_BuyCoin.GetComponentInChildren<Text>(true);
                TXT_BuyCoin.text = UIGame.StringifyCost(costCoin);

            }
        }

        if (Notification != null)
        {
            Notification.gameObject.SetActive(Shop.IsItemNoteworthy(Item));
        }
    }

    public void ToggleGolden()
    {
        if (Type.GoldenState == TowerType.GoldenStates.None) return; // has no effect
        // Flips between Enabled and Unlocked, then passes the type to the game's UpdateGoldStates.
        Type.GoldenState = Type.GoldenState == TowerType.GoldenStates.Enabled ? TowerType.GoldenStates.Unlocked : TowerType.GoldenStates.Enabled;
        Shop.Game.UpdateGoldStates(Type);
    }

    private void SetButtonEnabled(Button btn, bool enable)
    {
        // Both buy buttons pass the same buttonData field by reference.
        UISInApp.UpdateBuyButtonEnabled(btn, string.Empty, false, enable, ref buttonData);
    }

    public void BuyBio()
    {
        // buyTime is stamped only when the Shop reports success, so a failed purchase doesn't
        // wobble the icon.
        if (Shop.BuyItem(this, "bio", false))
        {
            buyTime = Time.time;
        }
    }
    public void BuyCoin()
    {
        if (Shop.BuyItem(this, "coin", false))
        {
            buyTime = Time.time;
        }
    }
    public void BuyReward()
    {
        // Reward purchases leave buyTime alone, so they trigger no wobble.
        Shop.BuyItem(this, "free", false);
    }


    /// <summary>
    /// Returns true and stores the new value only when it differs from the cached one.
    /// </summary>
    private static bool Changed(ref long dest, long value)
    {
        if (dest == value) return false;
        dest = value;
        return true;
    }
    private static bool Changed(ref int dest, int value)
    {
        if (dest == value) return false;
        dest = value;
        return true;
    }
}
