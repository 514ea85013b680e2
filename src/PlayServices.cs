/*
 * Connects the game to Google Play Games for sign-in, the leaderboard, achievements and cloud
 * saves, and to Facebook for login, a one-time coin bonus and score sharing. The first instance to
 * run Start becomes the static instance, and later ones destroy themselves. Sign-in starts in
 * Start and is retried from Update while the player is not in a run. Only one cloud sync runs at a
 * time. Load sets _onProgressLoadedHandler and save sets _cachedLocalProgress. OnSavedGameOpened
 * reads or commits depending on which field is set, and OnSynchronizationFinished clears both.
 * Sharing takes a screenshot, uploads it, and shares a link that shows the returned image; if the
 * player is not logged in, a coroutine waits for the login to finish first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Xml.Linq;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Facebook.Unity;

public class PlayServices : MonoBehaviour
{
    /// <summary>
    /// Set in Start. Until then, Instance logs an error and returns null.
    /// </summary>
    private static PlayServices _instance;
    public static PlayServices Instance
    {
        get
        {
            if (_instance == null)
                Debug.LogError("PlayServices were not initialized yet!");
            return _instance;
        }
    }

    [System.Serializable]
    public class AchievementData
    {
        public string id;
        public int complitionSteps;

        public AchievementData(string id, int complitionSteps)
        {
            this.id = id;
            // Non-positive step counts are stored as 1, so 0 or -3 both become 1.
            this.complitionSteps = complitionSteps > 0 ? complitionSteps : 1;
        }
    }

    /// <summary>
    /// The same id is used to report scores and to open the leaderboard UI.
    /// </summary>
    private static readonly string leaderboardId = "LEADERBOARD_ID";
    /// <summary>
    /// Filled in the Inspector. IncrementAchievement refuses any id that is not in this array.
    /// </summary>
    public AchievementData[] achievementsData;
    /// <summary>
    /// Filled by HandleAchievementsLoaded and searched and extended by getAchievement.
    /// </summary>
    private List<IAchievement> _achievements;
    /// <summary>
    /// True from the Authenticate call until HandleAuthenticationResult runs, which blocks
    /// overlapping sign-in attempts.
    /// </summary>
    private bool _authenticating;
    /// <summary>
    /// Seconds between automatic sign-in retries, compared against Time.time in Update.
    /// </summary>
    private static readonly float authAttemptsDelay = 300; // 5 min
    /// <summary>
    /// Non-null only while a cloud load is running; this is the state IsProgressLoadActive reports.
    /// </summary>
    private System.Action<bool, PlayerProgress> _onProgressLoadedHandler;
    /// <summary>
    /// Holds localProgress.Clone() only while a cloud save is running; OnSavedGameOpened serializes
    /// this object.
    /// </summary>
    private PlayerProgress _cachedLocalProgress;
    /// <summary>
    /// Time.time of the last sign-in attempt, whether started manually or by Update.
    /// </summary>
    float lastAuthAttemptTime;


    /// <summary>
    /// True from FB_Authenticate until FB_AuthCallback runs. The delayed share coroutine polls this
    /// flag.
    /// </summary>
    private bool _authenticatingInFacebook;
    /// <summary>
    /// Non-null while a delayed share is waiting, so that a second one cannot start.
    /// </summary>
    private IEnumerator _shareResultsDelayedCoroutine;
    [Space(10)]
    public int coinsForFacebookAmount = 200;
    /// <summary>
    /// PlayerPrefs key whose value 1 records that the login bonus was already granted.
    /// </summary>
    private static readonly string playerPrefs_FacebookCoinsGiven = "FacebookCoinsGiven";
    /// <summary>
    /// Sent as the Client-ID authorization header with the screenshot upload.
    /// </summary>
    private string _imgurClientId = "000000000000000";
    /// <summary>
    /// The upload response is parsed as XML, and the image URL is read from data/link.
    /// </summary>
    public string imageUploadURL = "https://api.imgur.com/3/image.xml";
    /// <summary>
    /// The link, title and description below are passed unchanged to FB.ShareLink.
    /// </summary>
    private string _shareContentLink = "https://play.google.com/store/apps/details?id=com.BelviVio.Fruits";
    private string _shareContentTitle = "LOOK AT MY SCORE";
    private string _shareContentDescription = "I've got new high score at \"Fruit Runner\"! How far you can get in this crazy runner?!";

    void Start()
    {
        // Awake runs before Start, so a duplicate destroyed here has already run the Facebook
        // initialization.
        if(_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        Authenticate();
    }

    void Awake()
    {
        // FB_InitCallback sends ActivateApp once initialization completes. FB_OnHideUnity pauses
        // the game while SDK UI covers it.
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(FB_InitCallback, FB_OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    void Update()
    {
        // No sign-in retries happen during a run, and a non-positive delay turns retries off.
        if (GameControllerSingletone.Instance.IsPlaying() || authAttemptsDelay <= 0)
            return;
        
        // Example: with the last attempt at 100 s and a delay of 300, the next retry happens once
        // Time.time reaches 400.
        if (!IsAuthenticated() && (Time.time - lastAuthAttemptTime) >= authAttemptsDelay)
        {
            lastAuthAttemptTime = Time.time;
            Authenticate();
        }
    }

    public void Authenticate()
    {
        // Skips the attempt if the player is already signed in or an attempt is still pending.
        if(IsAuthenticated() || IsAuthenticationActive())
        {
            Debug.LogWarning("Ignoring repeated call to Authenticate ().");
            return;
        }

        // Resets the retry timer, so a manual attempt also makes Update wait a full delay.
        lastAuthAttemptTime = Time.time;
        
        // Saved games must be enabled here, or the PlayGamesPlatform.Instance.SavedGame client
        // used by OpenSavedGame cannot work.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
        .EnableSavedGames()
        .Build();


        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        // Activate makes Play Games the Social.Active platform. IsAuthenticated, ReportScore and
        // the PlayGamesPlatform casts all depend on this.
        PlayGamesPlatform.Activate();

        // The flag is set before the call, and the result arrives in HandleAuthenticationResult.
        _authenticating = true;
        Social.localUser.Authenticate(HandleAuthenticationResult);
    }

    public bool IsAuthenticated()
    {
        return Social.Active.localUser.authenticated;
    }

    public bool IsAuthenticationActive()
    {
        return _authenticating;
    }

    public bool CanSynchronizeData()
    {
        // Allows sync only while signed in and only when no load or save is running.
        return IsAuthenticated() && !IsSynchronizationActive();
    }

    public bool IsSynchronizationActive()
    {
        return IsProgressLoadActive() || IsProgressSaveActive();
    }

    public bool IsProgressLoadActive()
    {
        return _onProgressLoadedHandler != null;
    }

    public bool IsProgressSaveActive()
    {
        return _cachedLocalProgress != null;
    }

    public void LoadProgressFromCloud(System.Action<bool, PlayerProgress> onProgressLoadedHandler)
    {
        if (!CanSynchronizeData())
        {
            Debug.LogWarning("Can't load data from cloud. Synchronization is not available at the moment.");
            return;
        }
        // Setting the handler and clearing the cache puts OnSavedGameOpened into read mode.
        _onProgressLoadedHandler = onProgressLoadedHandler;
        _cachedLocalProgress = null;

        // Load and save open the same saved-game name.
        OpenSavedGame(PlayerProgress.playerProgressTag);
    }

    public void SaveProgressToCloud(PlayerProgress localProgress)
    {
        if (!CanSynchronizeData())
        {
            Debug.LogWarning("Can't save data to cloud. Synchronization is not available at the moment.");
            return;
        }

        // Clearing the handler and storing the clone puts OnSavedGameOpened into write mode.
        _onProgressLoadedHandler = null;
        _cachedLocalProgress = localProgress.Clone();

        OpenSavedGame(PlayerProgress.playerProgressTag);
    }


    public void ReportHighScore(int score)
    {
        if(!IsAuthenticated())
        {
            Debug.LogError("Can't report high score! User is not authorized in any social platform.");
            return;
        }

        // The outcome is only logged, by HandleReportHighScoreComplete.
        Social.ReportScore(score, leaderboardId, HandleReportHighScoreComplete);
    }

    public void ShowLeaderboard()
    {
        (Social.Active as PlayGamesPlatform).ShowLeaderboardUI(leaderboardId);
    }

    public void IncrementAchievement(string achievementID, int steps)
    {
        if (!IsAuthenticated())
        {
            Debug.LogError("Can't increment achievement! User is not authorized in any social platform.");
            return;
        }

        // The local array only gates the call. The steps are passed through as given, and
        // complitionSteps is not read here.
        AchievementData achievementData = getAchievementData(achievementID);
        if (achievementData == null)
        {
            Debug.LogError("Can't find achievement data for an achievement with id '" + achievementID + "'.");
            return;
        }
        (Social.Active as PlayGamesPlatform).IncrementAchievement(achievementID, steps, HandleReportProgressComplete);
    }

    public void ShowAchievements()
    {
        Social.ShowAchievementsUI();
    }


    public void AuthenticateInFacebook()
    {
        // Requests read permissions for the public profile and email only.
        List<string> perms = new List<string>() { "public_profile", "email" };
        FB_Authenticate(perms);
    }

    public void LogoutFromFacebook()
    {
        FB_Logout();
    }

    public void ShareWithFriends(PlayerProgress progress)
    {
        if (!FB_IsAuthenticated())
        {   // Authenticate, wait for the response and than retry result sharing
            List<string> perms = new List<string>() { "public_profile", "email" };
            FB_Authenticate(perms);
            FB_ShareResultsDelayed(progress);
        }
        else
        {   // no need to authenticate, sharing can be performed right away. 
            FB_ShareResults(progress);
        }
    }

    public void ShareWithFriends()
    {
        // Shares the progress currently held by PlayerProgressController.
        ShareWithFriends(PlayerProgressController.Instance.playerProgress);
    }

    public bool IsAuthenticatedInFacebook()
    {
        return FB_IsAuthenticated();
    }

    public bool IsFacebookAuthenticationActive()
    {
        return FB_IsAuthenticationActive();
    }

    void HandleAuthenticationResult(bool success)
    {
        // Cleared first, so later calls to Authenticate are accepted again.
        _authenticating = false;
        if (success)
        {
          
            Debug.Log("Authenticated successfully");
            // The progress controller is notified only if it already exists; otherwise the result
            // is only logged.
            if (PlayerProgressController.IsInitialized())
                PlayerProgressController.Instance.OnPlayServicesSuccess();
        }
        else
        {
            Debug.LogError("Failed to authenticate");
            if (PlayerProgressController.IsInitialized())
                PlayerProgressController.Instance.OnPlayServicesError();
        }
    }

    void HandleReportHighScoreComplete(bool success)
    {
        if (success)
        {
            Debug.Log("High score successfully saved to social platform.");
        }
        else
        {
            Debug.LogError("Failed to save high score to social platform.");
        }
    }

    void HandleAchievementsLoaded(IAchievement[] achievements)
    {
        Debug.Log("Achievements successfully loaded! Got " + achievements.Length + " achievements.");
        // Replaces the cache with a new list built from the returned array.
        _achievements = new List<IAchievement>(achievements);
    }

    void HandleReportProgressComplete(bool success)
    {
        if (success)
        {
            Debug.Log("Achievement progress successfully reported.");
        }
        else
        {
            Debug.LogError("Failed to report achievement progress.");
        }
    }

    void OnSynchronizationFinished()
    {
        Debug.Log("Data synchronization finished.");
        // Clearing both fields ends either sync mode, so CanSynchronizeData becomes true again
        // while signed in.
        _onProgressLoadedHandler = null;
        _cachedLocalProgress = null;
    }

    IAchievement getAchievement(string achievementID)
    {
        // Returns null until achievements have been loaded into the cache.
        if (_achievements == null)
        {
            Debug.LogError("Achievements were not loaded.");
            return null;
        }

        foreach (IAchievement a in _achievements)
        {
            if (a.id == achievementID)
                return a;
        }


        // An unknown id gets a new achievement object, which is appended to the cache so the same
        // id later returns this same object.
        IAchievement achievement = Social.CreateAchievement();
        achievement.id = achievementID;
        _achievements.Add(achievement);
        return achievement;
    }

    AchievementData getAchievementData(string achievementID)
    {
        // Linear search by id; returns null when no entry matches.
        foreach (AchievementData data in achievementsData)
        {
            if (data.id == achievementID)
                return data;
        }

        return null;
    }

    #region Saved Game API Methods
    void OpenSavedGame(string filename)
    {
        GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        // Conflicting versions are resolved automatically by keeping the one with the longest
        // played time; ReadCacheOrNetwork lets cached data answer.
        savedGameClient.OpenWithAutomaticConflictResolution(filename, GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpened);
    }

    void OnSavedGameOpened(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
    {
        // Success requires both a success status and non-null metadata.
        if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success && game != null)
        {
            Debug.Log("Saved game oppened successfully.");

            GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

            // Only one mode can be active, because load and save each clear the other field before
            // opening.
            if (IsProgressLoadActive())
            {
                Debug.Log("Loading saved progress.");
                savedGameClient.ReadBinaryData(game, OnSavedGameLoaded);
            }else if (IsProgressSaveActive())
            {
                Debug.Log("Saving progress to " + game);
                byte[] savedData = _cachedLocalProgress.ToBytes();

                // The total time becomes the saved game's played time. The longest-playtime
                // conflict rule compares this value.
                System.TimeSpan totalTime = _cachedLocalProgress.GetTotalTimeSpan();

                GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder builder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder();
                // The description is stamped with the device's local time.
                builder = builder.WithUpdatedPlayedTime(totalTime).WithUpdatedDescription("Saved Game at " + System.DateTime.Now);

                GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate updatedMetadata = builder.Build();
                savedGameClient.CommitUpdate(game, updatedMetadata, savedData, OnSavedGameWritten);
            }
            else
            {
                // Neither mode is set, so nothing is read or written; the sync is simply closed.
                Debug.LogError("Error. Saved game was oppened but none of the synchronization modes was active.");
                OnSynchronizationFinished();
            }
        }
        else
        {
            // handle error
            Debug.LogError("Error opening game: " + status);

            // A load caller gets false with null progress; a save has no caller to notify.
            if (IsProgressLoadActive())
            {
                _onProgressLoadedHandler(false, null);
            }
            OnSynchronizationFinished();
        }
    }

    /// <summary>
    /// Runs after ReadBinaryData. The handler is called before OnSynchronizationFinished, so a save
    /// requested from inside the handler is refused because the load still counts as active.
    /// </summary>
    void OnSavedGameLoaded(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, byte[] data)
    {
        if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
        {
            // handle reading of byte[] data

            PlayerProgress progress = PlayerProgress.FromBytes(data);
            // The parsed progress is handed to the handler exactly as FromBytes returned it.
            Debug.Log("Saved progress successfully loaded! Parsed progress: " + progress.ToString());
            _onProgressLoadedHandler(true, progress);
        }
        else
        {
            _onProgressLoadedHandler(false, null);
            // handle error
            Debug.LogError("Error reading saved data: " + status);
        }

        OnSynchronizationFinished();
    }

    /// <summary>
    /// The write result is only logged. The sync ends whether the write succeeded or failed.
    /// </summary>
    void OnSavedGameWritten(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
    {
        if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
        {
            Debug.Log("Game " + game.Description + " written");
        }
        else
        {
            Debug.LogWarning("Error saving game: " + status);
        }

        OnSynchronizationFinished();
    }

    #endregion

    #region Facebook API Methods

    private void FB_InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
        }
        else
        {
            Debug.LogError("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Sets Time.timeScale to 0 while the SDK hides the game and to 1 when it returns, overwriting
    /// any other time scale.
    /// </summary>
    private void FB_OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    void FB_Authenticate(List<string> perms)
    {
        // Only one login request at a time; the flag is cleared in FB_AuthCallback.
        if (FB_IsAuthenticationActive())
        {
            Debug.LogWarning("Ignoring repeated call to FB_Authenticate ().");
            return;
        }
        _authenticatingInFacebook = true;
        FB.LogInWithReadPermissions(perms, FB_AuthCallback);
    }

    void FB_Logout()
    {
        // Logging out is skipped when the player is not logged in or a login is still pending.
        if (!FB_IsAuthenticated() || FB_IsAuthenticationActive())
        {
            Debug.LogWarning("Ignoring call to FB_Logout (). User was not authenticated yet.");
            return;
        }
        FB.LogOut();
    }

    public bool FB_IsAuthenticated()
    {
        return FB.IsLoggedIn;
    }

    public bool FB_IsAuthenticationActive()
    {
        return _authenticatingInFacebook;
    }

    private void FB_AuthCallback(ILoginResult result)
    {
        // Success is judged by FB.IsLoggedIn, not by fields of result.
        if (FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            // Print current access token's User ID
            Debug.Log("Successful login. UserID: " + aToken.UserId);
            // Print current access token's granted permissions
            Debug.Log("Permissions: ");
            foreach (string perm in aToken.Permissions)
            {
                Debug.Log(perm);
            }

            // The login bonus is given once, not again after a logout and a new login.
            if (PlayerPrefs.GetInt(playerPrefs_FacebookCoinsGiven, 0) == 0)
            {
                GameControllerSingletone.Instance.GiveCoins(coinsForFacebookAmount);
                PlayerPrefs.SetInt(playerPrefs_FacebookCoinsGiven, 1);
            }

            // Logged in, so the coins-for-login offer is hidden.
            CharacterSelectionController charSelection = FindObjectOfType<CharacterSelectionController>();
            // The offer button is hidden only if a CharacterSelectionController exists in the
            // scene.
            if (charSelection != null)
                charSelection.coinsForFacebookButton.SetActive(false);

        }
        else
        {
            Debug.LogWarning("Failed to login. IsCanceled: " + result.Cancelled +  "; Error: " + result.Error);
        }

        // Cleared for both outcomes, which releases a waiting delayed-share coroutine.
        _authenticatingInFacebook = false;
    }

    /// Share results delayed can be useful when user is not authenticated and sharing should be done AFTER he authenticates
    private void FB_ShareResultsDelayed(PlayerProgress progress)
    {
        // A share that is already waiting keeps its own progress object; this second request is
        // dropped.
        if (_shareResultsDelayedCoroutine != null)
        {
            Debug.LogWarning("Ignoring repeated call to FB_ShareResultsDelayed (). Result sharing is already active.");
            return;
        }
        _shareResultsDelayedCoroutine = FB_ShareResultsDelayedCoroutine(progress);
        StartCoroutine(_shareResultsDelayedCoroutine);

    }

    private void FB_ShareResults(PlayerProgress progress)
    {
        if (!FB_IsAuthenticated())
        {
            Debug.LogError("Can't share results. User is not authenticated in Facebook.");
            return;
        }


        IEnumerator coroutine = FB_ShareResultWithScreenShot(progress);
        StartCoroutine(coroutine);
    }

    private IEnumerator FB_ShareResultsDelayedCoroutine(PlayerProgress progress)
    {
        // Checks once per frame until the login callback clears the flag.
        while(FB_IsAuthenticationActive())
        {
            // wait until authentication finishes
            yield return null;
        }

        if (FB_IsAuthenticated())
        {
            FB_ShareResults(progress);
        }
        else
        {
            Debug.LogError("Can't share results, because login to Facebook failed.");
        }
        // Cleared at the end so a later delayed share can start.
        _shareResultsDelayedCoroutine = null;
    }

    private IEnumerator FB_ShareResultWithScreenShot(PlayerProgress progress)
    {
        ///Facebook does not allow to also share a message, so you have to share the screenshot too.

        yield return new WaitForEndOfFrame();
        // MAKE THE SCREEN SHOT
        int width = Screen.width;
        int height = Screen.height;
        // The coroutine waited for the end of the frame, so ReadPixels copies the finished
        // full-screen image into this RGB texture without mipmaps.
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        // Apply pushes the read pixels into the texture before it is encoded.
        tex.Apply();

        byte[] screenshot = tex.EncodeToPNG();
        // The texture is no longer needed after PNG encoding, so it is destroyed here.
        Destroy(tex);

        // UPLOAD TO IMGUR
        WWWForm wwwForm = new WWWForm();
        // The PNG is sent in the form field named image.
        wwwForm.AddBinaryData("image", screenshot, "screenshot.png");

        UnityWebRequest www = UnityWebRequest.Post(imageUploadURL, wwwForm);
        www.SetRequestHeader("AUTHORIZATION", "Client-ID " + _imgurClientId);
        // The coroutine resumes once the request completes.
        yield return www.Send();

        string screenShotUrl = string.Empty;

        // When the upload fails, nothing is shared and only the error is logged.
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("Screenshot upload complete!");
            Debug.Log("Data: " + www.downloadHandler.text);

            XDocument data = XDocument.Parse(www.downloadHandler.text);
            // Expects an XML root named data with a link child; that child's value becomes the
            // image URL of the shared link.
            screenShotUrl = data.Element("data").Element("link").Value;

            FB.ShareLink(new System.Uri(_shareContentLink), _shareContentTitle, _shareContentDescription, new System.Uri(screenShotUrl), FB_ShareCallback);
        }

        // Logs an empty string when the upload failed.
        Debug.Log(screenShotUrl);
    }

    private void FB_ShareCallback(IShareResult result)
    {
        // A cancelled share or any error text counts as failure. On success, PostId may be empty.
        if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
        {
            Debug.LogError("ShareLink Error: " + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.PostId))
        {
            // Print post identifier of the shared content
            Debug.Log("ShareLink success! PostId: " + result.PostId);
        }
        else
        {
            Debug.Log("ShareLink success!");
        }
    }

    #endregion
}
