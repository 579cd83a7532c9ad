/*
 * Displays one shop row for an IAP item. LateUpdate rebuilds its description, buy label, button
 * state, glow, notification and sale badges every frame from the item, the purchase manager and
 * the current currency, rewriting the label only when a numeric key in cost changes. A reward
 * overlay from SetRewardPurchasable routes success back through BuyReward as a free purchase.
 * NotifyUpgrade nests the replaced row and animates it away over 0.3 seconds.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UISInApp_Item : MonoBehaviour
{
    public UIShop Shop;

    public UIRewardOverlay RewardOverlayPrefab;

    public Image Icon;
    public Text TXT_Title;
    public Text TXT_Description;

    public Button BTN_Buy;
    public Image ICO_Buy;
    public Text TXT_Buy;

    public Text TXT_PrereqTitle;

    public Transform GlowTransform;

    public Sprite Sprite_AdCurrency;
    public Sprite Sprite_ReviewCurrency;
    public Sprite Sprite_BioCurrency;
    public Sprite Sprite_CoinCurrency;
    public Sprite Sprite_IAPCurrency;

    public Image ICO_Notification;
    public Image ICO_Sale;
    public Text ICO_SaleText;
    public Text ICO_SaleTimerText;

    private ColorBlock initialColours;

    public RectTransform PanelTransform;
    public RectTransform PrereqTransform;

    /// <summary>
    /// Change key for TXT_Buy; -9999 forces the first write. Timers use -999 minus minutes, task
    /// and claim shift their counts by -5000 and -3000, and paid items hash the price string.
    /// </summary>
    private long cost = -9999;

    private UISInApp_Item previous;
    private float previousTime;

    private UISInApp.BuyButtonData btnData;

    public Item_IAP Item;

    public string Currency;

    public UIRewardOverlay RewardUI;

    
    public void Awake()
    {
        initialColours = BTN_Buy.colors;
    }

    public void Initialise(UIShop shop, Item_IAP item, string currency)
    {
        Shop = shop;
        Item = item;
        Currency = currency;

        if (Item != null)
        {
            if (TXT_Title != null)
            {
                TXT_Title.text = Item.Data.Name;
            }
            if (Icon != null)
            {
                Icon.sprite = Item.Thumbnail;
            }
        }
        // Activating also lays out the prerequisite tag.
        SetActive(true);

        UpdateText();
    }
    
    public void SetRewardPurchasable(TaskItem task)
    {
        // Any existing overlay is destroyed first, so passing null just removes it.
        if (RewardUI != null)
        {
            Destroy(RewardUI.gameObject);
            RewardUI = null;
        }
        if (task != null)
        {
            RewardUI = RewardOverlayPrefab.Instantiate(transform, Currency != "task" && Currency != "claim", false);
            // This row is the overlay's purchase target, so a successful reward arrives as
            // BuyReward.
            RewardUI.Initialise(task, this);
        }
        UpdateText();
    }

    void UpdateText()
    {
    }

    public void NotifyUpgrade(UISInApp_Item _previous)
    {
        Debug.Log("Upgraded from " + _previous + " to " + this);
        previous = _previous;
        previousTime = Time.time;
        // Adds the old row as a child; LateUpdate then animates and destroys it.
        UISInApp.AppendPrevious(previous.transform as RectTransform, transform as RectTransform);
    }

    public TaskItem GetTask()
    {
        return RewardUI != null ? RewardUI.Task : null;
    }

    Sprite GetIcon(string currency)
    {
        switch (currency)
        {
            case "task":
                var task = GetTask();
                return task != null ? task.Icon : null;
            case "bio": return Sprite_BioCurrency;
            case "coin": return Sprite_CoinCurrency;
            case "$": return Sprite_IAPCurrency;
            default: return null;
        }
    }

    public void LateUpdate()
    {
        // Handle transition out animation, if we are the result of an 'upgrade':
        if (previous != null)
        {
            float delta = Time.time - previousTime;
            // Over 0.3 s the progress is eased, and the old row is destroyed once the eased value
            // reaches 1.
            float plerp = Mathf2.Unlerp(0, 0.3f, delta);
            float plerp2 = Easing.PowerOut(0, 1, 2, Easing.PowerIn(0, 1, 3, plerp));

            UISInApp.UpdatePrereqPanel(plerp2, previous.transform as RectTransform, previous.PanelTransform, PanelTransform);
            if (plerp2 >= 1)
            {
                Destroy(previous.gameObject);
                previous = null;
            }
        }

        var pmanager = Scene.Instance.Purchases;
        var itemData = Item.Data;
        var task = GetTask();

        DateTime endTime = pmanager.GetItemEndTime(Item);

        var currency = Currency;
        bool isSale = false;
        float saleBonus = 1;
        int saleDuration = 0;
        Item.GetBonusData(out saleBonus, out saleDuration);

        if (TXT_Description != null)
        {
            var s = itemData.Description;
            if (s.StartsWith("{{Action}}"))
            {
                // {{Action}} becomes the task's call to action, else Purchase for real money or
                // Get otherwise, e.g. "{{Action}} 2x speed" priced in coin shows "Get 2x speed".
                s = ((task != null && task.CallToAction != null) ? task.CallToAction : currency == "$" ? "Purchase" : "Get") + s.Substring("{{Action}}".Length);
            }
            // A SALE prefix is stripped from the text and turns on the sale badge.
            if (s.StartsWith("SALE"))
            {
                isSale = true;
                s = s.Substring(4).Trim();
            }
            TXT_Description.text = s;
        }

        // Complete means a bought non-consumable, a timed item still running or an auto-purchased
        // one; currencies other than real money then show as done.
        bool complete = (Item.ProductType == ProductType.NonConsumable && Item.PurchaseCount > 0) || endTime > DateTime.Now || Item.AutoPurchased;
        if (complete && currency != "$") currency = "done";

        // An end time of DateTime.MaxValue shows no countdown.
        if (endTime > DateTime.Now && endTime < DateTime.MaxValue)
        {
            var diff = endTime - DateTime.Now;
            // The key uses the minutes component, or rounded seconds when that is 0, so the label
            // ticks each second under a minute: 45 s left keys -1044 and reads 45s, and 1 h 30 min
            // keys -1029 and reads 1h 30m.
            int minutes = diff.Minutes;
            if (minutes < 1)
            {
                minutes = Mathf.RoundToInt((float)diff.TotalSeconds);
            }
            if (Changed(ref cost, (-999 - minutes)))
            {
                TXT_Buy.text = diff.TotalMinutes < 1 ? diff.TotalSeconds.ToString("00") + "s" :
                    diff.TotalHours < 1 ? diff.Minutes.ToString("00") + "m" :
                    Mathf.Floor((float)diff.TotalHours) + "h " + diff.Minutes.ToString("00") + "m";
            }
        }
        else
        {
            // Unlisted currencies key on the hash of their name.
            long newCost = currency.GetHashCode();
            switch (currency)
            {
                case "free": newCost = 0; break;
                case "bio": newCost = Item.BiomassCost; break;
                case "coin": newCost = Item.CoinCost; break;
                case "task": newCost = task.CompleteCount * 10 + task.ClaimedCount - 5000; break;
                case "claim": newCost = task.ClaimedCount - 3000; break;
                // Price string hash plus the completion flag, so the label rewrites when the item
                // becomes unlocked.
                case "$": newCost = Item.Data.CostStr.GetHashCode() + complete.GetHashCode(); break;
            }
            if (Changed(ref cost, newCost))
            {
                TXT_Buy.text =
                    Item.AutoPurchased ? "Complete" :
                    currency == "claim" ? "Claim" :
                    currency == "task" ? task == null ? string.Empty : task.Name :
                    currency == "coin" ? UIGame.StringifyCost(Item.CoinCost) :
                    currency == "bio" ? UIGame.StringifyCost(Item.BiomassCost) :
                    currency == "$" ? (complete ? "Unlocked" : itemData.CostStr) :
                    currency == "free" ? "Free" :
                    currency == "done" ? "Unlocked" :
                    "---";
            }
        }

        bool canBuy = Shop.CanBuyItem(Item, currency);
        UISInApp.UpdateGlow(GlowTransform, currency == "claim" || currency == "free");
        // The button counts as buyable only when not complete, and shows no icon once complete.
        UISInApp.UpdateBuyButton(BTN_Buy, TXT_Buy, ICO_Buy, initialColours, currency, complete, !complete && canBuy, complete ? null : GetIcon(currency), ref btnData);

        var buyPos = BTN_Buy.transform.localPosition;
        // Depth steps -0.4 per sibling index, e.g. the row at index 3 sits at z -1.2.
        buyPos.z = transform.GetSiblingIndex() * -0.4f;
        BTN_Buy.transform.localPosition = buyPos;

        if (ICO_Notification != null)
        {
            ICO_Notification.gameObject.SetActive(Shop.IsItemNoteworthy(this));
        }

        if (ICO_Sale != null)
        {
            // The sale badge shows only while the item is affordable and either marked SALE or
            // boosted; a bonus of 1.25 with no override reads +25%.
            ICO_Sale.gameObject.SetActive(canBuy && (isSale || saleBonus > 1.0f));
            if (ICO_SaleText != null && ICO_Sale.gameObject.activeSelf)
            {
                ICO_SaleText.text = isSale ? "SALE" :
                    saleBonus > 1.0f ? !string.IsNullOrEmpty(Item.Bonus.SaleTxtOverride) ? Item.Bonus.SaleTxtOverride : "+" + ((saleBonus - 1.0f) * 100.0f).ToString() + "%" :
                    string.Empty;
                ICO_SaleTimerText.text = string.Format("{0} hours left", saleDuration);
            }
        }
    }

    public void Buy()
    {
        // Items whose recommendations are unmet go to the shop's warning instead of buying.
        if (!Item.RecommendationsMet)
        {
            Shop.ShowNotRecommended(this);
        }
        else
        {
            Shop.BuyItem(this);
        }
    }

    public void BuyReward()
    {
        Shop.BuyItem(this, "free");
    }

    /// <summary>
    /// Stores value and reports whether it differed from the old one.
    /// </summary>
    static bool Changed(ref long dest, long value)
    {
        if (dest == value)
        {
            return false;
        }
        dest = value;
        return true;
    }
    static bool Changed(ref int dest, int value)
    {
        if (dest == value)
        {
            return false;
        }
        dest = value;
        return true;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
        // Layout runs only with exactly two children, so a row holding a nested old row from
        // NotifyUpgrade keeps the offset being animated.
        if (active && transform.childCount == 2)
        {
            var prTrans = PrereqTransform;
            var rectTrans = PanelTransform;
            var rectOfs = rectTrans.offsetMin;
            if (!string.IsNullOrEmpty(Item.PrereqShortName))
            {
                // A prerequisite name shifts the panel right by 40 to reveal the tag.
                rectOfs.x = UISInApp.PrereqPanelOffset;
                TXT_PrereqTitle.text = Item.PrereqShortName;
                prTrans.gameObject.SetActive(true);
            }
            else
            {
                rectOfs.x = 0;
                prTrans.gameObject.SetActive(false);
            }
            rectTrans.offsetMin = rectOfs;
        }
    }
}
