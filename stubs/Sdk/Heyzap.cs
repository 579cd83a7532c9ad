// Stand-in for the Heyzap ads SDK (ad service stand-in): rewarded ads that load when fetched and play for a few seconds of game time.
using System;
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        // No special start options.
        public const int FLAG_NO_OPTIONS = 0;

        internal static bool Started { get; private set; }

        public static void Start(string publisherId, int flags)
        {
            Started = true;
            HZIncentivizedAd.ResetSession();
            Debug.Log("Heyzap: started (publisher " + publisherId + ", flags " + flags + ")");
        }

        // The phone's back button goes to the ad first: it closes a playing ad, unwatched.
        public static bool OnBackPressed()
        {
            return HZIncentivizedAd.CloseByBack();
        }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string adState, string adTag);

        // Game time a rewarded video plays.
        internal const float AdSeconds = 5f;
        const string Tag = "default";

        static AdDisplayListener listener;
        static bool available;
        static bool showing;
        static int showId;
        static int shownCount;

        internal static void ResetSession()
        {
            available = false;
            showing = false;
            showId++;
        }

        public static void SetDisplayListener(AdDisplayListener displayListener)
        {
            listener = displayListener;
        }

        public static void Fetch()
        {
            if (!HeyzapAds.Started)
            {
                Debug.Log("Heyzap: Fetch ignored, HeyzapAds.Start was not called");
                return;
            }
            if (!showing)
            {
                available = true;
            }
        }

        public static bool IsAvailable()
        {
            return available && !showing;
        }

        public static void Show()
        {
            if (!IsAvailable())
            {
                Debug.Log("Heyzap: Show ignored, no rewarded ad is loaded");
                return;
            }

            available = false;
            showing = true;
            shownCount++;
            int id = ++showId;
            Debug.Log("Heyzap: showing rewarded ad #" + shownCount + " (" + AdSeconds + " s)");

            Notify("audio_starting");
            Engine.After(AdSeconds, () => Finish(id, true));
        }

        internal static bool CloseByBack()
        {
            if (!showing)
            {
                return false;
            }
            Finish(showId, false);
            return true;
        }

        static void Finish(int id, bool watched)
        {
            // An ad closed early (or a new session) makes the pending end stale.
            if (id != showId || !showing)
            {
                return;
            }
            showing = false;
            Debug.Log("Heyzap: rewarded ad #" + shownCount + (watched ? " watched to the end" : " closed before the end"));

            Notify(watched ? "incentivized_result_complete" : "incentivized_result_incomplete");
            Notify("audio_finished");
            Notify("hide");
        }

        static void Notify(string adState)
        {
            if (listener != null)
            {
                listener(adState, Tag);
            }
        }
    }
}
