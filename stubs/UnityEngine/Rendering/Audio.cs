// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener (keep their values and play time; no sound). Written from how the game's scripts call it.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A silent clip of the given length; play makes its placeholder clips with this.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        // Play position (seconds) at startedAt, which is in unscaled time: audio ignores timeScale.
        private float offset;
        private float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool mute { get; set; }

        /// <summary>True from Play until Stop, or, for a clip that does not loop, until its length has passed.</summary>
        public bool isPlaying => playing && !paused && clip != null && (loop || Elapsed < clip.length);

        public float time
        {
            get
            {
                if (!playing || clip == null) return 0f;
                float t = paused ? offset : Elapsed;
                if (clip.length <= 0f) return 0f;
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                offset = value;
                startedAt = Time.unscaledTime;
            }
        }

        private float Elapsed => offset + (Time.unscaledTime - startedAt) * Mathf.Abs(pitch);

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            paused = false;
            offset = 0f;
            startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            offset = 0f;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            offset = Elapsed;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startedAt = Time.unscaledTime;
        }

        /// <summary>A one-shot plays beside the main clip and changes none of the source's state.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        internal static void ResetState()
        {
            volume = 1f;
            pause = false;
        }
    }
}
