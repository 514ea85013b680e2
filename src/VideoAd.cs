/*
 * Plays a rewarded video from Unity Ads or the AdMob reward singleton, and exposes the outcome for
 * callers to poll. Show clears isAdFinished and sets lastResult to Failed. The Unity result
 * callback, the AdMob close or load-failure handlers, or the no-ad branch later set isAdFinished
 * back to true. lastResult becomes Finished through the Unity callback or the AdMob rewarded
 * event. The constructor registers the AdMob handlers and starts the first load, and each AdMob
 * close starts the next load.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class VideoAd
{
    /// <summary>
    /// True when no show is pending. IsReady requires it, so a second Show cannot start while one
    /// is running.
    /// </summary>
    public bool isAdFinished { get; private set; } = true;

    private RewardBasedVideoAd rewardBasedVideo;

    public VideoAd()
    {
        // Get singleton reward based video ad reference.
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        // RewardBasedVideoAd is a singleton, so handlers should only be registered once.
        rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
        rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
        rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
        // The first AdMob video starts loading as soon as the object is built.
        RequestRewardBasedVideo();
    }

    /// <summary>
    /// Outcome of the latest Show. It reads correctly only once isAdFinished is true again.
    /// </summary>
    public ShowResult lastResult { get; private set; }

    private void RequestRewardBasedVideo()
    {
        // Create an empty ad request.
        AdRequest.Builder b = new AdRequest.Builder();

        for (int i = 0; i < AdCredentials.testDevices.Length; i++)
        {
            b.AddTestDevice(AdCredentials.testDevices[i]);
        }

        AdRequest request = b.Build();

        rewardBasedVideo.LoadAd(request, AdCredentials.videoAdUnitId);
    }

    public bool IsReady()
    {
        // For example, with a Unity ad ready but a show still pending, this returns false.
        return (Advertisement.IsReady(AdCredentials.unityAd_rewardedVideo) || rewardBasedVideo.IsLoaded()) && isAdFinished;
    }

    public void Show()
    {
        isAdFinished = false;
        // Failed is the default, so an AdMob video closed without a rewarded event reads as
        // Failed.
        lastResult = ShowResult.Failed;

        // Unity Ads is tried first here, the opposite order from the full-screen ad.
        if (Advertisement.IsReady(AdCredentials.unityAd_rewardedVideo))
        {
            Debug.Log("VideoAd.Show: Unity rewarded video shown");
            AppsFlyerUtils.SendStats_UnityAds();
            ShowOptions options = new ShowOptions { resultCallback = unityResultCallback };
            Advertisement.Show(AdCredentials.unityAd_rewardedVideo, options);
        }
        else if (rewardBasedVideo.IsLoaded())
        {
            Debug.Log("VideoAd.Show: AdMob rewarded video shown");
            rewardBasedVideo.Show();
        }
        else
        {
            Debug.LogError("Failed to show rewarded video");
            // Nothing was shown, so the show ends at once and callers read the Failed result.
            isAdFinished = true;
        }
    }

    #region Handlers

    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoLoaded event received");
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
        lastResult = ShowResult.Failed;
        // A failed load also ends any pending show with Failed.
        isAdFinished = true;
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoOpened event received");
        AppsFlyerUtils.SendStats_AdMob();
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoClosed event received");
        // Ending the show on close means lastResult is Finished only if the rewarded event arrived
        // before the close.
        isAdFinished = true;
        // The next video starts loading so IsReady can become true again.
        RequestRewardBasedVideo();
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        string type = args.Type;
        double amount = args.Amount;
        MonoBehaviour.print("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
        // Only the AdMob reward sets Finished; close then ends the show.
        lastResult = ShowResult.Finished;
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoLeftApplication event received");
        AppsFlyerUtils.SendStats_AdMob();
    }

    private void unityResultCallback(ShowResult result)
    {
        // A result arriving when no show is pending is ignored, so it cannot overwrite lastResult.
        if (isAdFinished) return;
        lastResult = result;
        isAdFinished = true;
    }

    #endregion Handlers
}
