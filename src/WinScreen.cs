/*
 * Win screen that shows the coins gained and offers a rewarded video to double them. OnEnable
 * fills the label and shows the double-coins button only when a video is ready. ShowAd records the
 * offer and starts the video. Update then polls the shared VideoAd until the show ends, and only a
 * Finished result grants the offer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class WinScreen : MonoBehaviour
{
    public Text text_FinalScore;
    public Text text_GainedCoins;

    public GameObject go_DoubleCoinsLarge;

    /// <summary>
    /// Offer to grant after the current video; it is reset to None once granted.
    /// </summary>
    private GameOverScreen.SpecialOffer specialOffer = GameOverScreen.SpecialOffer.None;

    private GameControllerSingletone gameController;

    /// <summary>
    /// Set by ShowAd; Update polls the video only while this is true.
    /// </summary>
    private bool showingVideoAd;

    private void Start()
    {
    }

    private void OnEnable()
    {
        gameController = GameControllerSingletone.Instance;
        // The button is hidden first so it stays hidden when there is no game controller.
        go_DoubleCoinsLarge.SetActive(false);
        if (gameController == null)
            return;

        // Set text
        text_GainedCoins.text = "COINS: " + gameController.CoinsGained;

        // The offer appears only when a video can start, since IsReady also requires no pending
        // show.
        go_DoubleCoinsLarge.SetActive(AdUtils.videoAd.IsReady());
    }

    private void Update()
    {
        if (!showingVideoAd)
            return;

        // When no ad was available, Show ends at once, so the next frame handles a Failed result.
        if (AdUtils.videoAd.isAdFinished)
        {
            HandleShowResult(AdUtils.videoAd.lastResult);
        }
    }

    public void ShowAd(GameOverScreen.SpecialOffer specialOffer)
    {
        this.specialOffer = specialOffer;
        AdUtils.videoAd.Show();
        showingVideoAd = true;
    }

    public void ShowAdDoubleCoins()
    {
        ShowAd(GameOverScreen.SpecialOffer.DoubleCoins);
    }

    private void HandleShowResult(ShowResult result)
    {
        // Cleared first so each show's result is handled once.
        showingVideoAd = false;
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                HandleSpecialOffer();
                break;

            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;

            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    private void HandleSpecialOffer()
    {
        switch (specialOffer)
        {
            case GameOverScreen.SpecialOffer.DoubleCoins:
                gameController.DoubleTheCoins();
                // The label is refreshed after doubling, and the button is hidden so the coins
                // cannot be doubled twice from this screen.
                text_GainedCoins.text = "COINS: " + gameController.CoinsGained;
                specialOffer = GameOverScreen.SpecialOffer.None;
                go_DoubleCoinsLarge.SetActive(false);
                break;
        }
    }
}
