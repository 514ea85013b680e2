/*
 * Shows an AdMob banner at the bottom of the screen and removes it on request. Each Show destroys
 * any current banner and builds and loads a new one. Every configured test device is added to the
 * request. Load and click events are logged, and an AdMob stat is sent on Show and when a click
 * leaves the app.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;

public class BannerAd
{
    /// <summary>
    /// Current banner between Show and Hide; null when none is shown.
    /// </summary>
    private GoogleMobileAds.Api.BannerView bannerView;

    public void Show()
    {
        // Destroying the old view first leaves at most one banner on screen.
        if (bannerView != null) Hide();
        RequestBannerView();
        // The stat is sent when the load is requested, before the ad has loaded or failed.
        AppsFlyerUtils.SendStats_AdMob();
    }

    public void Hide()
    {
        if (bannerView != null)
        {
            bannerView.Hide();
            bannerView.Destroy();
            // Clearing the field makes a second Hide, or the check in Show, a no-op.
            bannerView = null;
        }
    }

    private void RequestBannerView()
    {
        bannerView = new BannerView(AdCredentials.bannerAdUnitId, AdSize.Banner, AdPosition.Bottom);
        bannerView.OnAdLoaded += HandleOnAdLoaded;
        bannerView.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        bannerView.OnAdOpening += HandleOnAdOpened;
        bannerView.OnAdClosed += HandleOnAdClosed;
        bannerView.OnAdLeavingApplication += HandleOnAdLeavingApplication;

        // Create an empty ad request.
        AdRequest.Builder b = new AdRequest.Builder();

        // Each test device ID goes into the request so those devices get test ads.
        for (int i = 0; i < AdCredentials.testDevices.Length; i++)
        {
            b.AddTestDevice(AdCredentials.testDevices[i]);
        }

        AdRequest request = b.Build();

        // Load the banner with the request.
        bannerView.LoadAd(request);
    }

    #region bannerViewevents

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
    }

    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdClosed event received");
    }

    public void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLeavingApplication event received");
        // A click that leaves the app is counted as a second AdMob stat.
        AppsFlyerUtils.SendStats_AdMob();
    }

    #endregion bannerViewevents
}
