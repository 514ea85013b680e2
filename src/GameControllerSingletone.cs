/*
 * Scene controller for a run's lifecycle, the character roster, coins and ads. A run goes from
 * None to Playing via StartGame and to GameOver via EndGame. ContinueGame brings it back to
 * Playing after a countdown, and the generator then restarts from the stage cached at EndGame.
 * Coins, best score, unlocked characters and opened stages live on PlayerProgressController's
 * progress object. The selected character, the ad opt-out and the games count are kept in
 * PlayerPrefs. Static death counters carry across scene loads and decide in Start whether a
 * full-screen ad is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
    
public class GameControllerSingletone : MonoBehaviour
{
    static readonly string CharacterNameTag = "character_name";
    static readonly string AdsDisabledTag = "disable_ads";
    
    /// <summary>
    /// None is the state before StartGame; IsPlaying, IsGameOver and IsPaused each test a single
    /// value.
    /// </summary>
    enum GameState
    {
        None,
        Playing,
        Paused,
        GameOver
    }
    
    public static readonly int RandomCharacterCost = 100;
    public static readonly float VolumeMultiplier = 1.0f;
    
    /// <summary>
    /// A run lasting at least this many seconds of playTime counts toward LongDeathCounter as well
    /// as DeathCounter.
    /// </summary>
    static readonly float MinPlaytimeForLongDeath = 30.0f;

    static readonly int NumberOfDeathsBeforeAd = 6;
    static readonly int NumberOfLongDeathsBeforeAd = 3;

    /// <summary>
    /// These are static, so the counts carry over when the scene is loaded again. Start resets both
    /// only when it actually shows a full-screen ad.
    /// </summary>
    static int DeathCounter = 0;
    static int LongDeathCounter = 0;

    private static GameControllerSingletone _instance;
    /// <summary>
    /// Returns null, with an error log, until an instance's Start has run, so any caller that runs
    /// earlier gets null.
    /// </summary>
    public static GameControllerSingletone Instance
    {
        get{
            if (_instance == null)
            {
                Debug.LogError("GameControllerSingletone is accessed before it has been initialized. Check if there is a GameControllerSingletone on your scene or check Script Execution Order menu and make this script first in order.");
            }

            return _instance;
        }
    }

    [Header("Gameplay")]
    public float unpauseDuration = 5.0f;

    public bool characterSelectionScene = false;

    /// <summary>
    /// Holds roster entries not yet unlocked. It is built in Start and shrinks as characters are
    /// bought or given; random purchases draw only from this list.
    /// </summary>
    List<CharacterInfo> charactersAvailableForPurchaise = new List<CharacterInfo>();
    [Header("Characters")]
    public string selectedCharacterNameOverride = string.Empty;

    [Header("Ads")]
    public bool showBanner = false;

    public CharacterSwitcher sceneCharacter;

    public CameraController mainCameraController;

    public GameObject generator;

    public BGMController bgmController;

    [Header("UI")]
    public UIController uiController;

    public GameObject score;
    public GameObject coins;

    public Countdown unpauseCountdown;

    public Text stageNameMessage;

    [SerializeField] CharacterInfo[] characters;

    GameState gameState = GameState.None;

    /// <summary>
    /// Seconds spent in the Playing state. Update accumulates it and StartGame resets it, and it is
    /// also the source of the score.
    /// </summary>
    public float playTime { get; private set; } = 0.0f;

    /// <summary>
    /// Divisor for GetCurrentScore; at 1, one score point equals one second of play.
    /// </summary>
    float runSpeed = 1.0f;

    /// <summary>
    /// Generator stage and speed stage captured at EndGame, so UnpauseGameCoroutine can restart
    /// from there after a continue.
    /// </summary>
    GeneratorState cahcedGeneratorState;

    [HideInInspector] public static bool qbInit = false; 

    public GameObject haaaxBlackScreen;
    
    // ------------------------------------------------------------------------
    // ROUTINE: Start
    //
    // Singletone initialization
    // ------------------------------------------------------------------------
    void Start()
    {
        // Only the first instance becomes the singleton; a later one logs an error and destroys
        // its GameObject.
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Debug.LogError("Attempt to create another instance of a singletone. GameControllerSingletone singletone already exists.");
            Destroy(gameObject);
        }

        // Adding only characters which are not yet available into list of characters available for purchase.
        for (int i = 0; i < characters.Length; i++)
        {
            if (!IsCharacterAvailable(characters[i].name))
            {
                charactersAvailableForPurchaise.Add(characters[i]);
            }
        }

        playTime = 0.0f;
        
        // The inspector override writes straight to PlayerPrefs, so it also changes the saved
        // selection for later scenes.
        if (selectedCharacterNameOverride != string.Empty)
        {
            SetSelectedCharacter(selectedCharacterNameOverride);
        }

        // Outside the selection scene, the saved character is put onto the scene character. On a
        // first launch Sausage is used and also saved. The character then stays inactive, with
        // score and coins hidden, until StartGame.
        if (!characterSelectionScene)
        {
            if (PlayerPrefs.HasKey(CharacterNameTag))
            {
                var characterName = PlayerPrefs.GetString(CharacterNameTag);
                var selectedCharacterInfo = GetCharacterInfo(characterName);
                if (selectedCharacterInfo == null)
                {
                    Debug.LogError("Character with name '" + characterName + "' was not found");
                }
                else
                {
                    sceneCharacter.SetCharacterVisuals(selectedCharacterInfo, false, false);
                }
            }
            else
            {
                SetSelectedCharacter("Sausage");
                sceneCharacter.SetCharacterVisuals(GetCharacterInfo("Sausage"), false, false);
            }

            sceneCharacter.playerController.Active = false;

            score.SetActive(false);
            coins.SetActive(false);
        }

        // Advertisements
        if (!IsAdsDisabled())
        {
            if (!AdUtils.initialized)
            {
                AdUtils.Initialize();
            }

            if (showBanner && !characterSelectionScene)
            {
                AdUtils.bannerAd.Show();
            }
            else
            {
                AdUtils.bannerAd.Hide();
            }

            if (AdUtils.fullScreenBannerAd.IsReady())
            {
                // An ad shows when one is ready and either 6 deaths of any length or 3 deaths of
                // 30 s or more have piled up. Both counters are then zeroed. If no ad is ready,
                // the counts keep growing.
                if (DeathCounter >= NumberOfDeathsBeforeAd || LongDeathCounter >= NumberOfLongDeathsBeforeAd)
                {
                    DeathCounter = 0;
                    LongDeathCounter = 0;
                    
                    AdUtils.fullScreenBannerAd.Show();
                }
            }
        }

        if (bgmController != null)
        {
            bgmController.PlayMainBGM();
        }

        if (stageNameMessage != null)
        {
            stageNameMessage.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (IsPlaying())
        {
            playTime += Time.deltaTime;
        }
        
        // Hides haaaxBlackScreen on the first Update in which it is active in the hierarchy.
        if (haaaxBlackScreen != null && 
            haaaxBlackScreen.activeInHierarchy)
        {
            haaaxBlackScreen.SetActive(false);
        }
    }

    public void AddCharacterToList(CharacterInfo value)
    {
        charactersAvailableForPurchaise.Add(value);
    }

    /// <summary>
    /// Valid only from None; a call while playing or after game over is ignored with a warning. It
    /// bumps the persistent GamesCount, enables control, switches to camera 1, starts the generator
    /// and resets playTime.
    /// </summary>
    public void StartGame()
    {
        if (IsPlaying())
        {
            Debug.LogWarning("Ignoring StartGame call. Game was already started.");
            return;
        }

        if (IsGameOver())
        {
            Debug.LogWarning("Ignoring StartGame call. It's GameOver already. Use ContinueGame to resume game from game over.");
            return;
        }

        gameState = GameState.Playing;

        int gamesCount = PlayerPrefs.GetInt("GamesCount", 0);
        gamesCount++;
        PlayerPrefs.SetInt("GamesCount", gamesCount);

        sceneCharacter.playerController.Active = true;

        mainCameraController.CurrentCamId = 1;
        
        generator.GetComponent<GameLoopGenerator>().StartGenerator();
        
        score.SetActive(true);
        coins.SetActive(true);

        uiController.DisableMenus();

        newBest = false;

        playTime = 0.0f;

        if(stageNameMessage != null)
        {
            stageNameMessage.gameObject.SetActive(true);

            var gameLoopGenerator = generator.GetComponent<GameLoopGenerator>();
            // The message has two lines, the world name and then the game loop name between
            // dashes, and it hides again after 2.5 s.
            stageNameMessage.text = gameLoopGenerator.GetWorldName() + "\n- " + gameLoopGenerator.GetGameLoopName() + " -";

            StartCoroutine(HideStageNameMessageCoroutine(2.5f));
        }
    }

    IEnumerator HideStageNameMessageCoroutine(float duration)
    {
        yield return new WaitForSeconds(duration);
        stageNameMessage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resumes only from GameOver. The generator is stopped here and the state stays GameOver until
    /// the countdown ends. UnpauseGameCoroutine then restarts the generator from the cached stage.
    /// </summary>
    public void ContinueGame()
    {
        if (!IsGameOver())
        {
            Debug.LogWarning("Can't continue game, becuase it wasn't finished yet.");
            return;
        }
        
        generator.GetComponent<GameLoopGenerator>().StopGenerator();
        mainCameraController.CurrentCamId = 1;

        score.SetActive(true);
        coins.SetActive(true);

        uiController.DisableMenus();

        newBest = false;

        UnpauseGame();
    }

    /// <summary>
    /// loose is true for a death and false for a cleared level. The generator is stopped and its
    /// state cached before scoring, and the menu appears 0.65 s later through DelayedRestartMenu.
    /// </summary>
    public void EndGame(bool loose = true)
    {
        if (!IsPlaying())
        {
            Debug.LogWarning("Ignoring EndGame call. Game wasn't started yet.");
            return;
        }

        if (IsGameOver())
        {
            Debug.LogWarning("Ignoring EndGame call. It's GameOver already.");
            return;
        }
        
        generator.GetComponent<GameLoopGenerator>().StopGenerator();

        gameState = GameState.GameOver;

        cahcedGeneratorState = generator.GetComponent<GameLoopGenerator>().CurrentState();

        int currentScore = GetCurrentScore();
        // The score must beat the stored best strictly; a tie leaves newBest false.
        if (currentScore > BestScore)
        {
            PlayerProgressController.Instance.playerProgress.bestScore = currentScore;

            newBest = true;
        }

        if (loose)
        {
            // Only losses feed the ad counters.
            DeathCounter++;

            if (playTime >= MinPlaytimeForLongDeath)
            {
                LongDeathCounter++;
            }
        }

        mainCameraController.CurrentCamId = 2;

        score.SetActive(false);
        coins.SetActive(false);
        
        StartCoroutine(DelayedRestartMenu(.65f, loose));

        // Additions for Qb Story Game
        if (!loose)
        {
            GameLoopGenerator gameLoopGenerator = generator.GetComponent<GameLoopGenerator>();
            PlayerPrefs.SetInt(gameLoopGenerator.GetCurrentLevelCompletedPlayerPrefsHandler(), 1);
            PlayerPrefs.Save();
            
            var worldUniqeId = gameLoopGenerator.GetWorldUniqueId();

            var lastOpenedStage = PlayerProgressController.Instance.playerProgress.GetLastOpenedStage(worldUniqeId);
            // The stage to unlock is the current loop id plus the stage's unlocksNNextStages,
            // clamped to the last stage. Loop 2 unlocking 1 in a 5-stage world gives min(3, 4) =
            // 3, and loop 4 unlocking 2 gives min(6, 4) = 4.
            var newStage = Math.Min(
                gameLoopGenerator.GetGameLoopId() + 
                    gameLoopGenerator
                    .gameLoopContainer
                    .worlds[gameLoopGenerator.GetWorldId()].gameStages[gameLoopGenerator.GetGameLoopId()]
                    .unlocksNNextStages, 
                    gameLoopGenerator.GetWorldSize() - 1);
            // Progress only moves forward, so replaying an earlier stage leaves the last opened
            // stage unchanged. Newly opening stage 1 of world 0 or world 1 also sends a stats
            // event.
            if (newStage > lastOpenedStage)
            {
                if (worldUniqeId == 0 && newStage == 1)
                {
                    AppsFlyerUtils.SendStats_TutorialCompleted();
                }
                else if (worldUniqeId == 1 && newStage == 1)
                {
                    AppsFlyerUtils.SendStats_LevelCompleted(gameLoopGenerator.GetWorldName(), gameLoopGenerator.GetGameLoopName());
                }

                PlayerProgressController.Instance.playerProgress.SetLastOpenedStage(worldUniqeId, newStage);
            }
            
            if (gameLoopGenerator.CanSwitchGameLoopNext())
            {
                gameLoopGenerator.SwitchToNextGameLoop();
            }

            // Writes the opened stage and any new best score set above to disk.
            PlayerProgressController.Instance.playerProgress.SaveToDisk();
        }

        if (loose)
        {
            bgmController.PlayLosingBGM();
        }
        else
        {
            bgmController.PlayWinningBGM();
        }
    }

    /// <summary>
    /// Runs after the delay; the death sound and the restart menu are for losses, and the win menu
    /// is for cleared levels.
    /// </summary>
    IEnumerator DelayedRestartMenu(float delay, bool loose = true)
    {
        yield return new WaitForSeconds(delay);

        if (loose)
        {
            SoundsQueue.Instance.Play(sceneCharacter.playerController.deathSoundSplat, true);

            uiController.GoToRestartMenu();
        }
        else
        {
            uiController.GoToWinRestartMenu();
        }
    }

    public bool IsPlaying()
    {
        return gameState == GameState.Playing;
    }

    public bool IsGameOver()
    {
        return gameState == GameState.GameOver;
    }

    public bool IsPaused()
    {
        return gameState == GameState.Paused;
    }
    
    /// <summary>
    /// True from UnpauseGame until the coroutine finishes, because the coroutine clears this handle
    /// as its last step.
    /// </summary>
    public bool IsUnpausing()
    {
        return unpauseGameCoroutine != null;
    }

    void UnpauseGame()
    {
        if (IsUnpausing())
        {
            Debug.LogWarning("Ignoring new UnpauseGame calls, because game is already being unpaused.");
            return;
        }

        // The continue track plays once, then BGMController switches to the looping main track.
        bgmController.PlayContinueBGM(true);

        unpauseCountdown.StartCountdown(unpauseDuration);

        unpauseGameCoroutine = UnpauseGameCoroutine(unpauseDuration);
        StartCoroutine(unpauseGameCoroutine);
    }

    System.Collections.IEnumerator unpauseGameCoroutine;
    IEnumerator UnpauseGameCoroutine(float duration)
    {
        yield return new WaitForSeconds(duration);

        // From GameOver, restarts the generator at the cached stage, steps it back one stage and
        // revives the player with 1 health.
        if (IsGameOver())
        {
            generator.GetComponent<GameLoopGenerator>().
                StartGenerator(cahcedGeneratorState.stage, cahcedGeneratorState.speedStage);
            generator.GetComponent<GameLoopGenerator>().MoveToPreviousStage();
            sceneCharacter.playerController.Health = 1;
            sceneCharacter.playerController.Active = true;
            sceneCharacter.gameObject.SetActive(true);
        }
        else if (IsPaused())
        {
            // nada
        }
        else
        {
            Debug.LogError("Error! Undefined Unpause state.");
        }

        // Every branch ends in Playing and clears the handle, so a later UnpauseGame is accepted.
        gameState = GameState.Playing;
        unpauseGameCoroutine = null;
    }

    /// <summary>
    /// Floors seconds divided by runSpeed; with runSpeed 1, 12.7 s of play scores 12.
    /// </summary>
    public int GetCurrentScore()
    {
        return Mathf.FloorToInt(playTime / runSpeed);
    }

    public int BestScore
    {
        get
        {
            return PlayerProgressController.Instance.playerProgress.bestScore;
        }
        private set
        {
            PlayerProgressController.Instance.playerProgress.bestScore = value;
        }
    }

    public int TotalCoins
    {
        get
        {
            return PlayerProgressController.Instance.playerProgress.coins;
        }
    }

    /// <summary>
    /// Coins picked up by this instance, counted up by CoinPickedUp and used by DoubleTheCoins.
    /// </summary>
    public int CoinsGained { get; private set; }

    public bool newBest { get; private set; } = false;

    public void CoinPickedUp()
    {
        CoinsGained++;
        GiveCoins(1);
    }

    /// <summary>
    /// Takes back this run's coins and gives twice as many. With 100 in total and 7 gained, the
    /// total goes to 93, then CoinsGained becomes 14 and the total 107.
    /// </summary>
    public void DoubleTheCoins()
    {
        TakeCoins(CoinsGained);
        CoinsGained *= 2;
        GiveCoins(CoinsGained);
    }

    /// <summary>
    /// Negative amounts are rejected with false; zero succeeds and changes nothing.
    /// </summary>
    public bool GiveCoins(int amount)
    {
        if (amount < 0)
        {
            return false;
        }
        
        PlayerProgressController.Instance.playerProgress.coins += amount;
        return true;
    }

    /// <summary>
    /// Refuses negative amounts and any amount above the balance, so this path cannot push coins
    /// below zero.
    /// </summary>
    public bool TakeCoins(int amount)
    {
        if (amount < 0)
        {
            return false;
        }
        
        if (amount > TotalCoins)
        {
            return false;
        }
        
        PlayerProgressController.Instance.playerProgress.coins -= amount;
        return true;
    }

    /// <summary>
    /// The presence of the key alone marks ads as disabled; its value is not read.
    /// </summary>
    public bool IsAdsDisabled()
    {
        return PlayerPrefs.HasKey(AdsDisabledTag);
    }

    /// <summary>
    /// Repeat calls do nothing. The banner is hidden at once, and on later loads Start skips all ad
    /// setup.
    /// </summary>
    public void DisableAds()
    {
        if (IsAdsDisabled())
        {
            return;
        }
        PlayerPrefs.SetInt(AdsDisabledTag,1);

        AdUtils.bannerAd.Hide();
    }

    public bool HasSelectedCharacter()
    {
        return PlayerPrefs.HasKey(CharacterNameTag);
    }

    public void SetSelectedCharacter(string characterName)
    {
        PlayerPrefs.SetString(CharacterNameTag, characterName);
    }

    public string GetSelectedCharacterName()
    {
        if (!HasSelectedCharacter())
        {
            return string.Empty;
        }
        
        return PlayerPrefs.GetString(CharacterNameTag);
    }

    public bool IsSelectedCharacter(string characterName)
    {
        if (!HasSelectedCharacter())
        {
            return false;
        }
        
        return characterName == PlayerPrefs.GetString(CharacterNameTag);
    }

    /// <summary>
    /// Searches the unlocked names on the progress object using exact, case-sensitive string
    /// equality.
    /// </summary>
    public bool IsCharacterAvailable(string characterName)
    {
        return Array.IndexOf(PlayerProgressController.Instance.playerProgress.characters, characterName) >= 0;
    }

    /// <summary>
    /// Does nothing when the name is already in the requested state, so adding does not create
    /// duplicates. Otherwise the array is rebuilt and replaced.
    /// </summary>
    public void SetCharacterAvailable(string characterName, bool available)
    {
        if (available == IsCharacterAvailable(characterName))
        {
            return;
        }
        
        List<string> temp = new List<string>(PlayerProgressController.Instance.playerProgress.characters);

        if (!available)
        {
            temp.Remove(characterName);
        }
        else
        {
            temp.Add(characterName);
        }
        
        PlayerProgressController.Instance.playerProgress.characters = temp.ToArray();
    }

    public bool IsEnoughMoneyForRandomCharacterPurchase()
    {
        return TotalCoins >= RandomCharacterCost;
    }
     
    public CharacterInfo GetCharacterInfo(int characterId)
    {
        if (characterId < 0 || characterId >= characters.Length)
        {
            Debug.LogError("Wrong characterId!");
            return null;
        }

        return characters[characterId];
    }

    /// <summary>
    /// Unknown names give null, because -1 fails the range check.
    /// </summary>
    public CharacterInfo GetCharacterInfo(string characterName)
    {
        int characterId = GetCharacterId(characterName);

        return (characterId < 0 || characterId >= characters.Length) ? null : characters[characterId];
    }

    /// <summary>
    /// Returns the first index whose name matches, or -1; the loop stops as soon as characterId is
    /// set.
    /// </summary>
    public int GetCharacterId(string characterName)
    {
        int characterId = -1;

        for (int i = 0; i < characters.Length && characterId == -1; i++)
        {
            if (characters[i].name == characterName)
            {
                characterId = i;
            }
        }

        return characterId;
    }

    public int GetCharactersCount()
    {
        return characters.Length;
    }

    /// <summary>
    /// Returns null with an error log if nothing is left to buy or the 100-coin cost can't be paid.
    /// On success the drawn character leaves the pool, becomes unlocked and is selected.
    /// </summary>
    public CharacterInfo BuyRandomCharacter()
    {
        if (charactersAvailableForPurchaise.Count <= 0)
        {
            Debug.LogError("No characters available for purchase.");
            return null;
        }

        if (TakeCoins(RandomCharacterCost))
        {
            int characterId = UnityEngine.Random.Range(0, charactersAvailableForPurchaise.Count);
            var characterInfo = charactersAvailableForPurchaise[characterId];
            charactersAvailableForPurchaise.RemoveAt(characterId);

            SetCharacterAvailable(characterInfo.name, true);
            SetSelectedCharacter(characterInfo.name);

            return characterInfo;
        }

        Debug.LogError("Not enough coins for purchaise.");
        return null;
    }

    /// <summary>
    /// An already unlocked character is returned without charging. The cost is rounded to the
    /// nearest int before TakeCoins, so a cost of 49.6 charges 50.
    /// </summary>
    public CharacterInfo BuyCharacter(string characterName)
    {
        if (IsCharacterAvailable(characterName))
        {
            Debug.LogError("Trying to buy already available character");
            return GetCharacterInfo(characterName);
        }

        CharacterInfo characterInfo = GetCharacterInfo(characterName);

        if (characterInfo == null)
        {
            Debug.LogError("Unknown character: " + characterName);
            return null;
        }

        if (TakeCoins(Mathf.RoundToInt(characterInfo.cost)))
        {
            charactersAvailableForPurchaise.Remove(characterInfo);

            SetCharacterAvailable(characterInfo.name, true);
            SetSelectedCharacter(characterInfo.name);

            return characterInfo;
        }
        Debug.LogError("Not enough coins for purchaise.");
        return null;
    }

    /// <summary>
    /// Same unlock-and-select steps as BuyCharacter, but without charging coins.
    /// </summary>
    public CharacterInfo GiveCharacter(string characterName)
    {
        if (IsCharacterAvailable(characterName))
        {
            Debug.LogWarning("Character already available to player");
            return GetCharacterInfo(characterName);
        }

        CharacterInfo characterInfo = GetCharacterInfo(characterName);

        if (characterInfo == null)
        {
            Debug.LogError("Unknown character: " + characterName);
            return null;
        }

        charactersAvailableForPurchaise.Remove(characterInfo);

        SetCharacterAvailable(characterInfo.name, true);
        SetSelectedCharacter(characterInfo.name);

        return characterInfo;
    }


    /// <summary>
    /// Only logs the failure with the product's store-specific id; nothing is shown to the player
    /// here.
    /// </summary>
    public void ShowPurchaseErrorMessage(Product product, PurchaseFailureReason failureReason)
    {
        Debug.LogError(
            string.Format(
                "OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", 
                product.definition.storeSpecificId, failureReason));
    }
}
