/*
 * Checks GameManager, the object that outlives scene loads and carries the player's settings and
 * run state: volumes and frame rate, clamped and stored in PlayerPrefs; difficulty presets and
 * custom StormRunConfig copies; and the victory, free-play and young-keeper flags. Every test
 * starts with Boot. A second Boot within a test yields a new GameManager that must rebuild itself
 * from PlayerPrefs, which is how the tests tell saved values from ones held only in memory. The
 * presets' route lengths used throughout are Easy 26, Medium 34 and Hard 38 steps.
 */
using System.Text.Json;
using UnityEngine;
using Xunit;

public class GameManagerTests : GameTest
{
    [Fact]
    public void ManagerExistsBeforeTheFirstSceneSurvivesLoadsAndKeepsItsSettings()
    {
        Boot("StormSplitLevel");
        GameManager manager = GameManager.Instance;
        Assert.NotNull(manager);
        // The manager's object is not a root of the active scene, so unloading that scene does not
        // take it along.
        Assert.DoesNotContain(manager.gameObject, UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects());

        manager.SetTargetFps(120);
        UnityEngine.SceneManagement.SceneManager.LoadScene("KeeperLevel");
        // Unity finishes LoadScene on the next frame, and EngineHost.Frame is called to reach it
        // before the active scene is checked.
        EngineHost.Frame();
        Assert.Equal("KeeperLevel", ActiveScene);
        Assert.Same(manager, GameManager.Instance);

        // A fresh Boot replaces the manager; 120 must come back from PlayerPrefs and reach
        // Application.targetFrameRate.
        Boot("KeeperLevel");
        Assert.NotSame(manager, GameManager.Instance);
        Assert.Equal(120, GameManager.Instance.TargetFps);
        Assert.Equal(120, Application.targetFrameRate);
    }

    [Fact]
    public void VolumesAreClampedToZeroOneSavedAndClampedAgainOnLoad()
    {
        Boot("KeeperLevel");
        GameManager gm = GameManager.Instance;
        var ambience = new GameObject("Ambience").AddComponent<AudioSource>();
        ambience.loop = true;

        // With sfx 0.5 on the listener and music 0.25, the looping source gets 0.25 / 0.5 = 0.5
        // and is heard at 0.5 × 0.5 = 0.25.
        gm.SetSfxVolume(0.5f);
        gm.SetMusicVolume(0.25f);
        // A looping source is music: its volume is music over sfx, as the listener scales it by sfx.
        Assert.Equal(0.5f, ambience.volume, 3);

        // 1.7 clamps to 1 and -0.3 to 0; the listener and the music source both end at 0.
        gm.SetMusicVolume(1.7f);
        gm.SetSfxVolume(-0.3f);
        Assert.Equal(1f, gm.MusicVolume);
        Assert.Equal(0f, gm.SfxVolume);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0f, ambience.volume);

