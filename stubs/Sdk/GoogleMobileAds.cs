// Stand-in for the Google Mobile Ads SDK (ad service stand-in): a banner view that loads its ad and can be shown, hidden and destroyed.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        // The standard 320x50 phone banner.
        public static readonly AdSize Banner = new AdSize(50);

        /// <summary>
        /// Only the height is kept here; the SDK's AdSize also carries a width.
        /// </summary>
        readonly int height;

        AdSize(int height)
        {
            this.height = height;
        }

        public int Height
        {
            get { return height; }
        }
    }

    public enum AdPosition
    {
        Top,
    }

    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class BannerView
    {
        readonly string adUnitId;
        readonly AdSize size;
        readonly AdPosition position;
        bool loaded;
        bool visible;
        bool destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            this.adUnitId = adUnitId;
            this.size = size;
            this.position = position;
        }

        // The banner is filled at once; a loaded banner shows itself, as the SDK does.
        public void LoadAd(AdRequest request)
        {
            if (destroyed)
            {
                Debug.Log("GoogleMobileAds: LoadAd on a destroyed banner ignored");
                return;
            }
            // Loading succeeds at once with no request sent, so OnAdFailedToLoad is never raised;
            // the real SDK loads over the network, raises OnAdLoaded later and can fail.
            loaded = true;
            visible = true;
            Debug.Log("GoogleMobileAds: banner " + adUnitId + " loaded (height " + size.Height + ", " + position + ")");
            if (OnAdLoaded != null)
            {
                OnAdLoaded(this, EventArgs.Empty);
            }
        }

        public void Show()
        {
            if (destroyed || !loaded || visible)
            {
                return;
            }
            visible = true;
            Debug.Log("GoogleMobileAds: banner " + adUnitId + " shown");
        }

        public void Hide()
        {
            if (destroyed || !visible)
            {
                return;
            }
            visible = false;
            Debug.Log("GoogleMobileAds: banner " + adUnitId + " hidden");
        }

        public void Destroy()
        {
            if (destroyed)
            {
                return;
            }
            destroyed = true;
            loaded = false;
            visible = false;
            Debug.Log("GoogleMobileAds: banner " + adUnitId + " destroyed");
        }
    }
}
