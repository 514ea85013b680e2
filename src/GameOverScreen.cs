using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

/// <summary>
/// Game-over panel that offers an extra life or double coins in exchange for a completed rewarded
/// video.
/// </summary>
public class GameOverScreen : MonoBehaviour
{
    public enum SpecialOffer
    {
        ExtraLife,
        DoubleCoins,
        None,
    }

    public Text text_FinalScore;
    public Text text_GainedCoins;

    public GameObject go_ExtraLife;
    public GameObject go_DoubleCoinsSmall;
    public GameObject go_DoubleCoinsLarge;
    public GameObject go_VideoLogo;

    private GameControllerSingletone gameController;

    private bool showingVideoAd = false;
    private SpecialOffer specialOffer = SpecialOffer.None;

    /// <summary>
    /// These flags persist across re-enables of this panel, so each offer can be used at most once
    /// while this component lives.
    /// </summary>
    private bool extraLifeIsAvailable = true;
    private bool doubleCoinsIsAvailable = true;

    // Use this for initialization
    void Start ()
    {
	}

    void OnEnable()
    {
        // All offer buttons are hidden first, so with no controller or no ready ad the panel shows
        // only the score text.
        gameController = GameControllerSingletone.Instance;

        // set deafult buttons states to inactive
        go_ExtraLife.SetActive(false);
        go_DoubleCoinsSmall.SetActive(false);
        go_DoubleCoinsLarge.SetActive(false);
        go_VideoLogo.SetActive(false);

        if (gameController == null)
            return;

        // update UI text
        text_GainedCoins.text = "COINS: " + gameController.CoinsGained;

        // if ad is ready then show buttons for offer activation
        if (AdUtils.videoAd.IsReady())
        {
            // we offer continue game only after 7 seconds of play
            // to avoid player intentionally dying after easy part for a free offer
            go_ExtraLife.SetActive(extraLifeIsAvailable && GameControllerSingletone.Instance.playTime > 7f);
            
            // small and large buttons are never shown together
            go_DoubleCoinsSmall.SetActive(doubleCoinsIsAvailable && go_ExtraLife.activeInHierarchy);
            // The large double-coins button takes the place of the pair whenever the extra-life
            // button is hidden.
            go_DoubleCoinsLarge.SetActive(doubleCoinsIsAvailable && !go_ExtraLife.activeInHierarchy);

            // ad logo is showed when there are two buttons
            go_VideoLogo.SetActive(go_DoubleCoinsSmall.activeInHierarchy && go_ExtraLife.activeInHierarchy);
        }
    }

    void Update()
    {
        // Ad completion is polled every frame instead of using a callback; the flag stops polling
        // once a result is handled.
        if (showingVideoAd)
        {
            // waiting for comletion
            if (AdUtils.videoAd.isAdFinished)
                HandleShowResult(AdUtils.videoAd.lastResult);
        }
    }

    public void ShowAd(SpecialOffer specialOffer)
    {
        // The chosen offer is stored before showing the ad, because the reward is applied only
        // later in HandleSpecialOffer.
        this.specialOffer = specialOffer;
        AdUtils.videoAd.Show();
        showingVideoAd = true;
    }

    public void ShowAdExtraLife()
    {
        ShowAd(SpecialOffer.ExtraLife);
    }

    public void ShowAdDoubleCoins()
    {
        ShowAd(SpecialOffer.DoubleCoins);
    }

    void HandleShowResult(ShowResult result)
    {
        // Cleared first so the same finished result is not handled again on the next frame.
        showingVideoAd = false;

        switch (result)
        {
            // Only a fully watched ad grants the reward; a skip or failure leaves the offer
            // available.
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

    void HandleSpecialOffer()
    {
        switch (specialOffer)
        {
            case SpecialOffer.ExtraLife:
                gameController.ContinueGame();

                // update UI text
                text_GainedCoins.text = "COINS: " + gameController.CoinsGained;

                // offer is used
                specialOffer = SpecialOffer.None;

                // but availability has to be updated
                extraLifeIsAvailable = false;
                break;

            case SpecialOffer.DoubleCoins:
                gameController.DoubleTheCoins();

                // update UI text
                text_GainedCoins.text = "COINS: " + gameController.CoinsGained;

                // offer is used
                specialOffer = SpecialOffer.None;

                // clear availability and hide buttons
                doubleCoinsIsAvailable = false;
                // After doubling coins every offer button is hidden, so no further offers are
                // possible on this screen.
                go_ExtraLife.SetActive(false);
                go_DoubleCoinsSmall.SetActive(false);
                go_DoubleCoinsLarge.SetActive(false);
                go_VideoLogo.SetActive(false);
                break;
        }
    }
}
