/*
 * Shop tab that lists Item_IAP entries as UISInApp_Item visuals. Each visual is tagged with a
 * currency string from GetCurrency: "coin", "bio", "free", "$" for store products, "task" or
 * "claim" when a task pays, or "-" when the item can't be bought. RefreshList keeps the visuals in
 * item order by reusing, inserting or destroying them. Tasks that pay for items are paired with
 * items in a TaskPurchaseBridge: NotifyTaskEnabled picks the item, and RefreshList links the pair
 * to that item's visual. The tab icon lights when the set of noteworthy items differs from the one
 * recorded when the tab was last closed.
 */
using Ext;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIShop : UITab
{
    public Item_IAP[] Items;

    public AudioSourceRandomizer Sound_PurchaseDefault;
    protected List<UISInApp_Item> visuals = new List<UISInApp_Item>();
    public UISInApp_Item ItemPrefab;
    public UISInApp_Item ItemPremiumPrefab;
    public RectTransform ItemListParent;

    public DLG_MessageBox DLG_NotRecommended;

    public int LastNotificationHash;

    public bool EnableCurrency_Bio = true;
    public bool EnableCurrency_Coin = true;
    public bool EnableCurrency_Rewards = true;
    public bool EnableCurrency_IAP = true;

    private TaskPurchaseBridge<Item_IAP, UISInApp_Item> taskPurchasables = new TaskPurchaseBridge<Item_IAP, UISInApp_Item>();

    public Game Game { get { return Scene.Instance.Game; } }

    public void Awake()
    {
        // Hides the template prefabs so they don't show in the list themselves.
        ItemPrefab.gameObject.SetActive(false);
        ItemPremiumPrefab.gameObject.SetActive(false);
        base.Awake();
    }


    public override void Activate()
    {
        base.Activate();
        RefreshList();
    }
    public override void Deactivate()
    {
        // Records a snapshot of the noteworthy items on leaving the tab. UpdateNotificationIcon
        // compares later hashes against it.
        LastNotificationHash = GetNotificationHash();

        base.Deactivate();
    }

    /// <summary>
    /// A task can pay for an item only if the item is ad-purchasable and not currently active in
    /// the PurchaseManager.
    /// </summary>
    private bool IsValidRewardPurchasable(Item_IAP i)
    {
        PurchaseManager purchases = Scene.Instance.Purchases;
        if (!i.AdPurchasable) return false;
        if (purchases.IsItemActive(i)) return false;
        return true;
    }

    /// <summary>
    /// With enable false, the task's pairing is cleared and removed from the bridge. With enable
    /// true, an invalid paired item is dropped and a random free candidate is chosen. If no
    /// candidate exists, the method returns early: the entry keeps a null Item and the icon update
    /// is skipped.
    /// </summary>
    public void NotifyTaskEnabled(TaskItem task, bool enable)
    {
        TaskPurchaseBridge<Item_IAP, UISInApp_Item>.TaskPurchasable tp = taskPurchasables.GetForTask(task);
        // discard invalid purchasable
        if (tp != null)
        {
            // A task that is still enabled but whose item became invalid keeps its bridge entry.
            // It loses its item and visual, so the search below picks a replacement.
            if (!enable || (tp.Item != null && !IsValidRewardPurchasable(tp.Item)))
            {
                Debug2.Log("Deactivating " + tp.Item + " for purchase with " + task);
                if (tp.Visuals != null)
                {
                    tp.Visuals.SetRewardPurchasable(null);
                    tp.Visuals = null;
                }
                if (tp.Item != null)
                {
                    tp.Item = null;
                }

                if (!enable)
                {
                    taskPurchasables.Remove(tp);
                    tp = null;
                }
            }
        }
        // find new purchasable
        if (enable && tp == null) tp = taskPurchasables.Add(task);
        // tp can't be null here when enable is true, because it was added just above.
        if (enable && tp.Item == null)
        {
            List<Item_IAP> candidates = new List<Item_IAP>();
            for (int i = 0; i < Items.Length; i++)
            {
                Item_IAP item = Items[i];
                // Items already paired with another task are excluded, so each item is paid for by
                // at most one task.
                if (IsValidRewardPurchasable(item) && taskPurchasables.GetForItem(item) == null) candidates.Add(item);
            }
            if (candidates.Count > 0)
            {
                tp.Item = candidates.SelectRandom();
                Debug2.Log("Activating " + tp.Item + " for purchase with " + task);
                // visuals are hooked up in refresh list
            }
            else
            {
                Debug2.Log("No ad purchasable items found to purchase with " + task);
                return;
            }
        }

        UpdateNotificationIcon();
    }

    public virtual void RefreshList()
    {
        // remove stale purchasables
        for (int i = taskPurchasables.Count - 1; i >= 0; i--)
        {
            // the notification update below refreshes the list again, which may remove more than this one
            if (i >= taskPurchasables.Count) continue;
            TaskPurchaseBridge<Item_IAP, UISInApp_Item>.TaskPurchasable p = taskPurchasables[i];
            bool invalid = p.Expired;
            if (!invalid && p.Item != null)
            {
                invalid = !IsValidRewardPurchasable(p.Item);
            }
            if (invalid)
            {
                // Disabling removes this pair from the bridge, so walking backwards keeps the
                // lower indices valid.
                NotifyTaskEnabled(p.Task, false);
            }
        }

        // visIndex walks visuals in step with Items. visuals holds only the shown items, in the
        // same order as Items.
        int visIndex = 0;
        for (int i = 0; i < Items.Length; i++)
        {
            Item_IAP item = Items[i];
            UISInApp_Item vis = visIndex < visuals.Count ? visuals[visIndex] : null;
            string currency = GetCurrency(item);
            // An item is shown if it is for sale, or was bought and should stay visible once
            // unlocked. It must also be auto-purchased or have a currency other than "-".
            bool showVisual = ((item.AvailableForPurchase || (item.PurchaseCount > 0 && item.ShowWhenUnlocked)) && (item.AutoPurchased || currency != "-"));
            // A visual that belongs to another item means this item has no visual yet. That visual
            // stays at visIndex for a later item to match.
            if (vis != null && vis.Item != item)
            {
                vis = null;
            }
            // queue visual for removal if it shouldn't be shown or its currency changed
            if (vis != null)
            {
                if (!showVisual || vis.Currency != currency)
                {
                    toRemove.Add(vis);
                    // Removing the visual shifts the next one into visIndex, and visIndex is not
                    // advanced for this item.
                    visuals.RemoveAt(visIndex);
                    vis = null;
                }
            }
            // make new visual for item
            if (showVisual && vis == null)
            {
                // check for the prerequisite visual to transfer state to
                UISInApp_Item linkedVis = null;
                // If the prerequisite's visual was already queued for removal, it is taken off the
                // destroy queue and handed to the new visual's NotifyUpgrade. This only finds
                // prerequisites that come earlier in Items, because later ones haven't been
                // processed yet.
                for (int j = 0; j < toRemove.Count; j++)
                {
                    if (toRemove[j].Item == item.Requirements.Prerequisite)
                    {
                        linkedVis = toRemove[j];
                        toRemove.RemoveAt(j);
                        break;
                    }
                }
                // instantiate prefab for item
                vis = (item.IsPremium ? ItemPremiumPrefab : ItemPrefab).Instantiate(ItemListParent, false, false);
                vis.transform.SetSiblingIndex(visIndex + 1);

                vis.Initialise(this, item, currency);
                if (linkedVis != null) vis.NotifyUpgrade(linkedVis);
                visuals.Insert(visIndex, vis);

            }
            if (vis != null) visIndex++;
        }
        // Destruction waits until after the pass so that upgrades further along can still claim
        // their prerequisite's visual.
        for (int i = 0; i < toRemove.Count; i++)
        {
            Destroy(toRemove[i].gameObject);
        }
        toRemove.Clear();

        // match up not-yet-matched purchasable visuals
        for (int i = 0; i < taskPurchasables.Count; i++)
        {
            TaskPurchaseBridge<Item_IAP, UISInApp_Item>.TaskPurchasable p = taskPurchasables[i];
            // A pair whose visual is no longer in the list is detached. It is then linked to the
            // visual currently showing its item, if there is one.
            if (p.Visuals != null && !visuals.Contains(p.Visuals)) p.Visuals = null;
            if (p.Visuals == null)
            {
                UISInApp_Item vis = null;
                for (int j = 0; j < visuals.Count; j++)
                {
                    if (visuals[j].Item == p.Item) vis = visuals[j];
                }
                if (vis != null)
                {
                    p.Visuals = vis;
                    vis.SetRewardPurchasable(p.Task);
                }
            }

        }
    }

    public virtual string GetCurrency(Item_IAP item)
    {
        // Priority is coin, then bio, then the store product. A cost of 0 means "free" and a
        // negative cost means that currency isn't offered. For example, CoinCost -1 with
        // BiomassCost 250 gives "bio", while CoinCost 0 gives "free" whatever the biomass.
        string currency =
            EnableCurrency_Coin && item.CoinCost >= 0 ? (item.CoinCost > 0 ? "coin" : "free") :
            EnableCurrency_Bio && item.BiomassCost >= 0 ? (item.BiomassCost > 0 ? "bio" : "free") :
            EnableCurrency_IAP && !string.IsNullOrEmpty(item.ProductId) ? "$" : "-"
            ;
        if (currency == "-")
        {
            TaskPurchaseBridge<Item_IAP, UISInApp_Item>.TaskPurchasable p = taskPurchasables.GetForItem(item);
            if (p != null)
            {
                // "claim" when the task has unclaimed completions, otherwise "task".
                return p.Task.UnclaimedCount > 0 ? "claim" : "task";
            }
        }
        return currency;
    }

    private List<UISInApp_Item> toRemove = new List<UISInApp_Item>();

    /// <summary>
    /// Noteworthy means buyable right now. Store products and items not for sale never count. Task
    /// items count once CanBuyItem allows them. Any other item counts unless its end time lies in
    /// the future; a null end time compares false, so such an item counts.
    /// </summary>
    public virtual bool IsItemNoteworthy(UISInApp_Item vis)
    {
        Item_IAP item = vis.Item;
        string currency = vis.Currency;
        if (currency == "$") return false; // bundles can't blink
        if (!item.AvailableForPurchase) return false; // upgrade visual reveal it
        if (!CanBuyItem(item, currency)) return false;
        if (currency == "task") return true;
        PurchaseManager purchases = Scene.Instance.Purchases;
        DateTime? endTime = purchases.GetItemEndTime(item);
        if (endTime > DateTime.Now) return false;
        return true;
    }

    public void ShowNotRecommended(UISInApp_Item item)
    {
        string others = string.Empty;
        // Adds lines only for thresholds the player hasn't reached. For example, with 40 coins and
        // RequiredCoins 100 it adds "Get 100 coins first.".
        if (Game.Coins < item.Item.Recommendations.RequiredCoins) others += "\nGet " + item.Item.Recommendations.RequiredCoins + " coins first.";
        if (Game.BioMass < item.Item.Recommendations.RequiredBiomass) others += "\nGet " + item.Item.Recommendations.RequiredBiomass + " biomass first.";
        DLG_NotRecommended.Show("Poor value", "This item would not be value for money!" + others);

    }

    public bool CanBuyItem(UISInApp_Item item)
    {
        string currency = item.Currency;
        return CanBuyItem(item.Item, currency);
    }
    public virtual bool CanBuyItem(Item_IAP item, string currency)
    {
        Game game = Game;
        if (game == null) return false;
        switch (currency)
        {
            // free always available
            case "claim":
            case "free": return item != null && true;
            case "reward":
            case "task": return item != null && EnableCurrency_Rewards;
            case "$": return item != null && EnableCurrency_IAP && item.Data.IAPPurchasable;
            case "bio": return item != null && EnableCurrency_Bio && item.BiomassCost >= 0 && item.BiomassCost <= game.BioMass;
            case "coin": return item != null && EnableCurrency_Coin && item.CoinCost >= 0 && item.CoinCost <= game.Coins;
            default: return false;
        }
    }

    /// <summary>
    /// currency defaults to the visual's own. CanBuyItem is checked again so balances are validated
    /// right before spending.
    /// </summary>
    public virtual void BuyItem(UISInApp_Item itemVis, string currency = null)
    {
        Item_IAP item = itemVis.Item;
        if (currency == null) currency = itemVis.Currency;
        if (!CanBuyItem(item, currency)) return;
        TaskItem task = itemVis.GetTask();
        PurchaseManager purchases = Scene.Instance.Purchases;

        bool isTask = false;
        switch (currency)
        {
            case "claim":
                {
                    // The pair is disabled before ClaimedCount is incremented, which detaches the
                    // item from its task.
                    NotifyTaskEnabled(task, false);
                    task.ClaimedCount++;
                    purchases.NotifyPurchase(item, currency);
                    break;
                }
            case "task":
                {
                    // The task dialog reports its result through a callback. On success the
                    // callback bumps CompleteCount, and in either case it schedules another
                    // refresh.
                    task.BeginDlg(delegate (bool tresult) {
                        if (tresult) task.CompleteCount++;
                        Debug.Log("Task complete");
                        // take a second to destroy the prev visual before showing the new one
                        Invoke("RefreshList", 1);
                    });
                    isTask = true;
                    break;
                }
            case "reward":
            case "free":
                {
                    purchases.NotifyPurchase(itemVis.Item, currency);
                    break;
                }
            case "bio":
                {
                    Game.NotifyBioMassConsume(item.BiomassCost);
                    purchases.NotifyPurchase(item, currency);
                    break;
                }
            case "coin":
                {
                    Game.NotifyCoinConsume(item.CoinCost);
                    purchases.NotifyPurchase(item, currency);
                    break;
                }
            case "$": purchases.PurchaseProductID(item.ProductId); break;
            default: Debug.LogError("Cannot buy " + itemVis + " with currency " + currency); break;
        }

        UpdateNotificationIcon();
        AudioSourceRandomizer sound = item.Sound_Purchase;
        if (sound == null) sound = Sound_PurchaseDefault;
        if (sound != null) sound.Play();

        // For tasks the immediate refresh is skipped, and RefreshList runs one second later
        // instead.
        if (isTask)
        {
            Invoke("RefreshList", 1);
        }
        else
        {
            RefreshList();
        }
    }

    private int GetNotificationHash()
    {
        RefreshList(); // might not be up to date for us to read it reliably here, so prime it
        int total = 0;
        for (int i = 0; i < visuals.Count; i++)
        {
            UISInApp_Item vis = visuals[i];
            if (IsItemNoteworthy(vis))
            {
                // Order-sensitive positional hash. For example, noteworthy indices 0 and 2 give
                // (0·13+1)·13+3 = 16. Zero means nothing is noteworthy.
                total = total * 13 + i + 1;
            }
        }
        return total;
    }


    public override void UpdateNotificationIcon()
    {
        bool show = false;

        if (!IsActive)
        {
            int hash = GetNotificationHash();

            // The icon shows only while the tab is inactive, when something is noteworthy and the
            // set differs from the snapshot taken on Deactivate.
            show = (hash != 0 && hash != LastNotificationHash);
        }

        ICO_Notification.gameObject.SetActive(show);
    }
}
