/*
 * Keeps a player's progress (coins, best score, owned characters, play time, the last opened stage
 * per world and the names of completed stages) as a JSON-serializable object, plus a scene
 * component that owns the live copy. On Start the component makes itself the single instance and
 * loads progress from PlayerPrefs. It also asks PlayServices for cloud progress whenever syncing
 * is possible, and a successful cloud load is merged into the local copy in place. On destroy it
 * adds the session's seconds to totalPlayTime and writes to PlayerPrefs. It pushes to the cloud
 * only if a cloud load was merged first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[Serializable]
public class PlayerProgress
{
    /// <summary>
    /// The PlayerPrefs key under which the JSON string is stored.
    /// </summary>
    public static readonly string playerProgressTag = "player_progress";

    public int coins;
    public int bestScore;
    /// <summary>
    /// Every new profile starts with this one character, and it counts toward TotalWorth.
    /// </summary>
    public string[] characters = new string[] { "Sausage" };
    public double totalPlayTime;
    /// <summary>
    /// Indexed by world id and grown on demand with 0 for worlds never reached; SerializeField is
    /// what makes JsonUtility include these private lists.
    /// </summary>
    [SerializeField]
    private List<int> lastOpenedStages = new List<int>();
    [SerializeField]
    private List<string> completedStages = new List<string>();

    /// <summary>
    /// Instances are made through DefaultProgress, Clone or JSON parsing.
    /// </summary>
    private PlayerProgress() { }

    public int GetLastOpenedStage(int worldId)
    {
        // Pads the list so worldId is a valid index, so reading also changes the list; e.g. with
        // Count 1 and worldId 2, two zeros are added and 0 is returned.
        while (lastOpenedStages.Count <= worldId)
            lastOpenedStages.Add(0);
        return lastOpenedStages[worldId];
    }

    public void SetLastOpenedStage(int worldId, int stageId)
    {
        while (lastOpenedStages.Count <= worldId)
            lastOpenedStages.Add(0);
        lastOpenedStages[worldId] = stageId;
    }

    public bool IsStageCompleted(string stageName)
    {
        return completedStages.Contains(stageName);
    }

    public void SetStageCompleted(string stageName)
    {
        // Keeps names unique, so completing a stage twice or merging adds no duplicates.
        if (!completedStages.Contains(stageName))
            completedStages.Add(stageName);
    }

    /// <summary>
    /// A template that is only handed out as a copy, so callers cannot change the defaults.
    /// </summary>
    private static PlayerProgress _defaultProgress = new PlayerProgress();

    public static PlayerProgress DefaultProgress
    {
        get
        {
            return _defaultProgress.Clone();
        }
    }

    public PlayerProgress Clone()
    {
        // The array and lists are copied, so the clone shares no mutable state with the source.
        PlayerProgress p = new PlayerProgress
        {
            coins = coins,
            bestScore = bestScore,
            characters = (string[])characters.Clone(),
            totalPlayTime = totalPlayTime,
            lastOpenedStages = new List<int>(lastOpenedStages),
            completedStages = new List<string>(completedStages)
        };
        return p;
    }

    public static PlayerProgress FromBytes(byte[] b)
    {
        return FromString(System.Text.Encoding.Default.GetString(b));
    }

    public static PlayerProgress FromString(string s)
    {
        // Null or empty input means nothing is stored, so a copy of the defaults is returned.
        if (String.IsNullOrEmpty(s))
        {
            Debug.LogWarning("Cant serialize PlayerProgress from epmty string. Returning default PlayerProgress.");
            return DefaultProgress;
        }

        PlayerProgress p = JsonUtility.FromJson<PlayerProgress>(s);
        // A null parse result falls back to defaults, so callers never receive null from here.
        if (p == null)
        {
            Debug.LogWarning("PlayerProgress serializer failed to parse following string: " + s);
            p = DefaultProgress;
        }

        return p;
    }

    public static PlayerProgress LoadFromDisk()
    {
        // With no saved key, the default's own JSON is parsed, so a first run yields default
        // progress.
        String serializedProgressString = PlayerPrefs.GetString(playerProgressTag, _defaultProgress.ToString());
        return FromString(serializedProgressString);
    }

    public byte[] ToBytes()
    {
        string progressJsonString = JsonUtility.ToJson(this);
        return System.Text.Encoding.Default.GetBytes(progressJsonString);
    }

    public override string ToString()
    {
        return JsonUtility.ToJson(this);
    }

    public void SaveToDisk()
    {
        string s = ToString();
        PlayerPrefs.SetString(PlayerProgress.playerProgressTag, s);
        PlayerPrefs.Save();
    }

    // Merge current instance of a PlayerProgress with another PlayerProgress
    // in a way that makes best use of both previous and updated progress.
    // Saves merged PlayerProgress to this instance,
    // so playerProgress from scripts referencing to this instance
    // will be updated too.
    public void Merge(PlayerProgress other)
    {
        // Coins come from whichever side has the higher TotalWorth, not the larger coin count;
        // e.g. with a character cost of 100, 50 coins and 3 characters (350) beats 200 coins and 1
        // character (300), so 50 is kept. On a tie, other's coins are used.
        int coins = this.TotalWorth() > other.TotalWorth() ? this.coins : other.coins;

        int bestScore = this.bestScore > other.bestScore ? this.bestScore : other.bestScore;

        double playTime = this.totalPlayTime > other.totalPlayTime ? this.totalPlayTime : other.totalPlayTime;


        // Builds a union of both character lists: this side's order first, then names only other
        // has.
        List<string> characters = new List<string>();
        characters.AddRange(this.characters);
        foreach (string c in other.characters)
        {
            if (!characters.Contains(c))
                characters.Add(c);
        }

        this.coins = coins;
        this.bestScore = bestScore;
        this.totalPlayTime = playTime;
        this.characters = characters.ToArray();

        // Each world keeps the further of the two last opened stages; completed stages are joined.
        for (int worldId = 0; worldId < other.lastOpenedStages.Count; worldId++)
        {
            // GetLastOpenedStage pads this list, so worlds that only other knows are added; e.g.
            // this [2] and other [1,4] become [2,4].
            if (other.lastOpenedStages[worldId] > GetLastOpenedStage(worldId))
                SetLastOpenedStage(worldId, other.lastOpenedStages[worldId]);
        }
        foreach (string stageName in other.completedStages)
            SetStageCompleted(stageName);
    }

    public int TotalWorth()
    {
        // Each owned character is valued at GameControllerSingletone.RandomCharacterCost.
        return coins + characters.Length * GameControllerSingletone.RandomCharacterCost;
    }

    public TimeSpan GetTotalTimeSpan()
    {
        return TimeSpan.FromSeconds(totalPlayTime);
    }
}

public class PlayerProgressController : MonoBehaviour
{
    /// <summary>
    /// The state stays Unknown until the first cloud load answers; OnProgressLoaded sets the other
    /// two values.
    /// </summary>
    private enum ProgressUpdateState
    {
        Unknown,
        LoadedFromCloud,
        FailedToLoad,
    }

    private static PlayerProgressController _instance = null;
    public static PlayerProgressController Instance
    {
        get
        {
            // Before Start has run this logs an error and returns null, so callers must check
            // IsInitialized first.
            if (!IsInitialized())
            {
                Debug.LogError("PlayerProgressController script wasn't initialized yet!");
                return null;
            }
            return _instance;
        }
    }

    public Text debugStatus;

    [SerializeField]
    private PlayerProgress _playerProgress;
    public PlayerProgress playerProgress
    {
        get
        {
            if (_playerProgress == null)
                Debug.LogError("PlayerProgress wasn't initialized yet!");
            return _playerProgress;
        }
    }

    private PlayServices playeServices;
    private DateTime gameStartTime;
    private ProgressUpdateState progressUpdateState;
    public SwitchingVisualsButton playServicesAuthMessage;
    public string debugStatusPrefix = "GPGS Status: ";

    public static bool IsInitialized()
    {
        return _instance != null;
    }

    // Use this for initialization
    void Start()
    {
        // A second controller disables itself and leaves the first instance in place.
        if (IsInitialized() && _instance != this)
        {
            this.enabled = false;
            Debug.LogError("Mulptiple PlayerProgressController scripts detected.");
            return;
        }

        _instance = this;

        playeServices = PlayServices.Instance;

        if (playServicesAuthMessage != null)
            playServicesAuthMessage.gameObject.SetActive(false);

        // Local progress is loaded before the cloud request, so the later merge has a base to
        // merge into.
        _playerProgress = PlayerProgress.LoadFromDisk();

        if (playeServices.CanSynchronizeData())
            playeServices.LoadProgressFromCloud(OnProgressLoaded);

        // The session start, used on destroy to add elapsed seconds to totalPlayTime.
        gameStartTime = System.DateTime.Now;
    }

    // Update is called once per frame
    void Update()
    {
        // While the state is Unknown, a load is requested on every frame in which syncing is
        // possible, so a cloud load starts even when sign-in finishes after Start.
        if (playeServices.CanSynchronizeData() && progressUpdateState == ProgressUpdateState.Unknown)
            playeServices.LoadProgressFromCloud(OnProgressLoaded);

        if (debugStatus != null)
            debugStatus.text = _playerProgress.ToString();
    }

    void OnDestroy()
    {
        // Only the active instance saves; disabled duplicates stop here.
        if (_instance != this) return;

        _instance = null;

        // This PlayerProgressController is supposed to work between different scenes,
        // however, when engine destroys it, saving to PlayerPrefs is still possible.

        double worldClock = System.DateTime.Now.Subtract(gameStartTime).TotalSeconds;
        // The session's seconds are added once per instance lifetime, when it is destroyed.
        _playerProgress.totalPlayTime += worldClock;

        // The cloud upload only follows a merged cloud load, so cloud progress that was never read
        // is not overwritten by the local copy.
        _playerProgress.SaveToDisk(); // Save everything to PlayerPrefs
        // to safely update progress in the cloud
        if (progressUpdateState == ProgressUpdateState.LoadedFromCloud)
            playeServices.SaveProgressToCloud(_playerProgress);
    }

    private void OnProgressLoaded(bool success, PlayerProgress cloudProgress)
    {
        if (success && cloudProgress != null)
        {
            // Merge changes the existing object, so scripts holding playerProgress see the merged
            // values.
            _playerProgress.Merge(cloudProgress);
            progressUpdateState = ProgressUpdateState.LoadedFromCloud;
            return;
        }

        if (success && cloudProgress == null)
            Debug.LogError("Error! PlayServices reported about successful progress load, but returned PlayerProgress object was null.");

        // Any failure, including a success with a null object, moves the state off Unknown and
        // ends the requests from Update.
        progressUpdateState = ProgressUpdateState.FailedToLoad;
    }

    public void OnPlayServicesSuccess()
    {
        if (playServicesAuthMessage != null)
        {
            playServicesAuthMessage.gameObject.SetActive(true);
            playServicesAuthMessage.SwitchVisuals(true);
            // Shows the success look for one second, then hides it.
            StartCoroutine(HidePlayServicesMessageCoroutine(1f));
        }
    }

    public void OnPlayServicesError()
    {
        if (playServicesAuthMessage != null)
        {
            playServicesAuthMessage.gameObject.SetActive(true);
            playServicesAuthMessage.SwitchVisuals(false);
            // Shows the error look for one second, then hides it.
            StartCoroutine(HidePlayServicesMessageCoroutine(1f));
        }
    }

    IEnumerator HidePlayServicesMessageCoroutine(float wait)
    {
        yield return new WaitForSeconds(wait);
        playServicesAuthMessage.gameObject.SetActive(false);
    }

    public void ResetProgress()
    {
        // Deletes every PlayerPrefs key, not only the progress key, before replacing the live
        // progress with defaults and reloading the active scene.
        PlayerPrefs.DeleteAll();
        this._playerProgress = PlayerProgress.DefaultProgress.Clone();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
