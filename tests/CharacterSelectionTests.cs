/*
 * Exercises the CharacterSelection scene through Open, which launches into it and writes coins,
 * owned characters and prefs into the saved progress. Open then loads the scene again so it starts
 * from those values. Input arrives as touches, as the scroll wheel, or as presses through
 * EngineHost.Click, which runs a button only when it is active and enabled on a live object. Press
 * asserts that the click ran, so pressing a hidden button fails the test. Results are read back
 * from PlayerProgressController's progress, from PlayerPrefs and from the skin standing at x 0 on
 * the conveyor. Purchases succeed only when PurchasingStandIn.Approve is called for the product; a
 * press without approval ends as a failed purchase.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The CharacterSelection scene as the example host builds it: browsing the conveyor, selecting,
/// buying with coins, at random or with real money, the coin shop, and coins for a video or a Facebook login.
/// </summary>
public class CharacterSelectionTests
{
    /// <summary>
    /// Large enough to slide one character, whereas a drag of 4% of Screen.width slides nothing.
    /// </summary>
    const float Swipe = 200f;

    public CharacterSelectionTests()
    {
        // PlayerPrefs read the saved file on first use; reading it now lets the launch's reset clear it.
        PlayerPrefs.DeleteAll();
    }

    // ------------------------------------------------------------------------ helpers

    // A launch straight into the scene, then (as when the player comes back to it) the scene loaded again
    // with the given coins, owned characters and saved prefs.
    static void Open(int coins = 0, string[] owned = null, Action prefs = null)
    {
        // The progress is changed after the first launch and before the reload, so the reloaded
        // scene starts from it; with owned null only Sausage is owned.
        TestApp.Start(CharacterSelectionScene.SceneName);
        PlayerProgress progress = PlayerProgressController.Instance.playerProgress;
        progress.coins = coins;
        progress.characters = owned ?? new string[] { "Sausage" };
        if (prefs != null)
        {
            prefs();
        }
        EngineHost.LoadScene(CharacterSelectionScene.SceneName);
        EngineHost.RunSeconds(0.2f);
    }

    static Button Button(string name)
    {
        return CharacterSelectionScene.Buttons[name];
    }

    /// <summary>
    /// activeInHierarchy, so a button under a hidden screen counts as hidden.
    /// </summary>
    static bool Shown(string name)
    {
        return Button(name).gameObject.activeInHierarchy;
    }

    static string Caption(string name)
    {
        return Button(name).transform.Find("Caption").GetComponent<Text>().text;
    }

    static void Press(string name)
    {
        // EngineHost.Click returns false for a missing, disabled or inactive button, so the
        // message names the button that couldn't be pressed.
        Assert.True(EngineHost.Click(Button(name).gameObject), name + " can't be pressed");
    }

    // A finger moving by dx pixels in one frame, then lifted; the slide runs to its end.
    static void Drag(float dx)
    {
        // Only the Moved touch carries deltaPosition; the Began and Ended touches each get one
        // frame, then 0.7 s lets the slide end.
        EngineHost.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(540f, 900f) });
        EngineHost.Frame();
        EngineHost.SetTouches(new Touch { phase = TouchPhase.Moved, position = new Vector2(540f + dx, 900f), deltaPosition = new Vector2(dx, 0f) });
        EngineHost.Frame();
        EngineHost.SetTouches(new Touch { phase = TouchPhase.Ended, position = new Vector2(540f + dx, 900f) });
        EngineHost.RunSeconds(0.7f);
    }

    // The skin of the character standing in the middle of the conveyor (null when none).
    static GameObject Middle()
    {
        // Single throws unless exactly one switcher is within 0.01 of x 0, so the conveyor must be
        // at rest. The last child of visualsContainer is taken as the current skin.
        CharacterSwitcher middle = CharacterSelectionScene.Switchers.Single(s => Mathf.Abs(s.transform.position.x) < 0.01f);
        Transform visuals = middle.visualsContainer;
        return visuals.childCount == 0 ? null : visuals.GetChild(visuals.childCount - 1).gameObject;
    }

    static string MiddleName()
    {
        GameObject skin = Middle();
        // Keeps the name up to its first underscore, e.g. a skin "Tomato_1" gives "Tomato".
        return skin == null ? null : skin.name.Substring(0, skin.name.IndexOf('_'));
    }

    static bool MiddleLocked()
    {
        // Locked means the first shared material of the first SkinnedMeshRenderer under the skin
        // is the scene's LockedMaterial.
        return Middle().GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials[0] == CharacterSelectionScene.Content.LockedMaterial;
    }

    static int Coins
    {
        get { return PlayerProgressController.Instance.playerProgress.coins; }
    }

    static bool Owns(string character)
    {
        return PlayerProgressController.Instance.playerProgress.characters.Contains(character);
    }

    static string Selected
    {
        get { return PlayerPrefs.GetString("character_name"); }
    }

    static bool ShopOpen
    {
        // Both the screen object and the animator's Opened flag must be set.
        get { return CharacterSelectionScene.BuyCoinsScreen.activeSelf && CharacterSelectionScene.BuyCoinsAnimator.GetBool("Opened"); }
    }

    // ------------------------------------------------------------------------ browse

    [Fact]
    public void SwipePastFivePercentOrAnArrowSlidesOneCharacterWrappingAtBothEnds()
    {
        // Sausage is owned by default, so it shows Select. One drag right brings Pineapple,
        // locked, with only the Locked button; two drags left pass back over Sausage to Tomato, on
        // sale for 200.
        Open();
        Assert.Equal("Sausage", MiddleName());
        Assert.False(MiddleLocked());
        Assert.True(Shown("Select"));

        Drag(Swipe);
        Assert.Equal("Pineapple", MiddleName());
        Assert.True(MiddleLocked());
        Assert.True(Shown("Locked"));
        Assert.False(Shown("Select") || Shown("BuyCharacter"));

        Drag(-Swipe);
        Drag(-Swipe);
        Assert.Equal("Tomato", MiddleName());
        Assert.True(Shown("BuyCharacter"));
        Assert.Equal("200", Caption("BuyCharacter"));

        // 4% of the width is under the 5% threshold, so Tomato stays.
        Drag(-0.04f * Screen.width);
        Assert.Equal("Tomato", MiddleName());

        // A second arrow press while the slide runs is ignored.
        Press("NextCharacter");
        // The second press comes while the first slide runs and is ignored, so the conveyor moves
        // one place, from Tomato to Watermelon.
        Press("NextCharacter");
        EngineHost.RunSeconds(0.7f);
        Assert.Equal("Watermelon", MiddleName());
    }

    [Fact]
    public void ScrollWheelInTheEditorSlidesAndShowsTheRealMoneyPrice()
    {
        // The saved achievement unlocks Pineapple, so it shows a 300-coin price instead of Locked.
        // Application.isEditor is set after Open, and each scroll of (0, 1) slides one character.
        Open(prefs: () => PlayerPrefs.SetInt("fruit_stand_achievement_completed", 1));
        Application.isEditor = true;

        EngineHost.SetScroll(new Vector2(0f, 1f));
        EngineHost.RunSeconds(0.7f);
        Assert.Equal("Pineapple", MiddleName());
        Assert.False(Shown("Locked"));
        Assert.Equal("300", Caption("BuyCharacter"));

        EngineHost.SetScroll(new Vector2(0f, 1f));
        EngineHost.RunSeconds(0.7f);
        Assert.Equal("BananaPeel", MiddleName());
        Assert.True(MiddleLocked());
        // BananaPeel stays locked and has only the real-money button, priced 0.99.
        Assert.True(Shown("BuyCharacterRealMoney"));
        Assert.False(Shown("BuyCharacter"));
        Assert.Equal("0.99", Caption("BuyCharacterRealMoney"));
    }

    [Fact]
    public void UnknownSavedCharacterIsReportedAndNotReplacedByTheLast()
    {
        // The unknown saved name is logged. The conveyor then shows a character that is neither
        // Pineapple nor locked nor for sale.
        Open(prefs: () => PlayerPrefs.SetString("character_name", "Carrot"));

        Assert.Contains(EngineHost.Log, line => line.Contains("Character with name 'Carrot' was not found"));
        Assert.NotEqual("Pineapple", MiddleName());
        Assert.False(Shown("Locked") || Shown("BuyCharacter"));
    }

    // ------------------------------------------------------------------------ select and buy

    [Fact]
    public void SelectingAnOwnedCharacterSavesItAndReturnsToTheMainMenu()
    {
        Open(owned: new string[] { "Sausage", "Tomato" });
        Drag(-Swipe);

        Press("Select");
        // The scene stays through fadeTime minus 0.1 s of the fade and has changed 0.3 s later;
        // character_name is saved by then.
        EngineHost.RunSeconds(CharacterSelectionScene.BlackFade.fadeTime - 0.1f);
        Assert.Equal(CharacterSelectionScene.SceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        EngineHost.RunSeconds(0.3f);

        Assert.Equal("Tomato", Selected);
        Assert.Equal(MainMenuScene.SceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BuyingWithEnoughCoinsTakesTheCostOwnsSelectsAndSpawnsTheEffect()
    {
        // 250 coins pay Tomato's 200, leaving 50. The purchase also selects Tomato, unlocks its
        // skin and spawns an effect at the origin.
        Open(coins: 250);
        Drag(-Swipe);

        Press("BuyCharacter");
        EngineHost.Frame();

        Assert.Equal(50, Coins);
        Assert.True(Owns("Tomato"));
        Assert.Equal("Tomato", Selected);
        Assert.True(Shown("Select"));
        Assert.False(Shown("BuyCharacter"));
        Assert.False(MiddleLocked());
        OneTimeEffect effect = UnityEngine.Object.FindObjectOfType<OneTimeEffect>();
        Assert.NotNull(effect);
        Assert.Equal(Vector3.zero, effect.transform.position);
        EngineHost.RunSeconds(1f);
        // == null uses Unity's equality, which is true once the effect has destroyed itself within
        // the second.
        Assert.True(effect == null);
    }

    [Fact]
    public void BuyingWithTooFewCoinsOpensTheCoinShop()
    {
        // 150 coins is short of 200: nothing is taken or granted, the shop opens and the selection
        // screen hides.
        Open(coins: 150);
        Drag(-Swipe);

        Press("BuyCharacter");
        EngineHost.Frame();

        Assert.Equal(150, Coins);
        Assert.False(Owns("Tomato"));
        Assert.True(ShopOpen);
        Assert.False(CharacterSelectionScene.CharacterSelectScreen.activeSelf);
    }

    [Fact]
    public void RandomCharacterCosts100AndIsOneNotOwned()
    {
        // With the other four owned, Watermelon is the only pick the assertions allow; 150 coins
        // minus 100 leaves 50.
        Open(coins: 150, owned: new string[] { "Sausage", "Tomato", "BananaPeel", "Pineapple" });

        Press("RandomCharacter");
        EngineHost.Frame();
        Assert.Equal("Do you whant to get a random character for 100 coins?", CharacterSelectionScene.RandomCharacterDialog.questionText.text);
        // Yes is pressed one frame after the question is shown.
        Press("RandomYes");
        EngineHost.Frame();

        Assert.Equal(50, Coins);
        Assert.True(Owns("Watermelon"));
        Assert.Equal("Watermelon", Selected);
        Assert.Equal("Watermelon", MiddleName());
        Assert.False(MiddleLocked());
        Assert.True(CharacterSelectionScene.CharacterSelectScreen.activeSelf);
        Assert.False(CharacterSelectionScene.BuyCharacterDialog.activeSelf);
    }

    [Fact]
    public void RandomCharacterWithTooFewCoinsOpensTheCoinShop()
    {
        // 50 coins is short of the 100: the shop opens instead of the dialog, and nothing throws.
        Open(coins: 50);

        Press("RandomCharacter");
        EngineHost.Frame();

        Assert.True(ShopOpen);
        Assert.False(CharacterSelectionScene.BuyCharacterDialog.activeSelf);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void RealMoneyCharacterIsGrantedAndSelectedOnlyWhenPaid()
    {
        Open();
        // Two drags right from Sausage pass Pineapple and stop on BananaPeel.
        Drag(Swipe);
        Drag(Swipe);
        Assert.Equal("BananaPeel", MiddleName());

        // Unapproved, the button hides while the purchase runs and returns within 3 frames, with
        // nothing granted.
        Press("BuyCharacterRealMoney");
        Assert.False(Shown("BuyCharacterRealMoney"));
        EngineHost.RunFrames(3);
        Assert.True(Shown("BuyCharacterRealMoney"));
        Assert.False(Owns("BananaPeel"));

        Press("BuyCharacterRealMoney");
        // Approve follows the press, naming the product the button started.
        PurchasingStandIn.Approve("noncons_character_banana");
        EngineHost.RunFrames(3);

        Assert.True(Owns("BananaPeel"));
        Assert.Equal("BananaPeel", Selected);
        Assert.True(Shown("Select"));
        Assert.False(Shown("BuyCharacterRealMoney"));
        Assert.False(MiddleLocked());
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<OneTimeEffect>());
    }

    // ------------------------------------------------------------------------ coin shop

    [Fact]
    public void CoinPacksAndNoAdsAreGrantedOnlyWhenPaid()
    {
        Open();
        Press("CoinsAmount");
        Assert.True(ShopOpen);

        // Not approved, so 0 coins; the approved tier2 purchase below gives 5000 and updates the
        // readout.
        Press("Coins2000");
        EngineHost.RunFrames(3);
        Assert.Equal(0, Coins);

        Press("Coins5000");
        PurchasingStandIn.Approve("cons_coins_tier2");
        EngineHost.RunFrames(3);
        Assert.Equal(5000, Coins);
        Assert.Equal("5000", CharacterSelectionScene.TotalCoins.text_Coins.text);

        // The no-ads pattern is the same: nothing saved without approval, disable_ads once
        // approved. Back in MainMenu the banner stays hidden.
        Press("NoAds");
        EngineHost.RunFrames(3);
        Assert.False(PlayerPrefs.HasKey("disable_ads"));
        Press("NoAds");
        PurchasingStandIn.Approve(PurchaseHandler.noncons_noads);
        Assert.True(PlayerPrefs.HasKey("disable_ads"));

        Press("CloseShop");
        Press("Back");
        EngineHost.RunSeconds(1f);
        Assert.Equal(MainMenuScene.SceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.False(AdsStandIn.BannerShown);
    }

    [Fact]
    public void UnknownCoinAmountIsRefusedAndRestoreNeedsAnApplePlatform()
    {
        Open();
        // Called directly with an amount matching no pack: an error naming 1234 is logged and no
        // purchase starts.
        Button("Coins2000").GetComponent<IAPStoreController>().OnBuyCoins(1234);
        Assert.Contains(EngineHost.Log, line => line.StartsWith("[Error]") && line.Contains("Coins amount 1234"));
        Assert.Empty(PurchasingStandIn.PurchasesStarted);

        // Off an Apple platform, restore only logs a warning; as IPhonePlayer it runs once and
        // logs that it continues.
        Press("RestorePurchases");
        Assert.Contains(EngineHost.Log, line => line.StartsWith("[Warning] RestorePurchases FAIL. Not supported on this platform"));
        Assert.Equal(0, PurchasingStandIn.Restores);

        Application.platform = RuntimePlatform.IPhonePlayer;
        Press("RestorePurchases");
        EngineHost.Frame();
        Assert.Equal(1, PurchasingStandIn.Restores);
        Assert.Contains(EngineHost.Log, line => line.Contains("RestorePurchases continuing: True"));
    }

    [Fact]
    public void AppsFlyerTracksCheckoutFirstAndLaterPurchasesAndFailures()
    {
        Open();
        Press("CoinsAmount");

        Press("Coins2000");
        EngineHost.RunFrames(3);
        Press("Coins2000");
        PurchasingStandIn.Approve("cons_coins_tier1");
        Press("Coins5000");
        PurchasingStandIn.Approve("cons_coins_tier2");

        // Opening the shop sends af_StoreOpen, left out here. Each press sends a checkout. The
        // unapproved purchase then sends af_purchaseFailed with reason PaymentDeclined. The first
        // approved one sends af_purchaseFirst and the later one sends af_purchase.
        string[] purchases = AppsFlyerStandIn.Events.Select(e => e.name).Where(n => n != "af_StoreOpen").ToArray();
        Assert.Equal(new string[] { "af_initiated_checkout", "af_purchaseFailed", "af_initiated_checkout", "af_purchaseFirst", "af_initiated_checkout", "af_purchase" }, purchases);
        AppsFlyerStandIn.Event checkout = AppsFlyerStandIn.Events.First(e => e.name == "af_initiated_checkout");
        // The first checkout came from Coins2000, so that pack is cons_coins_tier1.
        Assert.Equal("cons_coins_tier1", checkout.values["af_content_id"]);
        Assert.Equal("PaymentDeclined", AppsFlyerStandIn.Events.First(e => e.name == "af_purchaseFailed").values["af_PurchaseFailureReason"]);
        Assert.Equal("cons_coins_tier2", AppsFlyerStandIn.Events.Last().values["af_content_id"]);
    }

    // ------------------------------------------------------------------------ free coins

    [Fact]
    public void WatchedVideoGives50CoinsAndItsTimeIsReadBackAtTheNextStart()
    {
        Open();
        Assert.True(Shown("CoinsForAd"));
        Assert.Equal("50", Caption("CoinsForAd"));

        // Five frames are enough for the video to finish and grant 50 coins, hide the button and
        // save the time.
        Press("CoinsForAd");
        EngineHost.RunFrames(5);

        Assert.Equal(50, Coins);
        Assert.False(Shown("CoinsForAd"));
        string saved = PlayerPrefs.GetString("last_ad_offer_time");
        // The time is saved in round-trip "o" form and must be within 10 s of now.
        DateTime time = DateTime.ParseExact(saved, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        Assert.True((DateTime.Now - time).TotalSeconds < 10);

        EngineHost.LoadScene(CharacterSelectionScene.SceneName);
        EngineHost.RunSeconds(0.2f);
        // The reload logs the saved time back as read, and the button stays hidden.
        Assert.Contains("[Warning] lastAdShowTime: " + saved, EngineHost.Log);
        Assert.False(Shown("CoinsForAd"));
    }

    [Fact]
    public void VideoButtonWaitsForADelayOf300SecondsAndAReadyVideo()
    {
        // 290 s since the last video keeps the button hidden and 310 s shows it, so the delay lies
        // between; it also hides within one frame of no video being ready.
        Open(prefs: () => PlayerPrefs.SetString("last_ad_offer_time", DateTime.Now.AddSeconds(-290).ToString("o")));
        Assert.False(Shown("CoinsForAd"));

        Open(prefs: () => PlayerPrefs.SetString("last_ad_offer_time", DateTime.Now.AddSeconds(-310).ToString("o")));
        Assert.True(Shown("CoinsForAd"));

        AdsStandIn.Available = false;
        EngineHost.Frame();
        Assert.False(Shown("CoinsForAd"));
    }

    [Fact]
    public void FacebookLoginGivesCoinsOnce()
    {
        Open();
        Assert.Equal("200", Caption("CoinsForFacebook"));

        // Facebook login grants 200 once: the button hides while it runs and after success,
        // including after a reload.
        Press("CoinsForFacebook");
        // Hidden while the login runs and once it has succeeded.
        Assert.False(Shown("CoinsForFacebook"));
        EngineHost.RunFrames(3);
        Assert.Equal(200, Coins);
        Assert.False(Shown("CoinsForFacebook"));

        EngineHost.LoadScene(CharacterSelectionScene.SceneName);
        EngineHost.RunSeconds(0.2f);
        Assert.False(Shown("CoinsForFacebook"));

        // A logout and a new login give nothing more.
        PlayServices.Instance.LogoutFromFacebook();
        EngineHost.LoadScene(CharacterSelectionScene.SceneName);
        EngineHost.RunSeconds(0.2f);
        Press("CoinsForFacebook");
        EngineHost.RunFrames(3);
        Assert.Equal(2, FacebookStandIn.LoginAttempts);
        Assert.Equal(200, Coins);
    }

    [Fact]
    public void FailedFacebookLoginGivesNothingAndKeepsTheButton()
    {
        Open();
        // A failed login grants nothing and keeps the button for another try.
        FacebookStandIn.LoginFails = true;

        Press("CoinsForFacebook");
        EngineHost.RunFrames(3);

        Assert.Equal(0, Coins);
        Assert.True(Shown("CoinsForFacebook"));
    }
}
