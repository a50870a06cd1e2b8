using UnityEngine;

/// <summary>
/// Background music. One player lives across scene loads and loops the track of its AudioSource
/// at the GameManager's music volume. The storm door and the prologue's storm stage crossfade it
/// to the dark open-sea track, and the mirror ducks it while the player looks into it.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public class GameMusicPlayer : MonoBehaviour
{
    public static GameMusicPlayer Instance { get; private set; }

    [Header("Tracks")]
    [Tooltip("Тёмная тема открытого моря: на неё плеер переходит у штормовой двери и в шторм пролога.")]
    public AudioClip openSeaDarkClip;

    private AudioSource current;
    // The track being faded out; null while no crossfade runs.
    private AudioSource previous;
    private float fadeStartTime;
    private float fadeSeconds;
    private bool ducked;
    private float duckVolume = 1f;

    private void Awake()
    {
        // The first player wins, as with GameManager. Every scene carries one, so the copy in the
        // next scene must go, or the music would restart from the top on each load.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        current = GetComponent<AudioSource>();
        current.loop = true;

        // GameManager exists before the first scene loads, so the volume slider reaches the music
        // from the start.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnSettingsChanged += ApplyVolumes;
        }

        ApplyVolumes();
        if (current.clip != null && !current.isPlaying)
        {
            current.Play();
        }
    }

    private void OnDestroy()
    {
        // A destroyed duplicate never subscribed and must not clear the live player.
        if (Instance != this) return;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnSettingsChanged -= ApplyVolumes;
        }

        Instance = null;
    }

    private void Update()
    {
        if (previous == null) return;

        ApplyVolumes();
        if (FadeProgress() >= 1f)
        {
            // The old track is silent by now; its source is removed so only the new one plays.
            Destroy(previous);
            previous = null;
        }
    }

    /// <summary>
    /// Fades from the current track to the dark open-sea track over the given seconds.
    /// </summary>
    public void CrossfadeToOpenSeaDark(float seconds)
    {
        // A second call while on the dark track (or fading to it) would restart it from silence.
        if (openSeaDarkClip == null || current.clip == openSeaDarkClip) return;

        // A fade already running is cut short: its old track stops where it is.
        if (previous != null)
        {
            Destroy(previous);
        }

        var next = gameObject.AddComponent<AudioSource>();
        next.playOnAwake = false;
        next.loop = true;
        next.clip = openSeaDarkClip;
        next.volume = 0f;
        next.Play();

        previous = current;
        current = next;
        // Unscaled time, so the fade also runs while a pause or an interlude holds the game.
        fadeStartTime = Time.unscaledTime;
        fadeSeconds = seconds;
        ApplyVolumes();
    }

    /// <summary>
    /// While on, the music plays at the given fraction of its volume; off restores it.
    /// </summary>
    public void SetDucking(bool on, float volume = 0.3f)
    {
        ducked = on;
        duckVolume = Mathf.Clamp01(volume);
        ApplyVolumes();
    }

    private float FadeProgress()
    {
        if (previous == null || fadeSeconds <= 0f) return 1f;
        return Mathf.Clamp01((Time.unscaledTime - fadeStartTime) / fadeSeconds);
    }

    private void ApplyVolumes()
    {
        // Without a GameManager the music plays at full volume.
        float level = GameManager.Instance != null ? GameManager.Instance.MusicVolume : 1f;
        if (ducked) level *= duckVolume;

        float t = FadeProgress();
        current.volume = level * t;
        if (previous != null)
        {
            previous.volume = level * (1f - t);
        }
    }
}
