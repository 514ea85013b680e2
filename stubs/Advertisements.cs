// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements), a service that is not rebuilt here: a plain
// stand-in whose ads are ready by default and whose shown videos report a finished view on a later frame.
// Also holds AdsStandIn, the test controls shared by this file and the Google Mobile Ads stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Test controls and records for both ad stand-ins (Unity Ads and Google Mobile Ads).
/// Everything goes back to its default when EngineHost.Reset raises Resetting.
/// </summary>
public static class AdsStandIn
{
    /// <summary>Unity Ads placements are ready (Advertisement.IsReady).</summary>
    public static bool UnityAdsReady = true;

    /// <summary>Google Mobile Ads requests fill: LoadAd raises OnAdLoaded (else OnAdFailedToLoad) and IsLoaded is true.</summary>
    public static bool AdMobAvailable = true;

    /// <summary>Shown videos are skipped: Unity Ads reports ShowResult.Skipped, a rewarded video closes without OnAdRewarded.</summary>
    public static bool Skip = false;

    /// <summary>Both SDKs at once: reads true only when both have ads; setting it sets UnityAdsReady and AdMobAvailable.</summary>
    public static bool Available
    {
        get { return UnityAdsReady && AdMobAvailable; }
        set
        {
            UnityAdsReady = value;
            AdMobAvailable = value;
        }
    }

    /// <summary>Placement ids of every Unity Ads video shown, in order.</summary>
    public static readonly List<string> UnityAdsShown = new List<string>();

    /// <summary>AdMob interstitials shown.</summary>
    public static int InterstitialsShown;

    /// <summary>A banner is on screen: a BannerView has loaded and is neither hidden nor destroyed.</summary>
    public static bool BannerShown
    {
        get
        {
            foreach (GoogleMobileAds.Api.BannerView view in GoogleMobileAds.Api.BannerView.views)
            {
                if (view.isOnScreen) return true;
            }
            return false;
        }
    }

    static AdsStandIn()
    {
        EngineHost.Resetting += ResetControls;
    }

    static void ResetControls()
    {
        UnityAdsReady = true;
        AdMobAvailable = true;
        Skip = false;
        UnityAdsShown.Clear();
        InterstitialsShown = 0;
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId)
        {
            return AdsStandIn.UnityAdsReady;
        }

        public static void Show(string placementId)
        {
            Show(placementId, null);
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result;
            if (!IsReady(placementId))
            {
                Debug.LogWarning("[Unity Ads stand-in] placement '" + placementId + "' is not ready");
                result = ShowResult.Failed;
            }
            else
            {
                AdsStandIn.UnityAdsShown.Add(placementId);
                result = AdsStandIn.Skip ? ShowResult.Skipped : ShowResult.Finished;
                Debug.Log("[Unity Ads stand-in] showing placement '" + placementId + "': " + result);
            }

            Action<ShowResult> callback = showOptions != null ? showOptions.resultCallback : null;
            if (callback != null)
            {
                EngineHost.Later(() => callback(result));
            }
        }
    }
}
