// Stand-in for UnityEngine's audio types (Unity can't run here; no sound is made): blank AudioClips with a
// length, an AudioSource that plays for its clip's length scaled by |pitch| (loop keeps it playing) on the
// game clock (PlayClipAtPoint plays on a temporary object), and AudioListener.pause, which holds every
// source's playback position while it is set.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        // A blank clip: lengthSamples per channel at frequency Hz.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (frequency <= 0 || channels <= 0 || lengthSamples < 0)
            {
                throw new System.ArgumentException("AudioClip.Create: invalid lengthSamples, channels or frequency.");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.length = (float)lengthSamples / frequency;
            return clip;
        }

        // Seconds.
        public float length { get; private set; }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Mute;

        // Playback state is not copied by Instantiate: a clone starts stopped.
        [System.NonSerialized] private bool playing;
        // Clip seconds played before segmentStart, and the audio clock when the current segment began.
        [System.NonSerialized] private float playedBefore;
        [System.NonSerialized] private float segmentStart;

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                // Changing the clip stops what was playing.
                if (!ReferenceEquals(value, m_Clip))
                {
                    playing = false;
                }
                m_Clip = value;
            }
        }

        // Only the flag is kept: nothing plays by itself.
        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set
            {
                if (playing && value != m_Loop)
                {
                    float position = Position();
                    if (m_Loop && m_Clip != null && m_Clip.length > 0f)
                    {
                        // Leaving a loop: carry on from the same point within the clip.
                        position %= m_Clip.length;
                    }
                    else if (!IsRunning(position))
                    {
                        playing = false;
                    }
                    playedBefore = position;
                    segmentStart = AudioListener.clock;
                }
                m_Loop = value;
            }
        }

        // 0..1, as in Unity.
        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        // -3..3, as in Unity; the clip plays |pitch| times as fast.
        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                if (playing)
                {
                    playedBefore = Position();
                    segmentStart = AudioListener.clock;
                }
                m_Pitch = Mathf.Clamp(value, -3f, 3f);
            }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        // Played, not stopped, enabled on an active object, and still within the clip (or looping).
        public bool isPlaying
        {
            get { return playing && isActiveAndEnabled && IsRunning(Position()); }
        }

        // Starts the clip from its beginning now; a disabled source does not play, as in Unity.
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = true;
            playedBefore = 0f;
            segmentStart = AudioListener.clock;
        }

        public void Stop()
        {
            playing = false;
        }

        // Plays the clip from a new object at position, which is destroyed once the clip has played.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length);
        }

        private float Position()
        {
            return playedBefore + (AudioListener.clock - segmentStart) * System.Math.Abs(m_Pitch);
        }

        private bool IsRunning(float position)
        {
            return m_Clip != null && (m_Loop || position < m_Clip.length);
        }
    }

    public class AudioListener : Behaviour
    {
        private static bool paused;
        private static float pausedTotal;
        private static float pausedAt;

        static AudioListener()
        {
            EngineHost.Resetting += () =>
            {
                paused = false;
                pausedTotal = 0f;
                pausedAt = 0f;
            };
        }

        // While paused, sources keep playing (isPlaying stays true) but their position does not move.
        public static bool pause
        {
            get { return paused; }
            set
            {
                if (value == paused)
                {
                    return;
                }
                if (value)
                {
                    pausedAt = Time.time;
                }
                else
                {
                    pausedTotal += Time.time - pausedAt;
                }
                paused = value;
            }
        }

        // The audio clock: Time.time less the time spent paused.
        internal static float clock
        {
            get { return Time.time - pausedTotal - (paused ? Time.time - pausedAt : 0f); }
        }
    }
}
