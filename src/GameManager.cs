/*
 * Holds the run settings and persistent player options. StormRunConfig is a plain set of
 * difficulty values with a preset per difficulty, and GameManager exposes the active one through
 * read-only properties, creating it lazily from the current difficulty. GameManager is a single
 * instance kept across scene loads and created before the first scene if none exists. It loads
 * volume, frame rate and unlock flags from PlayerPrefs, applies them on startup and after every
 * scene load, and saves each change. Run-flow methods move between story, free play with a preset
 * or custom config, and victory, persisting unlock flags.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Serializable so it can be shown and edited in the Inspector; its field initializers match the
/// middle preset.
/// </summary>
[Serializable]
public class StormRunConfig
{
    public int routeSteps = 34;

    public bool shadowDebuffEnabled = true;
    public float shadowFillRateMultiplier = 0.76f;

    public bool tentaclesEnabled = true;
    public bool tentacleAmbushEnabled;
    public int maxActiveTentacles = 2;
    public float tentacleSpawnRateMultiplier = 1f;
    public float tentacleHpMultiplier = 1f;
    public float tentacleSpeedMultiplier = 1f;
    public float tentacleDrainMultiplier = 0.65f;

    public bool mortarsEnabled = true;
    public int maxActiveMortars = 1;
    public float mortarSpawnRateMultiplier = 1f;
    public float mortarFireRateMultiplier = 1f;

    public float boatSpeedMultiplier = 1f;
    public float lensOverheatMultiplier = 1f;

    /// <summary>
    /// Easy switches off shadow, tentacles, mortars and lens overheat and shortens the route. Hard
    /// raises the tentacle and mortar caps and enables ambushes. Any other value gets the middle
    /// preset.
    /// </summary>
    public static StormRunConfig CreatePreset(GameDifficulty difficulty)
    {
        switch (difficulty)
        {
            case GameDifficulty.Easy:
                return new StormRunConfig
                {
                    routeSteps = 26,
                    shadowDebuffEnabled = false,
                    shadowFillRateMultiplier = 0f,
                    tentaclesEnabled = false,
                    maxActiveTentacles = 0,
                    tentacleSpawnRateMultiplier = 1f,
                    tentacleHpMultiplier = 0.85f,
                    tentacleSpeedMultiplier = 0.85f,
                    tentacleDrainMultiplier = 0f,
                    tentacleAmbushEnabled = false,
                    mortarsEnabled = false,
                    maxActiveMortars = 0,
                    mortarSpawnRateMultiplier = 1f,
                    mortarFireRateMultiplier = 1f,
                    boatSpeedMultiplier = 1.05f,
                    lensOverheatMultiplier = 0f
                };
            case GameDifficulty.Hard:
                return new StormRunConfig
                {
                    routeSteps = 38,
                    shadowDebuffEnabled = true,
                    shadowFillRateMultiplier = 1f,
                    tentaclesEnabled = true,
                    maxActiveTentacles = 4,
                    tentacleSpawnRateMultiplier = 1f,
                    tentacleHpMultiplier = 1f,
                    tentacleSpeedMultiplier = 1f,
                    tentacleDrainMultiplier = 1f,
                    tentacleAmbushEnabled = true,
                    mortarsEnabled = true,
                    maxActiveMortars = 2,
                    mortarSpawnRateMultiplier = 1f,
                    mortarFireRateMultiplier = 1f,
                    boatSpeedMultiplier = 1f,
                    lensOverheatMultiplier = 1f
                };
            default:
                return new StormRunConfig
                {
                    routeSteps = 34,
                    shadowDebuffEnabled = true,
                    shadowFillRateMultiplier = 0.76f,
                    tentaclesEnabled = true,
                    maxActiveTentacles = 2,
                    tentacleSpawnRateMultiplier = 1f,
                    tentacleHpMultiplier = 1f,
                    tentacleSpeedMultiplier = 1f,
                    tentacleDrainMultiplier = 0.65f,
                    tentacleAmbushEnabled = false,
                    mortarsEnabled = true,
                    maxActiveMortars = 1,
                    mortarSpawnRateMultiplier = 1f,
                    mortarFireRateMultiplier = 1f,
                    boatSpeedMultiplier = 1f,
                    lensOverheatMultiplier = 1f
                };
        }
    }

    public StormRunConfig Clone()
    {
        // MemberwiseClone yields an independent copy because every field is a value type.
        return (StormRunConfig)MemberwiseClone();
    }
}

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by EnsureExists or by the first instance to run Awake; later instances destroy
    /// themselves.
    /// </summary>
    public static GameManager Instance { get; private set; }

    [Header("Difficulty")]
    [SerializeField] private GameDifficulty difficulty = GameDifficulty.Medium;
    /// <summary>
    /// Null until first read through ActiveConfig, or until a difficulty or free-play method sets
    /// it.
    /// </summary>
    private StormRunConfig activeConfig;

    public GameDifficulty Difficulty => difficulty;
    public event Action<GameDifficulty> OnDifficultyChanged;
    public event Action OnSettingsChanged;

    [Header("Global Settings")]
    [Range(0f, 1f)]
    [SerializeField] private float musicVolume = 0.75f;
    [Range(0f, 1f)]
    [SerializeField] private float sfxVolume = 0.85f;
    [SerializeField] private int targetFps = 60;

    private const string PrefMusicKey = "LH_MusicVolume";
    private const string PrefSfxKey = "LH_SfxVolume";
    private const string PrefFpsKey = "LH_TargetFps";
    private const string PrefFreePlayKey = "LH_FreePlayUnlocked";
    /// <summary>
    /// Public so other code can read or clear the same PlayerPrefs key.
    /// </summary>
    public const string PrefYoungKeeperKey = "LH_YoungKeeperUnlocked";

    public float MusicVolume => musicVolume;
    public float SfxVolume => sfxVolume;
    public int TargetFps => targetFps;

    public bool IsVictory { get; private set; }
    public bool FreePlayUnlocked { get; private set; }
    /// <summary>Кнопка в меню: выполнен сценарий в любой сложности и взят сертификат маяка.</summary>
    public bool IsYoungKeeperUnlocked { get; private set; }
    public bool IsFreePlayMode { get; private set; }
    public bool IsCustomConfig { get; private set; }

    /// <summary>
    /// Lazily builds the preset for the current difficulty, so the properties below never see null.
    /// </summary>
    public StormRunConfig ActiveConfig => activeConfig ?? (activeConfig = StormRunConfig.CreatePreset(difficulty));
    public int RouteSteps => ActiveConfig.routeSteps;
    public bool ShadowDebuffEnabled => ActiveConfig.shadowDebuffEnabled;
    public bool TentaclesEnabled => ActiveConfig.tentaclesEnabled;
    public bool TentacleAmbushEnabled => ActiveConfig.tentacleAmbushEnabled;
    public bool MortarsEnabled => ActiveConfig.mortarsEnabled;
    public float ShadowFillRateMultiplier => ActiveConfig.shadowFillRateMultiplier;
    public float TentacleDrainMultiplier => ActiveConfig.tentacleDrainMultiplier;
    public int MaxActiveTentacles => ActiveConfig.maxActiveTentacles;
    public float TentacleHpMultiplier => ActiveConfig.tentacleHpMultiplier;
    public float TentacleSpeedMultiplier => ActiveConfig.tentacleSpeedMultiplier;
    public int MaxActiveMortars => ActiveConfig.maxActiveMortars;
    public float MortarSpawnRateMultiplier => ActiveConfig.mortarSpawnRateMultiplier;
    public float MortarFireRateMultiplier => ActiveConfig.mortarFireRateMultiplier;
    public float BoatSpeedMultiplier => ActiveConfig.boatSpeedMultiplier;
    public float LensOverheatMultiplier => ActiveConfig.lensOverheatMultiplier;

    public Vector2 TentacleSpawnInterval
    {
        get
        {
            // Medium waits 7–11 seconds between tentacle spawns, while every other difficulty uses
            // 4.5–8. Dividing by the rate, floored at 0.25, shortens the range as the rate grows:
            // rate 2 on Medium gives 3.5–5.5. Rates at or below 0.25 stretch it at most fourfold.
            Vector2 baseInterval = difficulty == GameDifficulty.Medium
                ? new Vector2(7.0f, 11.0f)
                : new Vector2(4.5f, 8.0f);
            float rate = Mathf.Max(0.25f, ActiveConfig.tentacleSpawnRateMultiplier);
            return baseInterval / rate;
        }
    }

    public string DifficultyDisplayName
    {
        get
        {
            // The custom label appears only for a custom config in free play. Otherwise the name
            // follows the difficulty, and any value besides Easy and Medium gets the hard name.
            if (IsCustomConfig && IsFreePlayMode) return "СВОЙ";
            return difficulty switch
            {
                GameDifficulty.Easy => "ЛЁГКИЙ",
                GameDifficulty.Medium => "СРЕДНИЙ",
                _ => "СЛОЖНЫЙ"
            };
        }
    }

    /// <summary>Created automatically at first scene load so Inspector/settings work in every test level.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void EnsureExists()
    {
        // Runs before the first scene loads. AddComponent calls Awake at once, which also assigns
        // Instance, loads settings and subscribes to scene loads.
        if (Instance != null) return;

        var existing = FindFirstObjectByType<GameManager>();
        if (existing != null)
        {
            Instance = existing;
            DontDestroyOnLoad(existing.gameObject);
            return;
        }

        var go = new GameObject("GameManager");
        Instance = go.AddComponent<GameManager>();
        DontDestroyOnLoad(go);
    }

    void Awake()
    {
        // A second manager, such as one placed in a later scene, removes itself so only the first
        // instance's state and subscription exist.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        LoadSettings();
        ApplyGlobalSettings();

        // Reapplies settings after each scene load so audio sources in the new scene get the music
        // volume rule.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        // Only the live instance subscribed, so only it unsubscribes.
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ApplyGlobalSettings();
    }

    private void LoadSettings()
    {
        musicVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(PrefMusicKey, musicVolume));
        sfxVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(PrefSfxKey, sfxVolume));
        targetFps = PlayerPrefs.GetInt(PrefFpsKey, targetFps);

        // Only 60, 120 and 240 are accepted; any other stored value falls back to 60, the same
        // rule SetTargetFps uses.
        if (targetFps != 60 && targetFps != 120 && targetFps != 240) targetFps = 60;

        // When nothing is stored, free play defaults to its current flag and the young keeper flag
        // defaults to locked.
        FreePlayUnlocked = PlayerPrefs.GetInt(PrefFreePlayKey, FreePlayUnlocked ? 1 : 0) == 1;
        IsYoungKeeperUnlocked = PlayerPrefs.GetInt(PrefYoungKeeperKey, 0) == 1;
    }

    /// <summary>
    /// Each setter clamps or validates, saves to PlayerPrefs immediately, reapplies the settings,
    /// then notifies listeners.
    /// </summary>
    public void SetMusicVolume(float value)
    {
        musicVolume = Mathf.Clamp01(value);
        PlayerPrefs.SetFloat(PrefMusicKey, musicVolume);
        PlayerPrefs.Save();
        ApplyGlobalSettings();
        OnSettingsChanged?.Invoke();
    }

    public void SetSfxVolume(float value)
    {
        sfxVolume = Mathf.Clamp01(value);
        PlayerPrefs.SetFloat(PrefSfxKey, sfxVolume);
        PlayerPrefs.Save();
        ApplyGlobalSettings();
        OnSettingsChanged?.Invoke();
    }

    public void SetTargetFps(int fps)
    {
        if (fps != 60 && fps != 120 && fps != 240) fps = 60;
        targetFps = fps;
        PlayerPrefs.SetInt(PrefFpsKey, targetFps);
        PlayerPrefs.Save();
        ApplyGlobalSettings();
        OnSettingsChanged?.Invoke();
    }

    public void ApplyGlobalSettings()
    {
        // Turning off vSync lets targetFrameRate take effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = targetFps;
        // The listener volume scales all audio, so it acts as the sfx volume.
        AudioListener.volume = sfxVolume;

        // Includes inactive objects so that sources enabled later already carry the right volume.
        var allSources = FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var src in allSources)
        {
            if (src == null) continue;
            // Skip the background music player entirely (it controls its own volume)
            if (src.GetComponentInParent<GameMusicPlayer>() != null) continue;

            // Looping sources and any object whose name contains "music" count as music. With
            // music 0.75 and sfx 0.85 a source gets 0.882, which the listener scales back to 0.75.
            // When music exceeds sfx, the clamp to 1 caps music at the sfx level, and sfx near 0
            // silences these sources.
            if (src.loop || src.gameObject.name.IndexOf("music", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Scale looping sources so music volume is relative to the listener (sfx) volume
                src.volume = Mathf.Clamp01(sfxVolume > 0.001f ? (musicVolume / sfxVolume) : 0f);
            }
        }
    }

    public void SetDifficulty(GameDifficulty newDifficulty)
    {
        difficulty = newDifficulty;
        IsCustomConfig = false;
        // Picking a difficulty discards any custom config.
        activeConfig = StormRunConfig.CreatePreset(newDifficulty);
        OnDifficultyChanged?.Invoke(difficulty);
    }

    public void ApplyCustomConfig(StormRunConfig config)
    {
        if (config == null) return;
        // Clones so that later edits to the caller's object do not change the running config.
        // Difficulty itself is unchanged, and listeners receive the same value.
        activeConfig = config.Clone();
        IsCustomConfig = true;
        OnDifficultyChanged?.Invoke(difficulty);
    }

    public void CycleDifficulty()
    {
        // Steps through the first three enum values by their integer, wrapping back to 0.
        int next = ((int)difficulty + 1) % 3;
        SetDifficulty((GameDifficulty)next);
    }

    public void CompleteRun()
    {
        // Persists both unlocks immediately; IsVictory is kept only in memory and lasts until
        // reset.
        IsVictory = true;
        FreePlayUnlocked = true;
        IsYoungKeeperUnlocked = true;
        PlayerPrefs.SetInt(PrefFreePlayKey, 1);
        PlayerPrefs.SetInt(PrefYoungKeeperKey, 1);
        PlayerPrefs.Save();
    }

    public void EnterFreePlay()
    {
        IsVictory = false;
        // Free play keeps an existing config, including a custom one applied beforehand, and only
        // builds a preset when none exists.
        FreePlayUnlocked = true;
        IsFreePlayMode = true;
        if (activeConfig == null) activeConfig = StormRunConfig.CreatePreset(difficulty);
    }

    public void ExitFreePlay()
    {
        IsVictory = false;
        IsFreePlayMode = false;
        IsCustomConfig = false;
        // Leaves free play with the preset for the current difficulty, dropping any custom config.
        activeConfig = StormRunConfig.CreatePreset(difficulty);
    }

    /// <summary>Confirm in popup: new story start, lose YOUNG KEEPER.</summary>
    public void StartNewStoryRun()
    {
        // Starts from a fresh preset via ExitFreePlay, then relocks and saves the young keeper
        // flag; the free play unlock stays.
        ExitFreePlay();
        IsYoungKeeperUnlocked = false;
        PlayerPrefs.SetInt(PrefYoungKeeperKey, 0);
        PlayerPrefs.Save();
    }

    public void ResetRunState()
    {
        // Only clears the victory flag. BoatShadowExposure calls it before reloading the scene so
        // the reloaded run is not stopped by a leftover victory.
        IsVictory = false;
    }
}
