/*
 * Shows a full-screen ad from either AdMob or Unity Ads. The constructor creates and loads an
 * AdMob interstitial. IsReady is true when either network has an ad. Show prefers the loaded
 * interstitial and falls back to the Unity Ads video placement. An interstitial shows only once,
 * so when it closes a fresh one is created and loaded, letting IsReady become true again.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class FullScreenBannerAd
{
    private static readonly string adMobFullScreen = "adMobFullScreenBanner";
    private static readonly string unityAdsFullScreen = "unityAdsSkippableVideo";

    /// <summary>
    /// The current interstitial; it is replaced after each close and never null once the
    /// constructor has run.
    /// </summary>
    private InterstitialAd interstitial;

    public FullScreenBannerAd()
    {
        CreateInterstitial();
    }

    public bool IsReady()
    {
        // True when either network has an ad, so Show succeeds when this is true.
        return Advertisement.IsReady(AdCredentials.unityAd_video) || interstitial.IsLoaded();
    }

    public void Show()
    {
        // AdMob is tried first. If neither ad is ready, only an error is logged and nothing is
        // shown.
        if (interstitial.IsLoaded())
        {
            Debug.Log("FullScreenBannerAd.Show: AdMob banner shown");
            interstitial.Show();
        }
        else if (Advertisement.IsReady(AdCredentials.unityAd_video))
        {
            Debug.Log("FullScreenBannerAd.Show: Unity skipable video shown");
            // On the Unity path the stat is sent here; on the AdMob path it is sent from the
            // opened handler.
            AppsFlyerUtils.SendStats_UnityAds();
            Advertisement.Show(AdCredentials.unityAd_video);
        }
        else Debug.LogError("Failed to show rewarded full screen banner");
    }

    private void CreateInterstitial()
    {
        // The old interstitial is destroyed before its replacement so its native object is
        // released.
        if (interstitial != null) interstitial.Destroy();
        interstitial = new InterstitialAd(AdCredentials.fsBannerAdUnitId);
        interstitial.OnAdLoaded += HandleOnAdLoaded;
        interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        interstitial.OnAdOpening += HandleOnAdOpened;
        interstitial.OnAdClosed += HandleOnAdClosed;
        interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;
        // Create an empty ad request.
        AdRequest.Builder b = new AdRequest.Builder();

        for (int i = 0; i < AdCredentials.testDevices.Length; i++)
        {
            b.AddTestDevice(AdCredentials.testDevices[i]);
        }

        AdRequest request = b.Build();

        // Load the banner with the request.
        interstitial.LoadAd(request);
    }

    public void HandleOnAdLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLoaded event received");
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        MonoBehaviour.print("HandleFailedToReceiveAd event received with message: "
                            + args.Message);
    }

    public void HandleOnAdOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdOpened event received");
        // Opening an interstitial sends the AdMob stat once per show.
        AppsFlyerUtils.SendStats_AdMob();
    }

    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdClosed event received");
        // Creating and loading the next interstitial here is what makes another AdMob show
        // possible.
        CreateInterstitial();
    }

    public void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLeavingApplication event received");
        AppsFlyerUtils.SendStats_AdMob();
    }
}
