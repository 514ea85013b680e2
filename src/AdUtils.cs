/// <summary>
/// Holds one shared banner, interstitial and rewarded video wrapper, created together after the
/// Google Mobile Ads SDK is initialized with the app ID. Initialize returns early only when all
/// three fields are set. Each property calls it when its own field is null, so the first access to
/// any property creates all three. Callers such as WinScreen reach the ads only through these
/// properties.
/// </summary>
public class AdUtils
{
    private static BannerAd _bannerAd = null;
    private static FullScreenBannerAd _fullScreenBannerAd;
    private static VideoAd _videoAd;

    public static bool initialized
    {
        get { return _bannerAd != null && _fullScreenBannerAd != null && _videoAd != null; }
    }

    public static void Initialize()
    {
        if (initialized) return;
        GoogleMobileAds.Api.MobileAds.Initialize(AdCredentials.appId);
        _bannerAd = new BannerAd();
        _fullScreenBannerAd = new FullScreenBannerAd();
        _videoAd = new VideoAd();
    }

    public static BannerAd bannerAd
    {
        get
        {
            if (_bannerAd == null) Initialize();
            return _bannerAd;
        }
    }

    public static FullScreenBannerAd fullScreenBannerAd
    {
        get
        {
            if (_fullScreenBannerAd == null) Initialize();
            return _fullScreenBannerAd;
        }
    }

    public static VideoAd videoAd
    {
        get
        {
            if (_videoAd == null) Initialize();
            return _videoAd;
        }
    }
}
