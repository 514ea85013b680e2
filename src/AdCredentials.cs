/// <summary>
/// Holds the AdMob app and ad unit IDs, the test device IDs added to every AdMob request, and the
/// Unity Ads placement names the video ad classes check.
/// </summary>
class AdCredentials
{
    public static string appId = "<ADMOB_APP_ID>";
    public static string bannerAdUnitId = "<ADMOB_BANNER_AD_UNIT_ID>";
    public static string fsBannerAdUnitId = "<ADMOB_INTERSTITIAL_AD_UNIT_ID>";
    public static string videoAdUnitId = "<ADMOB_REWARDED_AD_UNIT_ID>";

    public static string[] testDevices = new string[]
    {
            "<TEST_DEVICE_ID>"
    };

    public static string unityAd_video = "video";
    public static string unityAd_rewardedVideo = "rewardedVideo";
}
