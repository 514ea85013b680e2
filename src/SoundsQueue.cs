/*
 * Plays clips through one AudioSource, one at a time. Clips that arrive while the source is busy
 * go into a fixed-size ring buffer. Update starts the next queued clip whenever the source falls
 * idle, and each queued clip plays a step higher in pitch. The instance becomes available once
 * Start has run. Mute state is saved in PlayerPrefs.
 */
using UnityEngine;

public class SoundsQueue : MonoBehaviour
{
    [SerializeField] private AudioSource source = null;
    [SerializeField] private int queueMaxLength = 1;
    [SerializeField] private float pitchShift = 0.1f;
    [SerializeField] private AudioListener listener = null;

    private float originalPitch;
    /// <summary>
    /// A ring buffer: the head is the next clip to play, the tail is the next free slot, and the
    /// length is the number of queued clips.
    /// </summary>
    private AudioClip[] queue;
    private int queueHead;
    private int queueTail;
    private int queueLength;

    private static SoundsQueue _instance;

    private static readonly string PlayerPrefs_SoundEnabled = "SoundEnabled";

    public static SoundsQueue Instance
    {
        get
        {
            if (_instance == null)
            {
                Debug.LogError("SoundsQueue was not initialized. Check if there is a SoundsQueue on your scene.");
            }

            return _instance;
        }
    }

    private void Start()
    {
        if (source == null)
        {
            Debug.LogError("Audio source wasn't initialized properly!");
        }

        source.playOnAwake = false;
        source.loop = false;
        source.volume *= GameControllerSingletone.VolumeMultiplier;
        originalPitch = source.pitch;
        // A maximum length of zero means no queue at all. Clips that arrive while the source is
        // busy are then dropped unless prioritized.
        queue = new AudioClip[queueMaxLength];
        _instance = this;
        // A missing key reads as 1, meaning sound is on. Mute then writes the key back either way.
        Mute(PlayerPrefs.GetInt(PlayerPrefs_SoundEnabled, 1) == 0);
    }

    private void Update()
    {
        if (!source.isPlaying)
        {
            PlayNext();
        }
    }

    public void Play(AudioClip clip, bool prioritize = false)
    {
        // Playing straight from idle resets the pitch, so the upward shift only builds up across a
        // chain of queued clips.
        if (!source.isPlaying && queueLength <= 0)
        {
            source.pitch = originalPitch;
            source.clip = clip;
            source.Play();
        }
        else
        {
            if (prioritize && queueMaxLength == 0)
            {
                source.Stop();
                source.pitch = originalPitch;
                source.clip = clip;
                source.Play();
            }
            else
            {
                // Emptying the queue means the prioritized clip waits only for the sound already
                // playing, which is not stopped.
                if (prioritize)
                {
                    queueHead = queueTail = queueLength = 0;
                }

                if (queueLength < queueMaxLength)
                {
                    queue[queueTail] = clip;
                    queueTail = (queueTail + 1) % queueMaxLength;
                    ++queueLength;
                }
                else if (queueMaxLength != 0)
                {
                    // When the queue is full, the newest queued clip is replaced. With a maximum
                    // of 3 and the tail at 0, the slot replaced is (0 + 3 - 1) % 3 = 2.
                    int lastAt = (queueTail + queueMaxLength - 1) % queueMaxLength;

                    queue[lastAt] = clip;
                }
            }
        }
    }

    public void StopCurrentlyPlaying()
    {
        if (source.isPlaying)
        {
            source.Stop();
        }
        else if (queueLength > 0)
        {
            // With nothing playing, stopping skips the clip at the head of the queue instead.
            queueHead = ++queueHead % queueMaxLength;
            --queueLength;
        }

        // Starts the next queued clip at once rather than waiting for Update.
        PlayNext();
    }

    public void StopAll()
    {
        source.Stop();
        queueHead = queueTail = queueLength = 0;
    }

    private void PlayNext()
    {
        if (queueLength <= 0)
        {
            return;
        }

        // Pitch rises by pitchShift for each queued clip: with an original pitch of 1 and a shift
        // of 0.1, a chain plays at 1.0, 1.1, 1.2 and 1.3.
        source.pitch += pitchShift;
        source.clip = queue[queueHead];
        source.Play();

        queueHead = (queueHead + 1) % queueMaxLength;
        --queueLength;
    }

    #region Audio listener

    public void Mute(bool state)
    {
        // AudioListener.pause pauses all audio in the game, not only this source.
        AudioListener.pause = state;
        PlayerPrefs.SetInt(PlayerPrefs_SoundEnabled, state ? 0 : 1);
    }

    public bool IsMuted()
    {
        return AudioListener.pause;
    }

    #endregion Audio listener

}
