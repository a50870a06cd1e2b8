// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener (keep their values and play time; no sound). Written from how the game's scripts call it.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A silent clip of the given length; play makes its placeholder clips with this.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        // In unscaled time: audio ignores timeScale.
        private float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        /// <summary>True from Play until Stop, or, for a clip that does not loop, until its length has passed.</summary>
        public bool isPlaying => playing && clip != null && (loop || Elapsed < clip.length);

        private float Elapsed => Time.unscaledTime - startedAt;

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
        }

        /// <summary>A one-shot plays beside the main clip and changes none of the source's state.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        internal static void ResetState()
        {
            volume = 1f;
        }
    }
}
