/*
 * Plain data component for an unlockable item: description, coin and gem costs, a prerequisite, a
 * tower-level gate, a command string and a state, with costs formatted for display by
 * UIGame.StringifyCost.
 */
using UnityEngine;

public class Item_Unlockable : MonoBehaviour
{
    public enum States
    {
        Waiting,
        New,
        Locked,
        Unlocked
    }

    [Multiline]
    public string Description;

    public int Cost;
    public int GemCost;

    public Item_Unlockable Prereq;

    public int RequiredTowerLevel = -1;

    public string Command;

    public States State;

    public bool ShowWhenUnlocked;

    public string CostStr
    {
        get { return UIGame.StringifyCost(Cost); }
    }

    public string GemCostStr
    {
        get { return UIGame.StringifyCost(GemCost); }
    }

    /// <summary>
    /// True only in the Unlocked state; Waiting, New and Locked all read as not unlocked.
    /// </summary>
    public bool Unlocked
    {
        get { return State == States.Unlocked; }
    }
}
