/*
 * Loads and shows rewarded video ads through Heyzap, and a banner at the top of the screen through
 * Google Mobile Ads. Start initialises Heyzap, registers the display listener and starts a
 * coroutine that fetches an ad and polls once a second until one is available, then sets the
 * static ready flag. ShowRewardedAd stores the caller's callback and clears that flag.
 * Heyzap_Listener later passes the outcome to the callback and schedules the next fetch after the
 * ad hides. Banner load results set the static banner height, and a failed load retries after 15
 * seconds while the view still exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Heyzap;
using GoogleMobileAds.Api;

public class AdvertManager : MonoBehaviour
{
    public string AndroidBannerId = "ca-app-pub-0000000000000000/0000000000";
    public string iOSBannerId = "ca-app-pub-0000000000000000/1111111111";
    public string RewardAdType = "rewardedVideo";

	/// <summary>
	/// Zero means no banner is showing, which BannerVisible relies on; it is written by load
	/// results, by disabling the banner and by NotifyBannerHeight.
	/// </summary>
	static float bannerHeight;
	public static Func<bool> LoadInterstitual;
	public static Action<Action<bool>> InvokeInterstitual;
    public static Action<bool> SetBannerVisibility = null;

    static bool interstitualReady;
    public UISTowers TowersUI;
	public UIShop UpgradesUI;
	public UISInApp IAPShopUI;
	public TaskItem AdTask;

	BannerView bannerView;
    /// <summary>
    /// Pending reward callback, consumed once by Heyzap_Listener.
    /// </summary>
    Action<bool> heyzap_onResult;

    public bool BannerVisible { get { return bannerHeight > 0; } }
    public float BannerHeight { get { return bannerHeight; } }
	public bool InterstitualReady { get { return interstitualReady; } }
    #region Unity

    public void Start()
    {
        HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);
        HZIncentivizedAd.SetDisplayListener(Heyzap_Listener);
        LoadAdIn();
    }
    #endregion
    public void LoadAdIn(float delay = 0)
    {
        StartCoroutine( _LoadAdIn(delay));
    }

    /// <summary>
    /// With the default delay of 0 the wait is skipped; Fetch is called once and availability is
    /// then checked every second.
    /// </summary>
    IEnumerator _LoadAdIn(float delay)
    {
        if(delay > 0)
            yield return new WaitForSeconds(delay);
        HZIncentivizedAd.Fetch();
        while (!HZIncentivizedAd.IsAvailable())
        {
            yield return new WaitForSeconds(1);
        }
        NotifyInterstitualReady(true);
    }

    public static bool SendBack()
    {
        return HeyzapAds.OnBackPressed();
    }
    void Heyzap_Listener(string adState, string tag)
    {
        if (adState == "incentivized_result_complete" || adState == "incentivized_result_incomplete")
        {
            // The field is cleared before the call, so a callback that shows another ad can
            // register a new callback without it being wiped.
            var callback = heyzap_onResult;
            heyzap_onResult = null;
            if (callback != null)
                callback(adState == "incentivized_result_complete");
        }

        if (adState == "hide")
        {
            // After an ad hides, the next fetch starts 90 seconds later.
            LoadAdIn(90f);
        }

        // Game audio is muted only while the ad's own audio plays.
        if (adState.Equals("audio_starting")) {
            Scene.Instance.Settings.MuteOverride(true);
        }
        if (adState.Equals("audio_finished")) {
            Scene.Instance.Settings.MuteOverride(false);
        }
    }

    public void ShowRewardedAd(Action<bool> onResult)
    {
        if (HZIncentivizedAd.IsAvailable())
        {
            // Using += means callbacks from repeated calls before a result all receive it; if no
            // ad is available, onResult is never called.
            heyzap_onResult += onResult;
            NotifyInterstitualReady(false);
            HZIncentivizedAd.Show();
        }
    }

    public bool GetIsReady()
     {
       return interstitualReady;
     }

    #region Banner

    public void SetBannerEnabled(bool enable)
    {
        // Any platform other than iPhone uses the Android id.
        string id = Application.platform == RuntimePlatform.IPhonePlayer ? iOSBannerId : AndroidBannerId;

        // The visibility hook is told before any banner work, even if the id is null.
        if(SetBannerVisibility != null)
            SetBannerVisibility(enable);

        if (id != null)
        {
            if (enable)
            {
                // The first enable creates and loads a view, and its height is only set once
                // loading succeeds; later enables just show the existing view.
                if (bannerView == null)
                {
                    // Create a 320x50 banner at the top of the screen.
                    bannerView = new BannerView(id, AdSize.Banner, AdPosition.Top);

                    // Register for ad events.
                    bannerView.OnAdLoaded += BannerView_OnAdLoaded;
                    bannerView.OnAdFailedToLoad += BannerView_OnAdFailedToLoad;

                    // Load a banner ad.
                    bannerView.LoadAd(new AdRequest.Builder().Build());
                }
                else
                {
                    bannerView.Show();
                }
            }
            else
            {
                // Disabling destroys the view, so the next enable builds and loads a fresh one.
                if (bannerView != null)
                {
                    bannerView.Destroy();
                    bannerView = null;
                }
                bannerHeight = 0;
            }
        }
    }

	void BannerView_OnAdLoaded(object sender, EventArgs e)
	{
		NotifyBannerLoadResult(true);
	    bannerView.Show();
    }

	void BannerView_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
	{
		NotifyBannerLoadResult(false);
		bannerView.Hide();
    }

    Coroutine bannerLoadCoroutine;
	/// <summary>
	/// Stopping any running retry first keeps at most one pending; success stores the standard
	/// banner height, failure stores zero and starts a new retry.
	/// </summary>
	void NotifyBannerLoadResult(bool result)
	{
		bannerHeight = result ? AdSize.Banner.Height : 0;

        if (bannerLoadCoroutine != null)
            StopCoroutine(bannerLoadCoroutine);
        bannerLoadCoroutine = result ? null : StartCoroutine(LoadBannerAd());
	}

    /// <summary>
    /// Waits 15 seconds of game time one frame at a time, and gives up without reloading if the
    /// banner was disabled meanwhile.
    /// </summary>
    IEnumerator LoadBannerAd()
    {
        float time = Time.time;
        while (bannerView != null && Time.time < time + 15)
            yield return null;
        if(bannerView != null)
            bannerView.LoadAd(new AdRequest.Builder().Build());
    }

    #endregion
    /// <summary>
    /// Overwrites whatever height a load result stored.
    /// </summary>
    public static void NotifyBannerHeight(float height)
    {
        bannerHeight = height;
    }
    public static void NotifyInterstitualReady(bool ready)
	{
		interstitualReady = ready;
	}
}
