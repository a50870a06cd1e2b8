using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is global state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game as play does — play's scene registry, a fresh engine, PlayerPrefs in a temporary
/// file — and drives it with play's typed commands.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string prefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");

    /// <summary>Starts the engine afresh at the scene (the first one by default) and runs its first frame.</summary>
    protected void Boot(string scene = null)
    {
        EngineHost.Reset(prefsPath);
        Scenes.Register();
        EngineHost.Boot(typeof(GameManager).Assembly, scene);
        EngineHost.Frame();
    }

    /// <summary>Play's commands, one a line.</summary>
    protected static void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Command(command);
        }
    }

    /// <summary>The texts a player sees now.</summary>
    protected static string[] Screen()
    {
        return EngineHost.All<Text>().Where(Program.Visible).Select(t => t.text).ToArray();
    }

    protected static bool Shows(string fragment)
    {
        return Screen().Any(t => t.Contains(fragment));
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);
    }

    protected static string ActiveScene
    {
        get { return SceneManager.GetActiveScene().name; }
    }

    public void Dispose()
    {
        EngineHost.Reset(null);
        File.Delete(prefsPath);
    }
}
