/*
 * Keeps the visible mission list in step with mission state and stores claim counts. RefreshList
 * walks Items in order, decides which missions to show and reconciles the existing rows: rows no
 * longer shown are queued for removal, and missing rows are created from ItemPrefab and inserted
 * at the current position. Claim grants the mission's reward through PurchaseManager, records the
 * claim and refreshes the list. Serialize writes each mission's FileId with its ClaimCount and, on
 * read, restores claim counts by FileId.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIMissions : MonoBehaviour 
{
    public UIMission_Item ItemPrefab;

    public RectTransform ItemListParent;

    public MissionManager Missions;

    /// <summary>
    /// Same array MissionManager polls, so the order matches there.
    /// </summary>
    public Mission[] Items { get { return Missions.Items; } }

    /// <summary>
    /// Set by DismissClaimable to the claimable count at that moment.
    /// </summary>
    public int DismissedClaimables;

    public AudioSourceRandomizer Sound_Claim;

    List<UIMission_Item> visuals = new List<UIMission_Item>();

    List<UIMission_Item> toRemove = new List<UIMission_Item>();

    public int LimitCount = 3;

    public int GetClaimableCount()
    {
        // Refreshes first so only shown rows are counted; claimable missions held back by the
        // limit or an unfulfilled prerequisite are left out.
        RefreshList();
        int count = 0;
        for (int i = 0; i < visuals.Count; i++)
        {
            if (visuals[i].Mission.GetIsClaimable())
                count++;
        }
        return count;
    }

    public bool GetHasClaimable()
    {
        return GetClaimableCount() > 0;
    }

    public void Start()
    {
        ItemPrefab.gameObject.SetActive(false);
        RefreshList();
    }

    public void RefreshList()
    {
        int missionsAdded = 0;
        int visualIndex = 0;
        for (int i = 0; i < Items.Length; i++)
        {
            Mission mission = Items[i];
            UIMission_Item visual = visualIndex < visuals.Count ? visuals[visualIndex] : null;

            bool prereqSatisfied = mission.Prerequisite == null || mission.Prerequisite.GetIsFulfilled();
            // LimitCount 0 shows every mission whose prerequisite is fulfilled, keeping complete
            // ones only with ShowWhenComplete; otherwise at most LimitCount incomplete ones are
            // shown in Items order. E.g. LimitCount 3 with five open missions shows the first
            // three, and claiming one lets the fourth in.
            bool show = LimitCount == 0 ? (mission.ShowWhenComplete || !mission.GetIsComplete()) && prereqSatisfied : missionsAdded < LimitCount && !mission.GetIsComplete() && prereqSatisfied;

            // A row for another mission is left in the list; if this mission is shown a new row
            // goes in front of it, otherwise that row is compared with the next mission.
            if (visual != null && visual.Mission != mission)
            {
                visual = null;
            }

            if (visual != null && !show)
            {
                // Hidden rows are queued and destroyed at the end of the pass rather than at once.
                toRemove.Add(visual);
                visuals.RemoveAt(visualIndex);
                visual = null;
            }

            if (show)
            {
                if (visual == null)
                {
                    // A queued row for this mission's prerequisite is destroyed right away when
                    // the new row is created.
                    for (int j = 0; j < toRemove.Count; j++)
                    {
                        if (toRemove[j].Mission == mission.Prerequisite)
                        {
                            Destroy(toRemove[j].gameObject);
                            toRemove.RemoveAt(j);
                            break;
                        }
                    }

                    visual = ItemPrefab.Instantiate<UIMission_Item>(ItemListParent, false, false);
                    // Places the row one position after visualIndex among ItemListParent's
                    // children.
                    visual.transform.SetSiblingIndex(visualIndex + 1);
                    visual.Initialise(this, mission);
                    visuals.Insert(visualIndex, visual);
                }

                visualIndex++;
                missionsAdded++;
            }
        }

        for (int i = 0; i < toRemove.Count; i++)
        {
            Destroy(toRemove[i].gameObject);
        }

        toRemove.Clear();
    }
    
    public void DismissClaimable()
    {
        DismissedClaimables = GetClaimableCount();
    }

    public void Serialize(Serializer serializer)
    {
        // With a version below 10 nothing is read or written.
        if(serializer.Version < 10)
        {
            return;
        }

        if(serializer.IsWriting)
        {
            serializer.SerializeInline(Items.Length);
            for(int i = 0; i < Items.Length; ++i)
            {
                Mission mission = Items[i];

                serializer.SerializeInline(mission.FileId);
                serializer.SerializeInline(mission.ClaimCount);
            }
        }
        else
        {
            // On read, each SerializeInline return value is taken as the stored value, read in the
            // same order as written.
            int count = serializer.SerializeInline(0);
            for(int i = 0; i < count; ++i)
            {
                string fileId = serializer.SerializeInline(string.Empty);
                int claims = serializer.SerializeInline(0);

                Mission mission = null;
                for(int j = 0; j < Items.Length; ++j)
                {
                    if(Items[j].FileId == fileId)
                    {
                        mission = Items[j];
                        break;
                    }
                }

                // Saved entries with no matching mission are logged and skipped, and the remaining
                // entries still load.
                if(mission == null)
                {
                    Debug.LogError("Unable to find item " + fileId);
                    continue;
                }

                mission.ClaimCount = claims;
            }
        }

    }
	public void Claim(Mission mission)
	{
		// Requires full progress now; an earlier claim alone is not enough.
		if(mission.GetCompletePercentage() < 1.0f)
		{
			return;
		}
		
		PurchaseManager purchases = Scene.Instance.Purchases;
		// Without a PurchaseManager nothing is granted or recorded, though the claim sound below
		// still plays.
		if(purchases != null)
		{
			purchases.NotifyPurchase(mission.Reward, "mission");
			mission.NotifyClaimed();
            RefreshList();
		}

        if(Sound_Claim != null)
        {
            Sound_Claim.Play();
        }
	}
}
