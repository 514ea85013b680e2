/*
 * Drives the MainMenu scene the way a player would: a launch, then presses on the Play button,
 * drags, lost health and button clicks, each followed by enough simulated time for the game to
 * react. The offers are read from the game-over and win screens. The ads shown and the events sent
 * are read from the counters in AdsStandIn and AppsFlyerStandIn. The full-screen ad depends on the
 * number of deaths and on the next scene start, so several tests loop death and restart and then
 * check what the following scene start shows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Ads in the MainMenu scene as the example host builds it: the rewarded offers on the game-over and
/// win screens, the full-screen ad after enough deaths, the banner and the no-ads purchase.
/// </summary>
public class AdsTests
{
    /// <summary>
    /// Read from MainMenuScene on each access rather than cached, so after a restart or scene load
    /// it gives whatever MainMenuScene then holds.
    /// </summary>
    static GameControllerSingletone Game
    {
        get { return MainMenuScene.GameController; }
    }

    static GameOverScreen GameOver
    {
        get { return MainMenuScene.GameOver; }
    }

    /// <summary>
    /// The ids go into PlayerPrefs between the launch and the reload of MainMenu, so they are in
    /// place when the scene starts again; the half second lets that start run.
    /// </summary>
    static void StartLevel(int world, int level)
    {
        TestApp.Start();
        PlayerPrefs.SetInt("WorldId", world);
        PlayerPrefs.SetInt("GameLoopId", level);
        EngineHost.LoadScene("MainMenu");
        EngineHost.RunSeconds(0.5f);
    }

    /// <summary>
    /// Invokes onClick directly, so a hidden button still responds here, unlike EngineHost.Click;
    /// the 0.1 s lets the response run.
    /// </summary>
    static void Click(string button)
    {
        MainMenuScene.Buttons[button].onClick.Invoke();
        EngineHost.RunSeconds(0.1f);
    }

    static Touch Finger(float x, TouchPhase phase)
    {
        return new Touch { position = new Vector2(x, 500f), phase = phase };
    }

    /// <summary>
    /// A finger put down and dragged by dx pixels, then held.
    /// </summary>
    static void Drag(float dx)
    {
        // The Began touch at x 540 lasts exactly one frame before the Moved touch at 540 + dx
        // replaces it, so the move reads as a drag from 540; no Ended touch follows, so the finger
        // stays down.
        EngineHost.SetTouches(Finger(540f, TouchPhase.Began));
        EngineHost.Frame();
        EngineHost.SetTouches(Finger(540f + dx, TouchPhase.Moved));
        EngineHost.RunSeconds(0.5f);
    }

    /// <summary>
    /// Presses Play and runs the given seconds of play; aside, the finger holds the player beside the
    /// lanes, clear of every obstacle and of the star.
    /// </summary>
    static void Play(float seconds, bool aside)
    {
        // The wait allows one second past the target, e.g. up to 8.5 s for 7.5 s of play, and its
        // result isn't asserted; with seconds 0 the condition can hold at once, so the run is cut
        // short almost at its start.
        MainMenuScene.PlayButton.onClick.Invoke();
        if (aside)
        {
            Drag(250f);
        }
        TestApp.RunUntil(() => Game.playTime >= seconds, seconds + 1f);
    }

    /// <summary>
    /// The player takes a hit; returns once the restart menu shows.
    /// </summary>
    static void Hit()
    {
        // With Health at 1, as after the extra life, this one point ends the run; the assert fails
        // the test if the game-over screen isn't active within 2 s.
        MainMenuScene.PlayerController.Health -= 1;
        Assert.True(TestApp.RunUntil(() => GameOver.gameObject.activeSelf, 2f));
    }

    static void Restart()
    {
        // Click already ran 0.1 s, so the restart gets 0.3 s in all.
        Click("Restart");
        EngineHost.RunSeconds(0.2f);
    }

    static void AssertOffers(bool extraLife, bool doubleSmall, bool doubleLarge)
    {
        Assert.Equal(extraLife, GameOver.go_ExtraLife.activeSelf);
        Assert.Equal(doubleSmall, GameOver.go_DoubleCoinsSmall.activeSelf);
        Assert.Equal(doubleLarge, GameOver.go_DoubleCoinsLarge.activeSelf);
        // The video logo goes with the pair of small buttons.
        Assert.Equal(extraLife && doubleSmall, GameOver.go_VideoLogo.activeSelf);
    }

    static int Events(string name)
    {
        // Counts every event of that name so far, so where earlier events may exist tests compare
        // with a count taken before the click.
        return AppsFlyerStandIn.Events.FindAll(e => e.name == name).Count;
    }

    static int FullScreenAdsShown()
    {
        // A full-screen ad is an interstitial or a Unity Ads placement named "video"; other
        // placement names are left out.
        return AdsStandIn.InterstitialsShown + AdsStandIn.UnityAdsShown.FindAll(p => p == "video").Count;
    }

    [Fact]
    public void WatchedVideoContinuesTheRunUntilItEndsAgain()
    {
        // More than 7 s of play, kept clear by the drag aside, earns the extra life and the small
        // double-coins pair; a run ended at once offers only the large double-coins.
        StartLevel(1, 3);
        Play(7.5f, true);
        Hit();
        Assert.True(Game.playTime > 7f);
        // Taken before the video: the resumed stage drops by one but not below 0 (stage 2 resumes
        // at 1, 0 stays 0) and speedStage is kept.
        GeneratorState atDeath = MainMenuScene.Generator.CurrentState();
        AssertOffers(true, true, false);

        Click("ExtraLife");

        Assert.False(GameOver.gameObject.activeSelf);
        AudioSource music = MainMenuScene.Music.GetComponent<AudioSource>();
        Assert.Same(MainMenuScene.Content.ContinueMusic, music.clip);
        Assert.True(music.isPlaying);
        var shown = new List<string>();
        Text countdown = MainMenuScene.Countdown.countdownText;
        // A text is added only while the countdown is active and only when it differs from the
        // last one added, so a number shown over many frames is recorded once; the loop stops once
        // the game plays again.
        TestApp.RunUntil(() =>
        {
            if (MainMenuScene.Countdown.IsActive() && countdown.text != "" && (shown.Count == 0 || shown[shown.Count - 1] != countdown.text))
            {
                shown.Add(countdown.text);
            }
            return Game.IsPlaying();
        }, 6f);
        Assert.Equal(new[] { "5", "4", "3", "2", "1", "GO!" }, shown);
        Assert.True(MainMenuScene.Generator.Active);
        Assert.Equal(Mathf.Max(0, atDeath.stage - 1), MainMenuScene.Generator.CurrentState().stage);
        Assert.Equal(atDeath.speedStage, MainMenuScene.Generator.CurrentState().speedStage);
        Assert.True(MainMenuScene.Player.gameObject.activeSelf);
        Assert.Equal(1, MainMenuScene.PlayerController.Health);

        // A 250-pixel drag left must move the player more than 5 units, and 2 s must add at least
        // 1.9 s of playTime: input and the play clock both resumed.
        float x = MainMenuScene.Player.transform.position.x;
        Drag(-250f);
        Assert.True(MainMenuScene.Player.transform.position.x < x - 5f);
        float resumedAt = Game.playTime;
        EngineHost.RunSeconds(2f);
        Assert.True(Game.playTime > resumedAt + 1.9f);

        // One hit ends the run again; the extra life was used up.
        Hit();
        AssertOffers(false, false, true);
        // The extra-life video was the only Unity Ads video watched, so one af_UnityAds event is
        // expected.
        Assert.Equal(1, Events("af_UnityAds"));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void WatchedVideoDoublesTheRunsCoinsSkippedOrFailedChangesNothing()
    {
        TestApp.Start();
        Play(2f, false);
        Hit();
        int gained = Game.CoinsGained;
        int total = Game.TotalCoins;
        Assert.True(gained > 0);

        // A skipped video leaves TotalCoins alone and keeps the button for another try.
        AdsStandIn.Skip = true;
        Click("DoubleCoinsLarge");
        Assert.Equal(total, Game.TotalCoins);
        Assert.True(GameOver.go_DoubleCoinsLarge.activeSelf);

        AdsStandIn.Skip = false;
        Click("DoubleCoinsLarge");
        // The run's coins are already in TotalCoins, so a watched video adds gained once more: 110
        // with 10 gained becomes 120, and the screen shows 20.
        Assert.Equal(total - gained + 2 * gained, Game.TotalCoins);
        Assert.Equal("COINS: " + 2 * gained, GameOver.text_GainedCoins.text);
        AssertOffers(false, false, false);

        // The win screen, through the Google rewarded video when Unity Ads has none.
        Restart();
        // Invincible for 30 s, the run can't end in a hit and goes on until the win screen shows.
        MainMenuScene.PlayButton.onClick.Invoke();
        MainMenuScene.PlayerController.GiveInvincibility(30f);
        Assert.True(TestApp.RunUntil(() => MainMenuScene.Win.gameObject.activeSelf, 30f));
        gained = Game.CoinsGained;
        total = Game.TotalCoins;
        Assert.True(gained > 0);
        Assert.True(MainMenuScene.Win.go_DoubleCoinsLarge.activeSelf);

        // No Unity Ads video and no AdMob yet: the click changes nothing.
        AdsStandIn.Available = false;
        Click("WinDoubleCoins");
        Assert.Equal(total, Game.TotalCoins);
        Assert.True(MainMenuScene.Win.go_DoubleCoinsLarge.activeSelf);

        AdsStandIn.AdMobAvailable = true;
        int adMobViews = Events("af_AdMob");
        Click("WinDoubleCoins");
        Assert.Equal(total + gained, Game.TotalCoins);
        Assert.Equal("COINS: " + 2 * gained, MainMenuScene.Win.text_GainedCoins.text);
        Assert.False(MainMenuScene.Win.go_DoubleCoinsLarge.activeSelf);
        Assert.Equal(adMobViews + 1, Events("af_AdMob"));
    }

    [Fact]
    public void ShortRunOffersOnlyDoubleCoinsAndNoReadyAdNoOffer()
    {
        // A run ended at once gets only the large double-coins offer; with no ad available, none.
        TestApp.Start();
        Play(0f, false);
        Hit();
        AssertOffers(false, false, true);

        Restart();
        AdsStandIn.Available = false;
        Play(0f, false);
        Hit();
        AssertOffers(false, false, false);
    }

    [Fact]
    public void SixDeathsBringTheInterstitialAtTheNextSceneStartOnceAnAdIsReady()
    {
        TestApp.Start();
        // Five death-and-restart rounds, then a sixth death; the game-over screen itself shows no
        // full-screen ad.
        for (int death = 1; death <= 5; death++)
        {
            Play(0f, false);
            Hit();
            Restart();
        }
        Play(0f, false);
        Hit();
        Assert.Equal(0, FullScreenAdsShown());

        // Not shown with no ad ready; the deaths still count.
        AdsStandIn.Available = false;
        // This restart is a scene start, but with no ad ready nothing shows and the deaths stay
        // counted.
        Restart();
        Assert.Equal(0, FullScreenAdsShown());

        AdsStandIn.Available = true;
        int adMobViews = Events("af_AdMob");
        // Opening character selection is the next scene start, where the interstitial shows with
        // one more af_AdMob event.
        Click("Characters");
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(1, AdsStandIn.InterstitialsShown);
        Assert.Equal(adMobViews + 1, Events("af_AdMob"));

        // The counters start again.
        CharacterSelectionScene.Buttons["Back"].onClick.Invoke();
        EngineHost.RunSeconds(1f);
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(1, FullScreenAdsShown());
    }

    [Fact]
    public void AfterAnInterstitialIsClosedTheNextDueAdIsAgainAnInterstitial()
    {
        TestApp.Start();
        // Unity Ads is never ready, so the due ad is the interstitial; each round of six deaths
        // ends with a restart showing one, giving 1 then 2.
        AdsStandIn.UnityAdsReady = false;
        for (int shown = 1; shown <= 2; shown++)
        {
            for (int death = 1; death <= 6; death++)
            {
                Play(0f, false);
                Hit();
                Restart();
            }
            Assert.Equal(shown, AdsStandIn.InterstitialsShown);
        }
    }

    [Fact]
    public void ThreeLongDeathsBringTheUnityVideoWhenNoInterstitialIsLoaded()
    {
        TestApp.Start();
        // With no interstitial loaded, three 30 s runs held aside are needed; the first two
        // restarts show nothing.
        AdsStandIn.AdMobAvailable = false;
        for (int death = 1; death <= 2; death++)
        {
            Play(30f, true);
            Hit();
            Restart();
            Assert.Equal(0, FullScreenAdsShown());
        }
        Play(30f, true);
        Hit();

        // The third restart shows the Unity "video" placement once, with one af_UnityAds event.
        Restart();

        Assert.Equal(new[] { "video" }, AdsStandIn.UnityAdsShown);
        Assert.Equal(0, AdsStandIn.InterstitialsShown);
        Assert.Equal(1, Events("af_UnityAds"));
    }

    [Fact]
    public void BannerShowsOutsideCharacterSelectionUntilAdsAreBoughtOff()
    {
        TestApp.Start();
        Assert.True(AdsStandIn.BannerShown);

        Click("Characters");
        EngineHost.RunSeconds(0.5f);
        Assert.False(AdsStandIn.BannerShown);
        CharacterSelectionScene.Buttons["Back"].onClick.Invoke();
        EngineHost.RunSeconds(1f);
        Assert.True(AdsStandIn.BannerShown);

        Click("Settings");
        Click("DisableAds");
        // The approved no-ads purchase hides the banner at once and saves disable_ads.
        PurchasingStandIn.Approve(PurchaseHandler.noncons_noads);
        Assert.False(AdsStandIn.BannerShown);
        Assert.True(PlayerPrefs.HasKey("disable_ads"));

        // Six deaths later the next scene start shows nothing.
        Click("SettingsBack");
        // Six deaths would otherwise bring a full-screen ad at the next restart; after the
        // purchase nothing shows.
        for (int death = 1; death <= 6; death++)
        {
            Play(0f, false);
            Hit();
            Restart();
        }
        Assert.Equal(0, FullScreenAdsShown());
        Assert.False(AdsStandIn.BannerShown);
    }
}