        // Out-of-range values stored by hand come back clamped.
        PlayerPrefs.SetFloat("LH_SfxVolume", 3f);
        PlayerPrefs.Save();
        // MusicVolume was saved as 1 by the clamped setter above, and the hand-stored sfx of 3
        // must load as 1.
        Boot("KeeperLevel");
        Assert.Equal(1f, GameManager.Instance.MusicVolume);
        Assert.Equal(1f, GameManager.Instance.SfxVolume);
    }

    [Fact]
    public void TargetFpsAcceptsOnly60Or120Or240AndFallsBackTo60()
    {
        Boot("KeeperLevel");
        GameManager gm = GameManager.Instance;
        gm.SetTargetFps(240);
        Assert.Equal(240, gm.TargetFps);
        Assert.Equal(240, Application.targetFrameRate);
        Assert.Equal(240, PlayerPrefs.GetInt("LH_TargetFps"));
        // Unity ignores the target while vsync is on.
        Assert.Equal(0, QualitySettings.vSyncCount);

        // 144 is not one of the three accepted rates, so it becomes 60 rather than the nearest of
        // them.
        gm.SetTargetFps(144);
        Assert.Equal(60, gm.TargetFps);

        // The same fallback holds on load, and the loaded 60 is applied to
        // Application.targetFrameRate.
        PlayerPrefs.SetInt("LH_TargetFps", 144);
        PlayerPrefs.Save();
        Boot("KeeperLevel");
        Assert.Equal(60, GameManager.Instance.TargetFps);
        Assert.Equal(60, Application.targetFrameRate);
    }

    [Fact]
    public void SetDifficultyTakesThePresetAndCycleDifficultyWraps()
    {
        Boot("KeeperLevel");
        GameManager gm = GameManager.Instance;
        GameDifficulty? announced = null;
        gm.OnDifficultyChanged += d => announced = d;

        // A custom config is set first so that SetDifficulty can be seen dropping it for the Hard
        // preset's 38 steps.
        gm.ApplyCustomConfig(new StormRunConfig { routeSteps = 12 });
        gm.SetDifficulty(GameDifficulty.Hard);
        Assert.Equal(GameDifficulty.Hard, announced);
        Assert.False(gm.IsCustomConfig);
        Assert.Equal(38, gm.RouteSteps);
        Assert.Equal("СЛОЖНЫЙ", gm.DifficultyDisplayName);

        // From Hard, the last preset, cycling wraps to Easy and raises OnDifficultyChanged; the
        // next cycle gives Medium.
        gm.CycleDifficulty();
        Assert.Equal(GameDifficulty.Easy, gm.Difficulty);
        Assert.Equal(GameDifficulty.Easy, announced);
        Assert.Equal(26, gm.RouteSteps);
        Assert.Equal("ЛЁГКИЙ", gm.DifficultyDisplayName);
        gm.CycleDifficulty();
        Assert.Equal(GameDifficulty.Medium, gm.Difficulty);
        Assert.Equal("СРЕДНИЙ", gm.DifficultyDisplayName);
    }

    [Fact]
    public void ApplyCustomConfigKeepsACopyAndTheDifficulty()
    {
        Boot("KeeperLevel");
        GameManager gm = GameManager.Instance;
        gm.SetDifficulty(GameDifficulty.Hard);
        GameDifficulty? announced = null;
        gm.OnDifficultyChanged += d => announced = d;

        // A null config changes nothing: no event fires, and IsCustomConfig stays false.
        gm.ApplyCustomConfig(null);
        Assert.Null(announced);
        Assert.False(gm.IsCustomConfig);

        var custom = new StormRunConfig { routeSteps = 20, mortarsEnabled = false };
        gm.ApplyCustomConfig(custom);
        // Editing the caller's object after the call leaves RouteSteps at 20, so the manager keeps
        // its own copy.
        custom.routeSteps = 50;
        Assert.Equal(20, gm.RouteSteps);
        Assert.False(gm.MortarsEnabled);
        Assert.True(gm.IsCustomConfig);
        // The event fires with the unchanged difficulty, which a custom config keeps.
        Assert.Equal(GameDifficulty.Hard, announced);
        Assert.Equal(GameDifficulty.Hard, gm.Difficulty);
        // The custom label is for free play only.
        Assert.Equal("СЛОЖНЫЙ", gm.DifficultyDisplayName);
        gm.EnterFreePlay();
        Assert.Equal("СВОЙ", gm.DifficultyDisplayName);
    }

    [Fact]
    public void CompleteRunUnlocksAndSavesAndResetRunStateClearsOnlyTheVictory()
    {
        Boot("KeeperLevel");
        GameManager gm = GameManager.Instance;
        Assert.False(gm.FreePlayUnlocked);
        Assert.False(gm.IsYoungKeeperUnlocked);

        gm.CompleteRun();
        Assert.True(gm.IsVictory);
        Assert.True(gm.FreePlayUnlocked);
        Assert.True(gm.IsYoungKeeperUnlocked);
        gm.ResetRunState();
        Assert.False(gm.IsVictory);
        Assert.True(gm.FreePlayUnlocked);
        Assert.True(gm.IsYoungKeeperUnlocked);

        gm.CompleteRun();
        // The unlocks are on disk; the victory is not.
        Boot("KeeperLevel");
        Assert.True(GameManager.Instance.FreePlayUnlocked);
        Assert.True(GameManager.Instance.IsYoungKeeperUnlocked);
        Assert.False(GameManager.Instance.IsVictory);
    }

    [Fact]
    public void FreePlayKeepsACustomConfigAndLeavingItRestoresThePreset()
    {
        Boot("KeeperLevel");
        GameManager gm = GameManager.Instance;
        gm.SetDifficulty(GameDifficulty.Easy);
        gm.CompleteRun();
        // Easy is chosen so that leaving free play can be seen restoring its 26 steps rather than
        // Medium's 34.
        gm.ApplyCustomConfig(new StormRunConfig { routeSteps = 20 });

        gm.EnterFreePlay();
        Assert.True(gm.IsFreePlayMode);
        // Entering free play clears the victory left by CompleteRun but keeps the custom config.
        Assert.False(gm.IsVictory);
        Assert.True(gm.IsCustomConfig);
        Assert.Equal(20, gm.RouteSteps);

        // A run won inside free play sets the victory again; ExitFreePlay clears it and the custom
        // config, while FreePlayUnlocked stays set.
        gm.CompleteRun();
        gm.ExitFreePlay();
        Assert.False(gm.IsFreePlayMode);
        Assert.False(gm.IsVictory);
        Assert.False(gm.IsCustomConfig);
        Assert.Equal(26, gm.RouteSteps);
        Assert.True(gm.FreePlayUnlocked);
    }

    [Fact]
    public void StartNewStoryRunLeavesFreePlayAndRevokesOnlyTheYoungKeeper()
    {
        Boot("KeeperLevel");
        GameManager gm = GameManager.Instance;
        gm.CompleteRun();
        gm.EnterFreePlay();
        gm.ApplyCustomConfig(new StormRunConfig { routeSteps = 20 });

        // From free play with a custom config, a new story run leaves both; 34 is the Medium
        // preset's length.
        gm.StartNewStoryRun();
        Assert.False(gm.IsFreePlayMode);
        Assert.False(gm.IsCustomConfig);
        Assert.Equal(34, gm.RouteSteps);
        Assert.False(gm.IsYoungKeeperUnlocked);

        // The young-keeper unlock is saved as revoked, while the free-play unlock survives the
        // reboot.
        Boot("KeeperLevel");
        Assert.False(GameManager.Instance.IsYoungKeeperUnlocked);
        Assert.True(GameManager.Instance.FreePlayUnlocked);
    }

    /// <summary>
    /// System.Text.Json skips public fields unless IncludeFields is set, and StormRunConfig's
    /// settings such as routeSteps are fields, so the helper below serialises all of them.
    /// </summary>
    [Fact]
    public void MediumPresetIsTheFieldDefaultsAndACloneSharesNothing()
    {
        // Fields compared all at once, as JSON.
        static string Json(StormRunConfig c) => JsonSerializer.Serialize(c, new JsonSerializerOptions { IncludeFields = true });

        // Medium takes the default branch, which repeats the field defaults.
        Assert.Equal(Json(new StormRunConfig()), Json(StormRunConfig.CreatePreset(GameDifficulty.Medium)));

        StormRunConfig hard = StormRunConfig.CreatePreset(GameDifficulty.Hard);
        StormRunConfig copy = hard.Clone();
        Assert.Equal(Json(hard), Json(copy));
        // Editing the clone leaves Hard's 38 steps in place.
        copy.routeSteps = 12;
        Assert.Equal(38, hard.routeSteps);
    }
}
