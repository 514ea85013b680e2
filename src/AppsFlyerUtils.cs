/*
 * Sends analytics events through AppsFlyer. A persistent component starts the SDK and reports
 * play-session length each time the app goes to the background or quits. Static helpers report
 * store, checkout, purchase, ad and level events. Purchases use a PlayerPrefs flag so the first
 * one is sent under a separate event name.
 */
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyerUtils : MonoBehaviour
{
    private static readonly string devKey = "<APPSFLYER_DEV_KEY>";
    private static readonly string androidBundleId = "com.example.app";
    private static readonly string iosBundleId = "com.example.app";
    private static readonly string appleAppId = "<APPLE_APP_ID>";
    /// <summary>
    /// PlayerPrefs key that marks that a purchase was already reported; only its presence is
    /// checked, never its value.
    /// </summary>
    private static readonly string playerPrefs_FirstPurchaseHappened = "FirstPurchaseHappened";

    private static readonly string af_PlaySessionDuration = "af_PlaySessionDuration";
    /// <summary>
    /// True while the app is in the background, so the focus and pause callbacks send one session
    /// event between them instead of two.
    /// </summary>
    private bool isPaused = false;
    /// <summary>
    /// Time.time of the last session event sent, which starts the next measured session; 0 means
    /// the session is measured from startup.
    /// </summary>
    private float lastPauseTime = 0;

    // Use this for initialization
    private void Start()
    {
        // Keeps this component across scene loads so the pause, focus and quit callbacks keep
        // reporting sessions.
        DontDestroyOnLoad(this);

        // The key is set before init is called with the same key.
        AppsFlyer.setAppsFlyerKey(devKey);

        // Init module with your appsflyer developer key
        AppsFlyer.init(devKey);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus and pausing both come when the app goes to the background; only the first
        // sends the session.
        if (!hasFocus && !isPaused) SendStats_PlaySessionDuration();
        isPaused = !hasFocus;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // The isPaused guard stops a second send when focus loss has already sent this session.
        if (pauseStatus && !isPaused) SendStats_PlaySessionDuration();
        isPaused = pauseStatus;
    }

    private void OnApplicationQuit()
    {
        // Quit sends without the isPaused guard, so a quit straight after going to the background
        // sends a second, short session.
        SendStats_PlaySessionDuration();
    }

    private void SendStats_PlaySessionDuration()
    {
        float curTime = Time.time;
        // Session length is the time since the last send, for example a send at 30.4 then another
        // at 95.0 gives 64.6, reported as "65".
        float dt = curTime - lastPauseTime;
        lastPauseTime = curTime;

        var eventValues = new Dictionary<string, string>()
        {
            {"af_quantity", Mathf.RoundToInt(dt).ToString()}
        };
        AppsFlyer.trackRichEvent(af_PlaySessionDuration, eventValues);
    }

    public static void SendStats_StoreOpen()
    {
        AppsFlyer.trackRichEvent("af_StoreOpen", new Dictionary<string, string>());
    }

    public static void SendStats_InitiatedCheckout(string contentId, string currency, string price)
    {
        var eventValues = new Dictionary<string, string>()
        {
            {"af_content_id", contentId},
            {"af_currency",  currency},
            {"af_price", price  }
        };
        AppsFlyer.trackRichEvent("af_initiated_checkout", eventValues);
    }

    public static void SendStats_Purchase(string contentId, string currency, string revenue)
    {
        var eventValues = new Dictionary<string, string>()
        {
            {"af_content_id", contentId},
            {"af_currency",  currency},
            {"af_revenue",revenue }
        };

        // Only the first purchase, when the key is absent, sets the key and is sent as
        // af_purchaseFirst; every later one is sent as af_purchase.
        if (PlayerPrefs.HasKey(playerPrefs_FirstPurchaseHappened))
        {
            AppsFlyer.trackRichEvent("af_purchase", eventValues);
        }
        else
        {
            PlayerPrefs.SetString(playerPrefs_FirstPurchaseHappened, "true");
            AppsFlyer.trackRichEvent("af_purchaseFirst", eventValues);
        }
    }

    public static void SendStats_PurchaseFailed(string contentId, string reason)
    {
        var eventValues = new Dictionary<string, string>()
        {
            {"af_content_id", contentId},
            {"af_PurchaseFailureReason", reason}
        };

        AppsFlyer.trackRichEvent("af_purchaseFailed", eventValues);
    }

    public static void SendStats_UnityAds()
    {
        var eventValues = new Dictionary<string, string>();

        AppsFlyer.trackRichEvent("af_UnityAds", eventValues);
    }

    public static void SendStats_AdMob()
    {
        var eventValues = new Dictionary<string, string>();

        AppsFlyer.trackRichEvent("af_AdMob", eventValues);
    }

    public static void SendStats_TutorialCompleted()
    {
        var eventValues = new Dictionary<string, string>();

        AppsFlyer.trackRichEvent("af_tutorial_completion", eventValues);
    }

    public static void SendStats_LevelCompleted(string worldName, string levelName)
    {
        var eventValues = new Dictionary<string, string>();

        // The event name carries the world and level, for example world "Forest" and level "3"
        // give "af_LevelCompleted_Forest_3".
        AppsFlyer.trackRichEvent("af_LevelCompleted_" + worldName + "_" + levelName, eventValues);
    }
}
