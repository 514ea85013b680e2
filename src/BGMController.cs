/*
 * Plays background music through one AudioSource and stores a music on/off choice in PlayerPrefs.
 * Beside it sits a small struct that pairs a generator stage with a speed stage. Each Play method
 * stops the current clip before swapping it, and only the main track loops. The continue track can
 * hand over to the main track when it ends, which Update detects by polling.
 */
using UnityEngine;

public struct GeneratorState
{
    public int stage;
    public int speedStage;
    
    public GeneratorState(int _stage, int _speedStage)
    {
        stage = _stage;
        speedStage = _speedStage;
    }
}

public class BGMController : MonoBehaviour
{
    static readonly string PlayerPrefs_MusicEnabled = "MusicEnabled";
    
    [SerializeField] AudioSource source;

    public AudioClip mainBGM;
    public AudioClip losingBGM;
    public AudioClip winningBGM;
    public AudioClip continueBGM;

    void Start()
    {
        source.volume *= GameControllerSingletone.VolumeMultiplier;
        // A stored 1 means music on, and 1 is also the default when the key is missing, so only an
        // explicit 0 starts muted.
        Mute(PlayerPrefs.GetInt(PlayerPrefs_MusicEnabled, 1) == 0);
    }

    /// <summary>
    /// This flag is set by PlayContinueBGM and cleared only here in Update or by a later
    /// PlayContinueBGM(false). Any clip that stops while it is set therefore hands over to the main
    /// track.
    /// </summary>
    bool playMainBGMAtTheEndOfCurrentClip = false;
    void Update()
    {
        if (playMainBGMAtTheEndOfCurrentClip && !source.isPlaying)
        {
            playMainBGMAtTheEndOfCurrentClip = false;
            PlayMainBGM();
        }
    }

    public void PlayMainBGM()
    {
        if (source.isPlaying)
        {
            source.Stop();
        }
        source.clip = mainBGM;
        source.loop = true;
        source.Play();
    }

    public void PlayLosingBGM()
    {
        if (source.isPlaying)
        {
            source.Stop();
        }
        source.clip = losingBGM;
        source.loop = false;
        source.Play();
    }
    
    public void PlayWinningBGM()
    {
        if (source.isPlaying)
        {
            source.Stop();
        }
        source.clip = winningBGM;
        source.loop = false;
        source.Play();
    }

    public void PlayContinueBGM(bool loopMainAtTheEnd)
    {
        if (source.isPlaying)
        {
            source.Stop();
        }
        source.clip = continueBGM;
        source.loop = false;
        source.Play();

        playMainBGMAtTheEndOfCurrentClip = loopMainAtTheEnd;
    }

    public void Mute(bool state)
    {
        source.mute = state;
        PlayerPrefs.SetInt(PlayerPrefs_MusicEnabled, state ? 0 : 1);
    }

    public bool IsMuted()
    {
        return source.mute;
    }
}
