/*
 * Drives the settings screen: its buttons toggle sound and music muting, buy the no-ads purchase,
 * and link or unlink Facebook. After each action, UpdateUI redraws every toggle from the current
 * state. The purchase and Facebook flows hide their button, start the request, poll each frame
 * until it is no longer in progress, and then show the button again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SettingsMenuController : MonoBehaviour
{
    [Header("Components")]
    public SoundsQueue soundQueue;
    public BGMController bgmController;

    [Header("UI Elements")]
    public SwitchingVisualsButton buttonSound;
    public SwitchingVisualsButton buttonMusic;
    public SwitchingVisualsButton buttonAds;
    public SwitchingVisualsButton buttonFacebook;
    
	// Use this for initialization
	void Start ()
    {
        UpdateUI();
	}

    void UpdateUI()
    {
        buttonSound.SwitchVisuals(!soundQueue.IsMuted());
        buttonMusic.SwitchVisuals(!bgmController.IsMuted());
        // The Facebook button shows its main look while not signed in and its alternate look once
        // signed in.
        buttonFacebook.SwitchVisuals(!PlayServices.Instance.IsAuthenticatedInFacebook());

        buttonAds.gameObject.SetActive(!GameControllerSingletone.Instance.IsAdsDisabled());
    }	
	
    /// <summary>
    /// Sound acts as a master switch: muting or unmuting it sets music to the same state.
    /// </summary>
    public void ToggleSound()
    {
        bool soundMuted = soundQueue.IsMuted();

        soundQueue.Mute(!soundMuted);
        bgmController.Mute(!soundMuted);

        UpdateUI();
    }

    public void ToggleMusic()
    {
        bool musicMuted = bgmController.IsMuted();

        // Turning music back on while sound is muted also unmutes sound, so music does not return
        // under a muted master switch.
        if (musicMuted && soundQueue.IsMuted())
            soundQueue.Mute(false);

        bgmController.Mute(!musicMuted);

        UpdateUI();
    }

    public void DisableAds()
    {
        if (!GameControllerSingletone.Instance.IsAdsDisabled())
        {
            IEnumerator coroutine = DisableAdsCoroutine();
            StartCoroutine(coroutine);
        }
        else
        {
            Debug.LogError("Ads already disabled.");
        }
    }

    public void LinkFacebook()
    {
        if (!PlayServices.Instance.IsFacebookAuthenticationActive())
        {
            IEnumerator coroutine = FacebookLoginCoroutine();
            StartCoroutine(coroutine);
        }
        else
        {
            Debug.LogError("Another Facebook authentication is in progress right now!");
        }
    }

    IEnumerator DisableAdsCoroutine()
    {
        buttonAds.gameObject.SetActive(false);
        PurchaseHandler.Instance.BuyNoAds();

        while(PurchaseHandler.Instance.IsPurchaseInProgress())
            yield return null;

        // The ads button is shown again once the purchase finishes, and UpdateUI then hides it if
        // ads are now disabled.
        buttonAds.gameObject.SetActive(true);
        UpdateUI();
    }

    IEnumerator FacebookLoginCoroutine()
    {
        buttonFacebook.gameObject.SetActive(false);
        if (!PlayServices.Instance.IsAuthenticatedInFacebook())
            PlayServices.Instance.AuthenticateInFacebook();
        else PlayServices.Instance.LogoutFromFacebook();

        while (PlayServices.Instance.IsFacebookAuthenticationActive())
            yield return null;

        buttonFacebook.gameObject.SetActive(true);
        UpdateUI();
    }
}
