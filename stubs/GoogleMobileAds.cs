// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api), a service that is not rebuilt here: a plain
// stand-in whose ads load on a later frame and raise their events in the order a real load and show would
// (loaded; opening, started, rewarded, closed). Test controls and records live in AdsStandIn (Advertisements.cs).
using System;
using System.Collections.Generic;

// Opening/closed on a banner and leaving the application come from a user's tap, which never happens here.
#pragma warning disable 0067

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            UnityEngine.Debug.Log("[Google Mobile Ads stand-in] initialized with app id " + appId);
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId)
            {
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition
    {
        Bottom
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    // Shared load bookkeeping of the interstitial and rewarded ads. EngineHost.Reset drops pending frame work, so
    // an ad that was loading then would never hear back; the game keeps these ad objects in statics that outlive
    // a reset, so a reset counts as a new app session in which every requested ad has finished loading (silently).
    internal static class AdLoads
    {
        internal static readonly List<Action> onReset = new List<Action>();

        static AdLoads()
        {
            UnityEngine.EngineHost.Resetting += () =>
            {
                foreach (Action a in onReset.ToArray()) a();
            };
        }

        internal const string NoFill = "No fill";

        /// <summary>
        /// Answers a load request on a later frame, as the SDK calls back: failed with "No fill" while
        /// AdMob is unavailable, else loaded. Nothing is answered once the ad is gone.
        /// </summary>
        internal static void AnswerLater(Func<bool> gone, Action loaded, Action<AdFailedToLoadEventArgs> failed)
        {
            UnityEngine.EngineHost.Later(() =>
            {
                if (gone()) return;
                if (!AdsStandIn.AdMobAvailable)
                {
                    failed(new AdFailedToLoadEventArgs { Message = NoFill });
                    return;
                }
                loaded();
            });
        }
    }

    public class BannerView
    {
        internal static readonly List<BannerView> views = new List<BannerView>();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        private bool loaded;
        private bool hidden;
        private bool destroyed;

        static BannerView()
        {
            UnityEngine.EngineHost.Resetting += () => views.Clear();
        }

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            views.Add(this);
        }

        internal bool isOnScreen
        {
            get { return loaded && !hidden && !destroyed; }
        }

        public void LoadAd(AdRequest request)
        {
            if (destroyed) return;
            AdLoads.AnswerLater(() => destroyed,
                () => { loaded = true; if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); },
                e => { if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, e); });
        }

        public void Hide()
        {
            hidden = true;
        }

        public void Destroy()
        {
            destroyed = true;
            views.Remove(this);
        }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        private bool requested;
        private bool loaded;
        private bool destroyed;

        public InterstitialAd(string adUnitId)
        {
            AdLoads.onReset.Add(OnReset);
        }

        private void OnReset()
        {
            if (requested) loaded = true;
        }

        public void LoadAd(AdRequest request)
        {
            if (destroyed) return;
            requested = true;
            loaded = false;
            AdLoads.AnswerLater(() => destroyed,
                () => { loaded = true; if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); },
                e => { if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, e); });
        }

        public bool IsLoaded()
        {
            return loaded && !destroyed && AdsStandIn.AdMobAvailable;
        }

        public void Show()
        {
            if (!IsLoaded())
            {
                UnityEngine.Debug.LogWarning("[Google Mobile Ads stand-in] interstitial is not loaded");
                return;
            }
            // An interstitial is shown once; showing another needs a new load.
            loaded = false;
            requested = false;
            AdsStandIn.InterstitialsShown++;
            UnityEngine.EngineHost.Later(() =>
            {
                if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
                UnityEngine.EngineHost.Later(() =>
                {
                    if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
                });
            });
        }

        public void Destroy()
        {
            destroyed = true;
            loaded = false;
            AdLoads.onReset.Remove(OnReset);
        }
    }

    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd instance;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        private bool requested;
        private bool loaded;

        private RewardBasedVideoAd()
        {
            AdLoads.onReset.Add(OnReset);
        }

        static RewardBasedVideoAd()
        {
            // A reset is a new app session: the SDK's singleton (and the handlers the game added to it) start anew.
            UnityEngine.EngineHost.Resetting += () => instance = null;
        }

        public static RewardBasedVideoAd Instance
        {
            get
            {
                if (instance == null) instance = new RewardBasedVideoAd();
                return instance;
            }
        }

        private void OnReset()
        {
            if (requested) loaded = true;
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            requested = true;
            loaded = false;
            AdLoads.AnswerLater(() => false,
                () => { loaded = true; if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); },
                e => { if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, e); });
        }

        public bool IsLoaded()
        {
            return loaded && AdsStandIn.AdMobAvailable;
        }

        public void Show()
        {
            if (!IsLoaded())
            {
                UnityEngine.Debug.LogWarning("[Google Mobile Ads stand-in] rewarded video is not loaded");
                return;
            }
            // A rewarded video is shown once; showing another needs a new load.
            loaded = false;
            requested = false;
            bool watched = !AdsStandIn.Skip;
            UnityEngine.EngineHost.Later(() =>
            {
                if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
                if (OnAdStarted != null) OnAdStarted(this, EventArgs.Empty);
                UnityEngine.EngineHost.Later(() =>
                {
                    if (watched && OnAdRewarded != null) OnAdRewarded(this, new Reward { Type = "coins", Amount = 1 });
                    if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
                });
            });
        }
    }
}
