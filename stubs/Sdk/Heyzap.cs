// Stand-in for the Heyzap ads SDK (ad service stand-in): rewarded ads that load when fetched; on a phone an ad plays
// full screen with the game paused behind it, so here no game time passes and its end is reported on the next frame.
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

        // No ad is ever playing when the game sees the back button.
        public static bool OnBackPressed()
        {
            return false;
        }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string adState, string adTag);

        const string Tag = "default";

        static AdDisplayListener listener;
        static bool available;
        static bool showing;
        static int shownCount;

        internal static void ResetSession()
        {
            available = false;
            showing = false;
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
            Debug.Log("Heyzap: showing rewarded ad #" + shownCount);

            Notify("audio_starting");
            Engine.After(0f, Finish);
        }

        static void Finish()
        {
            showing = false;
            Debug.Log("Heyzap: rewarded ad #" + shownCount + " watched to the end");

            Notify("incentivized_result_complete");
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
