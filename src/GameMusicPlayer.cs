using UnityEngine;

/// <summary>
/// Background music. Each scene's player loops that scene's track, the one on its AudioSource, at
/// the GameManager's music volume. The storm door and the prologue's storm stage crossfade it to
/// the dark open-sea track, and the mirror ducks it while the player looks into it.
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
        Instance = this;

        current = GetComponent<AudioSource>();
        current.loop = true;

        // GameManager exists before the first scene loads.
        GameManager.Instance.OnSettingsChanged += ApplyVolumes;

        ApplyVolumes();
        current.Play();
    }

    private void OnDestroy()
    {
        // On quit the GameManager may be gone first.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnSettingsChanged -= ApplyVolumes;
        }
        // The next scene's player may have taken over already.
        if (Instance == this) Instance = null;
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
        if (current.clip == openSeaDarkClip) return;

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
        if (previous == null) return 1f;
        return Mathf.Clamp01((Time.unscaledTime - fadeStartTime) / fadeSeconds);
    }

    private void ApplyVolumes()
    {
        // As GameManager sets the looping sources: music / sfx, which the listener's sfx volume
        // brings back to the music volume.
        GameManager settings = GameManager.Instance;
        float level = settings.SfxVolume > 0.001f ? Mathf.Clamp01(settings.MusicVolume / settings.SfxVolume) : 0f;
        if (ducked) level *= duckVolume;

        float t = FadeProgress();
        current.volume = level * t;
        if (previous != null)
        {
            previous.volume = level * (1f - t);
        }
    }
}
