/*
 * Statistics tab with two sub-tabs, missions and towers. Activate grows or trims the tower rows to
 * match the highest tower id reached, capped at the number of tower types. It also fills three
 * fixed stat rows from GameStats. Serialization and the notification icon both defer to the
 * missions sub-tab.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ext;
using UnityEngine;
using UnityEngine.UI;

public class UIStats : UITab
{
    public UISTowers TowerShop;
    public UIStatItem[] StatItems;

    public UISTowers_Item ItemPrefab;
    public RectTransform ItemListParent;

    public UIMissions TabMissions;
    public RectTransform TabTowers;

    public Button BTN_TabMissions;
    public Button BTN_TabTowers;
    public Image TabGuard;

    public List<UISTowers_Item> Items = new List<UISTowers_Item>();

    public Game Game { get { return TowerShop.Game; } }
    public TowerType[] Towers
    {
        get
        {
            TowerShop.RequireItems(-1);
            return TowerShop.AllTowerTypes; 
        }
    }

    public void Awake()
    {
        ItemPrefab.gameObject.SetActive(false);
        SetTab(0);
        base.Awake();
    }

    public override void Activate()
    {
        base.Activate();
        // For example, MaxTowerId 4 needs 5 rows, and each new row wraps a UISTowers.Item built
        // with its own index.
        int required = TowerShop.MaxTowerId + 1;
        while (Items.Count < required && Items.Count < TowerShop.AllTowerTypes.Length)
        {
            UISTowers_Item vis = ItemPrefab.Instantiate(ItemListParent, true, false);
            vis.SetValue(new UISTowers.Item(TowerShop, Items.Count));
            vis.gameObject.SetActive(true);
            Items.Add(vis);
        }
        // Trims rows from the end if fewer are required than exist.
        while (Items.Count > required && Items.Count > 0)
        {
            Destroy(Items[Items.Count - 1].gameObject);
            Items.RemoveAt(Items.Count - 1);
        }
        GameStats stats = Game.GameStats;
        // Zero restarts and a zero fastest time both show a "--- " placeholder.
        StatItems[0].TXT_Value.text = stats.RestartCount == 0 ? "--- " : stats.RestartCount.ToString();
        StatItems[1].TXT_Value.text = stats.TotalMerges.ToString();
        TimeSpan ts = stats.FastestRoundRestart;
        // Days and hours appear only when non-zero, and minutes always take two digits. For
        // example, 1 day 3 hours 5 minutes gives "1d 3h 05m".
        StatItems[2].TXT_Value.text = ts == TimeSpan.Zero ? "--- " :
                (ts.Days > 0 ? ts.Days + "d " : string.Empty) +
                (ts.Hours > 0 ? ts.Hours + "h " : string.Empty) +
                ts.Minutes.ToString("00") + "m"
                ;
    }

    public override void Deactivate()
    {
        TabMissions.DismissClaimable();
        base.Deactivate();
    }


    public void SetTabTowers() { SetTab(1); }
    public void SetTabMissions() { SetTab(0); }

    private void SetTab(int id)
    {
        TabMissions.gameObject.SetActive(id == 0);
        TabTowers.gameObject.SetActive(id == 1);
        // The selected tab's button is made non-interactive and its label drawn darker.
        SetInteractable(BTN_TabMissions, id != 0);
        SetInteractable(BTN_TabTowers, id != 1);
        // Mirrors the guard image horizontally when the towers tab is selected.
        TabGuard.transform.localScale = new Vector3(id == 0 ? 1 : -1, 1, 1);
    }
    private void SetInteractable(Button button, bool interactable)
    {
        button.interactable = interactable;
        Text txt = button.GetComponentInChildren<Text>();
        txt.color = interactable ? new Color(128 / 255f, 128 / 255f, 128 / 255f, 255) : new Color(32 / 255f, 32 / 255f, 32 / 255f, 255);
    }
    public void Serialize(Serializer serializer)
    {
        TabMissions.Serialize(serializer);
    }

    public override void UpdateNotificationIcon()
    {
        int notifs = 0;

        if (!IsActive)
        {
            // Lights only when more missions are claimable than were dismissed on the last
            // Deactivate.
            if (TabMissions.GetClaimableCount() > TabMissions.DismissedClaimables)
            {
                notifs++;
            }
        }

        ICO_Notification.gameObject.SetActive(notifs > 0);
    }
}
