/*
 * Runs the character carousel: three CharacterSwitcher slots and a conveyor slide sideways on
 * swipe, scroll or button input. After the slide the slots are rotated and snapped back, and only
 * the slot that left the edge gets new visuals. The current id indexes GameControllerSingletone's
 * character list, and the buttons show select, buy or locked for that character. The class also
 * routes purchases through PurchaseHandler, timed rewarded-ad and Facebook-login coin offers, and
 * the fade back to the main menu. Only one slide runs at a time, and input is ignored while a
 * slide or purchase is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class CharacterSelectionController : MonoBehaviour {

	public BGMController bgmController;
	/// <summary>
	/// World distance between neighbouring slots along this object's right axis; a slide moves the
	/// row by this amount.
	/// </summary>
	public float distanceBetweenCharacters = 10;
	
	[Header("Character placeholders")]
	public CharacterSwitcher prevCharacter;
	public CharacterSwitcher currentCharacter;
	public CharacterSwitcher nextCharacter;
	[Space(10f)]
	public Transform convey;

	[Header("Switching Settings")]
	public AnimationCurve curve;
	public float duration = 0.5f;

	[Header("Sounds")]
	public AudioClip[] conveyorSounds;

	AudioSource source;

	[Header("UI")]
	public GameObject characterSelectScreen;
	public GameObject buyCharacterDialog;
	public GameObject buyCoinsScreen;
	public GameObject disableAdsButton;
	public GameObject infoPanel;
	public GameObject middleButtonHolder;
	public GameObject selectCharacterButton;
	public GameObject buyCharacterButton;
	public GameObject lockCharacterButton;
	public Text buyCharacterButtonText;
	public GameObject buyCharacterRealMoneyButton;
	public Text buyCharacterRealMoneyButtonText;

	public GameObject coinsForFacebookButton;
	public Text coinsForFacebookButtonText;
	public int coinsForFacebookAmount = 200;

	public GameObject coinsForAdButton;
	public Text coinsForAdButtonText;
	public int coinsForAdAmount = 50;
	/// <summary>
	/// Cooldown in seconds between rewarded-ad coin offers.
	/// </summary>
	public double delayBetweenCoinsForAd = 300;
	/// <summary>
	/// Persisted under lastAdShowTimeTag as a round-trip ("o") string.
	/// </summary>
	System.DateTime lastAdShowTime;
	string lastAdShowTimeTag = "last_ad_offer_time";

	public BlackFadeTransition blackFadeTransition;

	[Space(10f)]
	public GameObject[] spawnOnCharacterBuy;

	/// <summary>
	/// Holds the pending hide-after-delay routine so only one can be queued at a time.
	/// </summary>
	IEnumerator delayCoroutine;

	GameControllerSingletone gameController;

	IEnumerator switchToNextCharacterCoroutine;
	/// <summary>
	/// Non-null while a slide runs; it blocks new input and is cleared at the end of
	/// SwitchToNextCharacter.
	/// </summary>
	IEnumerator switchToRandomCharacterCoroutine;

	int _currentCharacterId;
	/// <summary>
	/// Always within 0 to count-1.
	/// </summary>
	int currentCharacterId
	{
		get	{ return _currentCharacterId; }
		set
		{
			int charactersCount = gameController.GetCharactersCount();
			// Adding the count before the modulo wraps one step either way, e.g. with 5
			// characters, -1 becomes 4 and 5 becomes 0. This needs at least one character.
			_currentCharacterId = (value + charactersCount) % charactersCount;
		}
	}

	CharacterInfo prevCharacterInfo
	{
		get
		{
			int charactersCount = gameController.GetCharactersCount();
			// Wraps to the last character when the current id is 0.
			return gameController.GetCharacterInfo((currentCharacterId - 1 + charactersCount) % charactersCount);
		}
	}
	CharacterInfo currentCharacterInfo
	{
		get
		{
			return gameController.GetCharacterInfo(currentCharacterId);
		}
	}
	CharacterInfo nextCharacterInfo
	{
		get
		{
			// Wraps to 0 from the last id.
			return gameController.GetCharacterInfo((currentCharacterId + 1) % gameController.GetCharactersCount());
		}
	}

	/// <summary>
	/// Set from mouse button 0 in the editor or from touch phases on device.
	/// </summary>
	public bool Touching {get; private set;}

	enum ScreenType { CharacterSelect, BuyCoins }
	ScreenType currentScreen;

	IEnumerator switchSceneCoroutine;

	public string mainMenuSceneName = "MainMenu";

	Vector3 defaultCharacterPosition, defaultConveyPosition;
	
	// Use this for initialization
	void Start () {
		
		gameController = GameControllerSingletone.Instance;
		
		// Captured once as the rest positions that every slide and selection snaps back to.
		defaultCharacterPosition = currentCharacter.transform.position;
		defaultConveyPosition = convey.position;

		// The Facebook offer is shown only to users not yet logged in.
		coinsForFacebookButton.SetActive(!PlayServices.Instance.IsAuthenticatedInFacebook());
		coinsForFacebookButtonText.text = coinsForFacebookAmount.ToString();

		// Defaults so the ad offer is available at once; the same fallback is used when the saved
		// string does not parse.
		lastAdShowTime = System.DateTime.Now - System.TimeSpan.FromSeconds(delayBetweenCoinsForAd);

		if(PlayerPrefs.HasKey(lastAdShowTimeTag))
		{
			string s_adShowTime = PlayerPrefs.GetString(lastAdShowTimeTag);

			Debug.LogWarning("s_adShowTime: " + s_adShowTime);

			if(!System.DateTime.TryParse(s_adShowTime, out lastAdShowTime))
				lastAdShowTime = System.DateTime.Now - System.TimeSpan.FromSeconds(delayBetweenCoinsForAd);

			Debug.LogWarning("lastAdShowTime: " + lastAdShowTime.ToString("o"));
		}
		
		coinsForAdButtonText.text = coinsForAdAmount.ToString();

		// Must run after the default positions are captured, since it snaps the slots to them.
		SetCurrentCharacter(gameController.GetSelectedCharacterName());

		GoToSelectScreen();

		if(bgmController != null)
			bgmController.PlayMainBGM();
		
		source = GetComponent<AudioSource>();
		if(source != null)
		{
			source.playOnAwake = false;
			source.loop = false;
			// Scales whatever volume the AudioSource already has.
			source.volume *= GameControllerSingletone.VolumeMultiplier;
		}
	}
	
	// Update is called once per frame
	void Update () {

		// No new input is read until the running slide finishes.
		if(switchToNextCharacterCoroutine != null || switchToRandomCharacterCoroutine != null)
			return;

		if(PurchaseHandler.Instance.IsPurchaseInProgress())
			return;
		
		// считываем текущую информацию по персонажу и отображаем в панели инфы
		if(currentCharacterInfo.infoPanel != null)
		{
			infoPanel.SetActive(true);
			infoPanel.GetComponent<Image>().sprite = currentCharacterInfo.infoPanel;
		}

		// Re-evaluated every frame, so the ad button appears when the cooldown expires and an ad
		// is loaded.
		coinsForAdButton.SetActive(IsCoinsForAdAvailable());
		
		Vector2 scrollInput = Vector2.zero;
		if(Application.isEditor)
		{
			Touching = Input.GetMouseButton(0);
			
			scrollInput = Input.mouseScrollDelta;
			// The wheel reports on y, so it is copied to x to use the same horizontal threshold.
			scrollInput.x = scrollInput.y;
		}
		else if(Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			
			switch(touch.phase)
			{
				case TouchPhase.Began:
					Touching = true;
					break;
				case TouchPhase.Moved:
					// Normalised by screen size, so the 0.05 threshold means a move of over 5% of
					// screen width in one frame.
					scrollInput = touch.deltaPosition;
					scrollInput.x /= Screen.width;
					scrollInput.y /= Screen.height;
					break;
				case TouchPhase.Ended:
					Touching = false;
					break;
				case TouchPhase.Canceled:
					Touching = false;
					break;
			}
		}
		
		if(Mathf.Abs(scrollInput.x) > 0.05f)
		{
			if(source != null)
			{
				source.clip = conveyorSounds[UnityEngine.Random.Range(0, conveyorSounds.Length)];
				source.Play();
			}

			// Direction is the opposite sign of the drag, e.g. a rightward drag (x > 0) gives -1
			// and slides to the previous character.
			switchToRandomCharacterCoroutine = SwitchToNextCharacter(-(int)Mathf.Sign(scrollInput.x));
			
			StartCoroutine(switchToRandomCharacterCoroutine);
		}
	}

	public void forceSwitchCharacter(int sign)
	{
		// Ignored while a slide or an in-app purchase runs, as in Update.
		if(switchToNextCharacterCoroutine != null || switchToRandomCharacterCoroutine != null || PurchaseHandler.Instance.IsPurchaseInProgress())
			return;

		if(source != null)
		{
			source.clip = conveyorSounds[UnityEngine.Random.Range(0, conveyorSounds.Length)];
			source.Play();
		}
		
		switchToRandomCharacterCoroutine = SwitchToNextCharacter(sign);
		
		StartCoroutine(switchToRandomCharacterCoroutine);
	}
	
	/// <summary>
	/// Unlike Vector3.Lerp this keeps s above 1 or below 0, so curve overshoot shows as a bounce.
	/// </summary>
	private Vector3 LerpUnclamped(Vector3 x, Vector3 y, float s)
	{
		return x * (1 - s) + y * s;
	}
	
	/// <summary>
	/// Always hides obj after the delay, then frees the slot for the next request.
	/// </summary>
	IEnumerator SetActiveAfterDelayCoroutine(GameObject obj, float delay, bool isActive)
	{
		yield return new WaitForSeconds(delay);

		obj.SetActive(false);
		
		delayCoroutine = null;
	}
	
	void SetActiveAfterTime(GameObject obj, float delay, bool isActive)
	{
		// A request made while one is still pending is dropped.
		if(delayCoroutine == null)
		{
			delayCoroutine = SetActiveAfterDelayCoroutine(obj, delay, isActive);
			StartCoroutine(delayCoroutine);
		}
	}
	
	IEnumerator SwitchToNextCharacter(int direction)
	{
		// Clears the buttons during the slide; they are rebuilt from the new character's state at
		// the end.
		SetActiveAfterTime(infoPanel, 0.3f, false);
		selectCharacterButton.SetActive(false);
		buyCharacterButton.SetActive(false);
		buyCharacterRealMoneyButton.SetActive(false);
		
		lockCharacterButton.SetActive(false);
		
		Vector3 startPosition = defaultCharacterPosition;
		// For direction +1 the row moves left by one spacing, bringing the next character to the
		// centre.
		Vector3 endPosition = defaultCharacterPosition - direction * distanceBetweenCharacters * transform.right;
		
		float lerpFactor = 0;
		// lerpFactor can pass 1 on the last frame, so the curve is evaluated slightly past its end
		// once.
		while(lerpFactor < 1)
		{
			lerpFactor += Time.deltaTime / duration;
			
			Vector3 pos = LerpUnclamped(startPosition, endPosition, curve.Evaluate(lerpFactor));
			
			// The offset is measured from the centre slot and applied to all slots and the
			// conveyor, so they move as one rigid row.
			Vector3 offset = pos - currentCharacter.transform.position;

			currentCharacter.transform.position += offset;
			prevCharacter.transform.position += offset;
			nextCharacter.transform.position += offset;

			convey.position += offset;
			
			yield return null;
		}
		
		// The id changes only after the animation, so the Info properties below already refer to
		// the new centre.
		currentCharacterId += direction;

		// The slots are rotated rather than re-skinned, so the two visible neighbours keep their
		// models. Only the slot wrapped to the far edge gets new visuals.
		if(direction>0)
		{
			// change characters in order
			CharacterSwitcher temp = prevCharacter;
			prevCharacter = currentCharacter;
			currentCharacter = nextCharacter;
			nextCharacter = temp;

			// the character that moved to the edge gets the visuals of the next one
			nextCharacter.SetCharacterVisuals(nextCharacterInfo);
		}
		else
		{
			// change characters in reverse order
			CharacterSwitcher temp = nextCharacter;
			nextCharacter = currentCharacter;
			currentCharacter = prevCharacter;
			prevCharacter = temp;

			// the character that moved to the edge gets the visuals of the previous one
			prevCharacter.SetCharacterVisuals(prevCharacterInfo);
		}

		// move the characters back into initial positions
		currentCharacter.transform.position = defaultCharacterPosition;
		convey.position = defaultConveyPosition;
		
		// Snapping undoes the slide offset, so the rotated slots sit at their rest positions
		// again.
		prevCharacter.transform.position = defaultCharacterPosition;
		prevCharacter.transform.position -= transform.right * distanceBetweenCharacters;
		
		nextCharacter.transform.position = defaultCharacterPosition;
		nextCharacter.transform.position += transform.right * distanceBetweenCharacters;
		
		bool characterIsAvailable = gameController.IsCharacterAvailable(currentCharacterInfo.name);

		selectCharacterButton.SetActive(characterIsAvailable);
		
		if(!characterIsAvailable)
		{
			// Exactly one price button shows, chosen by currency, and both labels get the same
			// cost.
			buyCharacterButton.SetActive(currentCharacterInfo.currency == CharacterInfo.Currency.InGame);
			buyCharacterButtonText.text = "" + currentCharacterInfo.cost;

			buyCharacterRealMoneyButton.SetActive(currentCharacterInfo.currency == CharacterInfo.Currency.USD);
			buyCharacterRealMoneyButtonText.text = "" + currentCharacterInfo.cost;
			
			// A required achievement, when not marked completed (saved value 1), overrides the
			// price with the lock button.
			if(currentCharacterInfo.requiredAchievement != string.Empty)
			{
				int achievementCompleted = PlayerPrefs.GetInt(currentCharacterInfo.requiredAchievement + "_achievement_completed", 0);
				
				if(achievementCompleted == 1)
					lockCharacterButton.SetActive(false);
				else
				{
					lockCharacterButton.SetActive(true);
					
					buyCharacterButton.SetActive(false);
					buyCharacterRealMoneyButton.SetActive(false);
				}
			}
			else
				lockCharacterButton.SetActive(false);
		}
		else
		{
			buyCharacterButton.SetActive(false);
			buyCharacterRealMoneyButton.SetActive(false);
		}
		
		// Clearing this lets Update and forceSwitchCharacter accept input again.
		switchToRandomCharacterCoroutine = null;
	}
	
	void SetCurrentCharacter(string name)
	{
		// An empty name logs an error and leaves the carousel unchanged.
		if(name == string.Empty)
		{
			Debug.LogError("To select a character propper character name should be provided");
			return;
		}
		
		// The id is checked before it is stored, as the setter would wrap -1 to count-1.
		int characterId = gameController.GetCharacterId(name);

		if(characterId < 0)
		{
			Debug.LogError("Character with name '" + name + "' was not found");
			return;
		}
		currentCharacterId = characterId;
		
		// after switching the characters visuals of characters in the middle of the layout and on the edgest are different
		prevCharacter.SetCharacterVisuals(prevCharacterInfo);
		currentCharacter.SetCharacterVisuals(currentCharacterInfo);
		nextCharacter.SetCharacterVisuals(nextCharacterInfo);
		
		// move the characters back into initial positions
		currentCharacter.transform.position = defaultCharacterPosition;
		convey.position = defaultConveyPosition;
		
		prevCharacter.transform.position = defaultCharacterPosition;
		prevCharacter.transform.position -= transform.right * distanceBetweenCharacters;
		
		nextCharacter.transform.position = defaultCharacterPosition;
		nextCharacter.transform.position += transform.right * distanceBetweenCharacters;
		
		// Unlike the slide path, this does not check required achievements or touch the lock
		// button.
		bool characterIsAvailable = gameController.IsCharacterAvailable(currentCharacterInfo.name);

		selectCharacterButton.SetActive(characterIsAvailable);
		
		if(!characterIsAvailable)
		{
			buyCharacterButton.SetActive(currentCharacterInfo.currency == CharacterInfo.Currency.InGame);
			buyCharacterButtonText.text = "" + currentCharacterInfo.cost;

			buyCharacterRealMoneyButton.SetActive(currentCharacterInfo.currency == CharacterInfo.Currency.USD);
			buyCharacterRealMoneyButtonText.text = "" + currentCharacterInfo.cost;
		}
		else
		{
			buyCharacterButton.SetActive(false);
			buyCharacterRealMoneyButton.SetActive(false);
		}
	}

	bool IsCoinsForAdAvailable()
	{
		// Both conditions are needed, e.g. with a 300 s cooldown an ad shown 200 s ago keeps the
		// button hidden even if one is ready.
		return AdUtils.videoAd.IsReady() && System.DateTime.Now.Subtract(lastAdShowTime).TotalSeconds >= delayBetweenCoinsForAd;
	}

	void GoToMainMenu()
	{
		// Ignores repeat presses while a scene switch is already running.
		if(switchSceneCoroutine == null)
		{
			switchSceneCoroutine = GoToMainMenuCoroutine();
			
			StartCoroutine(switchSceneCoroutine);
		}
	}

	IEnumerator GoToMainMenuCoroutine()
	{
		blackFadeTransition.Fade();

		// Waiting fadeTime lets the screen go fully black before the scene loads.
		yield return new WaitForSeconds(blackFadeTransition.fadeTime);
		
		SceneManager.LoadScene(mainMenuSceneName);
		
		switchSceneCoroutine = null;
	}
	
	void GoToSelectScreen()
	{
		currentScreen = ScreenType.CharacterSelect;
		
		characterSelectScreen.SetActive(true);
		buyCharacterDialog.SetActive(false);
		// The coin screen is closed through its animator bool rather than deactivated, so it can
		// animate out.
		buyCoinsScreen.GetComponent<Animator>().SetBool("Opened", false);
	}

	void GoToBuyCoinsScreen()
	{
		currentScreen = ScreenType.BuyCoins;

		characterSelectScreen.SetActive(false);
		buyCharacterDialog.SetActive(false);
		
		buyCoinsScreen.SetActive(true);
		// Activated first, because an inactive object's Animator does not run.
		buyCoinsScreen.GetComponent<Animator>().SetBool("Opened", true);
		
		AppsFlyerUtils.SendStats_StoreOpen();
	}
	
	/// <summary>
	/// Does not change currentScreen, so the coins button still acts as from the select screen.
	/// </summary>
	void GoToBuyCharacterDialog()
	{
		characterSelectScreen.SetActive(false);
		buyCharacterDialog.SetActive(true);
		buyCoinsScreen.SetActive(false);
	}
	
	void SelectCurrentCharacter()
	{
		// Stores the choice, then leaves for the main menu.
		gameController.SetSelectedCharacter(currentCharacterInfo.name);
		
		GoToMainMenu();
	}

	void BuyRandomCharacter()
	{
		// The returned info's name drives SetCurrentCharacter, which shows the bought character in
		// the carousel.
		CharacterInfo info = gameController.BuyRandomCharacter();
		
		SetCurrentCharacter(info.name);
		
		GoToSelectScreen();
	}
	
	void BuyCharacterInGameCurrency()
	{
		// With too few coins this opens the coin shop instead of buying.
		if(gameController.TotalCoins >= currentCharacterInfo.cost)
		{
			CharacterInfo buyInfo = gameController.BuyCharacter(currentCharacterInfo.name);
			
			// A null result leaves the UI unchanged.
			if(buyInfo != null)
			{
				gameController.SetSelectedCharacter(currentCharacterInfo.name);
				selectCharacterButton.SetActive(true);
				
				buyCharacterButton.SetActive(false);
				
				currentCharacter.SetCharacterVisuals(currentCharacterInfo);

				// Effects spawn at the centre slot's position.
				if(spawnOnCharacterBuy != null)
				{
					for(int i=0; i<spawnOnCharacterBuy.Length; i++)
						Instantiate(spawnOnCharacterBuy[i], currentCharacter.transform.position, Quaternion.identity);
				}
			}
		}
		else
		{
			OnCoinsAmountButtonPressed();
		}
	}

	void BuyCharacterRealCurrency()
	{
		if(gameController.IsCharacterAvailable(currentCharacterInfo.name))
			Debug.LogError("Character already available!");
		else
		{
			IEnumerator coroutine = CharacterPurchaseCoroutine(currentCharacterInfo.name);
			StartCoroutine(coroutine);
		}
	}

	IEnumerator CharacterPurchaseCoroutine(string characterName)
	{
		// The purchase runs asynchronously; the price button stays hidden until the outcome is
		// known.
		PurchaseHandler.Instance.BuyCharacter(characterName);

		buyCharacterRealMoneyButton.SetActive(false);

		// Update also pauses while this is true, so the carousel cannot slide during the wait.
		while(PurchaseHandler.Instance.IsPurchaseInProgress())
			yield return null;

		// Success is judged by whether the character became available, not by a return value.
		if(gameController.IsCharacterAvailable(characterName))
		{
			// character was purchased
			
			gameController.SetSelectedCharacter(characterName);
			
			selectCharacterButton.SetActive(true);
			
			// The visuals are refreshed only if the centre slot still shows the bought character.
			if(currentCharacterInfo.name != characterName)
				Debug.LogWarning("Current character changed during purchase process!");
			else
				currentCharacter.SetCharacterVisuals(currentCharacterInfo);
			
			if(spawnOnCharacterBuy != null)
			{
				for(int i=0; i<spawnOnCharacterBuy.Length; i++)
					Instantiate(spawnOnCharacterBuy[i], currentCharacter.transform.position, Quaternion.identity);
			}
		}
		else
		{
			// character was not purchased, show price tag back

			buyCharacterRealMoneyButton.SetActive(true);
		}
	}

	IEnumerator GetCoinsForAdCoroutine()
	{
		AdUtils.videoAd.Show();
		
		// Polled once per frame until the ad reports it has ended.
		while(!AdUtils.videoAd.isAdFinished)
			yield return null;

		// Only a fully watched ad pays out and restarts the cooldown; skipped or failed ads leave
		// lastAdShowTime unchanged.
		if(AdUtils.videoAd.lastResult == ShowResult.Finished)
		{
			GameControllerSingletone.Instance.GiveCoins(coinsForAdAmount);

			lastAdShowTime = System.DateTime.Now;
			// Saved in round-trip format so Start can parse it back exactly.
			PlayerPrefs.SetString(lastAdShowTimeTag, lastAdShowTime.ToString("o"));
		}
	}
	
	IEnumerator GetCoinsForFacebookCoroutine()
	{
		// Hidden during login so it cannot be pressed twice.
		coinsForFacebookButton.SetActive(false);

		PlayServices.Instance.AuthenticateInFacebook();
		
		// Waits until the login flow has ended; the button returns if login failed.
		while(PlayServices.Instance.IsFacebookAuthenticationActive())
			yield return null;

		// The button returns only when login failed.
		if(!PlayServices.Instance.IsAuthenticatedInFacebook())
		{
			coinsForFacebookButton.SetActive(true);
		}
	}

	public void OnMainMenuButtonPressed()
	{
		GoToMainMenu();
	}

	public void OnCoinsAmountButtonPressed()
	{
		// Toggles between the select screen and the coin shop based on which one is current.
		switch(currentScreen)
		{
			case ScreenType.CharacterSelect:
				GoToBuyCoinsScreen();
				break;
			case ScreenType.BuyCoins:
				GoToSelectScreen();
				break;
		}
	}
	
	public void OnSelectButtonPressed()
	{
		// Owned characters are selected; otherwise the currency decides which purchase path runs.
		if(gameController.IsCharacterAvailable(currentCharacterInfo.name))
			SelectCurrentCharacter();
		else
		{
			switch(currentCharacterInfo.currency)
			{
				case CharacterInfo.Currency.InGame:
					BuyCharacterInGameCurrency();
					break;
				case CharacterInfo.Currency.USD:
					BuyCharacterRealCurrency();
					break;
				default:
					Debug.LogError("Unknown currency!");
					break;
			}
		}
	}
	
	public void OnGoToSelectScreenButtonPressed()
	{
		GoToSelectScreen();
	}
	
	public void OnRandomCharacterButtonPressed()
	{
		// Not enough coins opens the coin shop instead of the dialog.
		if(gameController.IsEnoughMoneyForRandomCharacterPurchase())
			GoToBuyCharacterDialog();
		else
			GoToBuyCoinsScreen();
	}
	
	public void OnBuyCharacterDialogAccepted()
	{
		BuyRandomCharacter();
	}
	
	public void OnBuyCharacterDialogCanceled()
	{
		GoToSelectScreen();
	}

	public void OnCoinsForFacebookClicked()
	{
		// A login already done or in progress hides the button instead of starting another.
		if(PlayServices.Instance.IsAuthenticatedInFacebook() || PlayServices.Instance.IsFacebookAuthenticationActive())
		{
			Debug.LogError("Already authenticated in Facebook!");
			coinsForFacebookButton.SetActive(false);
			return;
		}

		IEnumerator coroutine = GetCoinsForFacebookCoroutine();
		
		StartCoroutine(coroutine);
	}

	public void OnCoinsForAdClicked()
	{
		// The ad must be loaded at click time; if not, only a warning is logged.
		if(AdUtils.videoAd.IsReady())
		{
			IEnumerator coroutine = GetCoinsForAdCoroutine();
			
			StartCoroutine(coroutine);
		}
		else
		{
			Debug.LogWarning("Rewarded video is not ready yet!");
		}
	}

	public void RestorePurchases()
	{
		// Finds the handler by tag rather than through PurchaseHandler.Instance; does nothing if
		// no tagged object or component exists.
		GameObject go = GameObject.FindGameObjectWithTag("PurchaseHandler");
		
		if(go != null)
		{
			PurchaseHandler ph = go.GetComponent<PurchaseHandler>();
			
			if(ph != null)
				ph.RestorePurchases();
		}
	}
}
