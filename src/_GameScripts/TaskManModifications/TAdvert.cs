/*
 * Runs a rewarded advert as a task, saves the game beforehand, and logs the ad result with tower
 * levels to analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class TAdvert : TaskItem
{
    public AdvertManager Adverts;

    /// <summary>
    /// Drops the base rule's once-only condition, so the task can be invoked any time an ad is
    /// ready.
    /// </summary>
    public override bool GetReadyForInvoke()
    {
        return UnclaimedCount > 0 || GetIsReady();
    }
	public override bool GetIsReady() {
        return Adverts.GetIsReady();
    }
	public override void Begin(System.Action<bool> onComplete) {
        // With no AdvertManager nothing runs, and onComplete is never called.
        if(Adverts != null)
        {
            Scene.Instance.Game.SaveGame();

            Adverts.ShowRewardedAd((adResult) =>
            {
                onComplete(adResult);
                                        
                var gameStats = Scene.Instance.Game.GameStats;
                Analytics.CustomEvent("adview", new Dictionary<string, object>()
                {
                    { "result", adResult },
                    { "level", gameStats.GameTowerLevel },
                    { "clevel", gameStats.CumulativeTowerLevel },
                });
            });
        }
	}
}
