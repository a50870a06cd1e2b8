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
        Assert.DoesNotContain(manager.gameObject, UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects());

        manager.SetTargetFps(120);
        UnityEngine.SceneManagement.SceneManager.LoadScene("KeeperLevel");
        EngineHost.Frame();
        Assert.Equal("KeeperLevel", ActiveScene);
        Assert.Same(manager, GameManager.Instance);

        Boot("KeeperLevel");
        Assert.NotSame(manager, GameManager.Instance);
        Assert.Equal(120, GameManager.Instance.TargetFps);
        Assert.Equal(120, Application.targetFrameRate);

        GameManager.Instance.SetTargetFps(75);
        Assert.Equal(60, GameManager.Instance.TargetFps);
    }
}
