/*
 * Drives the storm level's menus with scripted input steps (clicks, key presses, hovers, slider
 * moves, mouse moves and waits), then checks the visible text and the state of GameManager,
 * SeaMapGenerator and the menu objects. A story run goes briefing, difficulty choice, start. Free
 * play is reached from the end screen or through OpenFreePlay; both enter the mode on GameManager
 * and load the level again. The free-play menu spreads its settings over two pages, and its start
 * button hands GameManager either a preset or a custom config.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The storm level's start menu (briefing, story difficulty, free play) and its HUD and end screen.
/// </summary>
public class StormMenuTests : GameTest
{
    [Fact]
    public void BriefingThenStoryDifficultyThenStartRunsTheCourseOfThatDifficulty()
    {
        Boot("StormSplitLevel");
        Assert.True(Shows("ОК"));
        Assert.False(Shows("Начать дежурство"));
        // Until a run starts, the game is held at timeScale 0; starting sets it back to 1.
        Assert.Equal(0f, Time.timeScale);

        // Picking Easy only rewrites the description with its 26 nodes; the run waits for the
        // start button.
        Play("click ОК", "click Лёгкий");
        Assert.False(Shows("ОК"));
        Assert.True(Shows("спокойный маршрут (26 узлов)"));

        Play("click Начать дежурство");
        GameManager gm = GameManager.Instance;
        var map = Find<SeaMapGenerator>();
        Assert.Equal(GameDifficulty.Easy, gm.Difficulty);
        // Easy turns tentacles off. Below, 26 steps leave 25 gaps of 16 m, so the goal lies 400 m
        // beyond the start along z.
        Assert.False(gm.TentaclesEnabled);
        // Easy's course has 26 steps of 16 m, the boat starting at its first one.
        Assert.Equal(25f * 16f, map.GoalPosition.z - map.StartPosition.z, 2);
        // Only x and z are compared, so the boat's height on the water does not count; 1 m of
        // distance is allowed.
        Vector3 boat = Find<BoatMovement>().transform.position;
        Assert.InRange(Vector2.Distance(new Vector2(boat.x, boat.z), new Vector2(map.StartPosition.x, map.StartPosition.z)), 0f, 1f);
        Assert.False(StormStartMenuUI.IsOpen);
        Assert.Equal(1f, Time.timeScale);
        // The cursor is locked once play begins and unlocked again when the end screen opens.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void EnterDismissesTheBriefing()
    {
        Boot("StormSplitLevel");
        // Enter closes the briefing as ОК does and goes straight to the story menu.
        Play("press enter");
        Assert.False(Shows("ОК"));
        Assert.True(Shows("Начать дежурство"));
    }

    [Fact]
    public void StoryMenuOpensOnTheDefaultMediumDescription()
    {
        Boot("StormSplitLevel");
        Play("click ОК");
        // With nothing chosen, the menu describes Medium, 34 nodes, the manager's default.
        Assert.True(Shows("стандартный баланс (34 узла)"));
    }

    [Fact]
    public void HudShowsTheRunAndTheHarbourOpensTheEndScreenWhoseContinueLeavesForTheKeeper()
    {
        Boot("StormSplitLevel");
        Assert.False(Shows("Сложность:"));
        Play("click ОК", "click Начать дежурство");
        // Every counter on the HUD line starts at 0 in a fresh run.
        Assert.True(Shows("Сложность: СРЕДНИЙ   ·   Тень: 0%   ·   Линза: 0%   ·   Изгнано: 0"));

        // Shortcut: the boat is put in the harbour, whose trigger completes the run.
        Find<BoatMovement>().transform.position = Find<SeaMapGenerator>().GoalPosition;
        // 0.2 s of play lets the harbour trigger fire; the end screen then replaces the HUD line.
        Play("wait 0.2");
        Assert.True(Shows("ЛОДКА В БУХТЕ"));
        Assert.False(Shows("Сложность:"));
        Assert.True(StormSplitHUD.IsEndScreenOpen);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        // Continue loads KeeperLevel, and the completed story run has unlocked the young keeper.
        Play("click Продолжить");
        Assert.Equal("KeeperLevel", ActiveScene);
        Assert.True(GameManager.Instance.IsYoungKeeperUnlocked);
        Assert.False(StormSplitHUD.IsEndScreenOpen);
    }

    [Fact]
    public void FreePlayFromTheEndScreenStartsACustomRun()
    {
        Boot("StormSplitLevel");
        Play("click ОК", "click Начать дежурство");
        Find<BoatMovement>().transform.position = Find<SeaMapGenerator>().GoalPosition;
        // The loaded scene shows as its first frame does: free play's page 1, not the story menu or page 2.
        Play("wait 0.2", "click Свободная игра");
        Assert.True(Shows("Стр. 1 / 2"));
        Assert.False(Shows("ШТОРМОВОЕ ДЕЖУРСТВО"));
        Assert.False(Shows("Миномётчики"));
        Assert.True(GameManager.Instance.IsFreePlayMode);
        Assert.True(Shows("СВОБОДНОЕ ПЛАВАНИЕ"));
        Assert.False(Shows("ОК"));
        Assert.False(StormSplitHUD.IsEndScreenOpen);

        // The pointer on a setting shows its tooltip, on the next one replaces it; a page change hides it.
        StormStartMenuUI menu = StormStartMenuUI.Instance;
        Play("hover StepsSlider");
        Assert.True(menu.tooltipPanel.gameObject.activeInHierarchy);
        Assert.Equal("Длина пути", menu.tooltipTitleText.text);
        Assert.True(Shows("Сколько шагов курса от маяка до гавани"));
        Play("hover HeatSlider");
        Assert.Equal("Перегрев линзы", menu.tooltipTitleText.text);
        Assert.True(Shows("Как быстро греется линза"));
        Assert.False(Shows("Сколько шагов курса"));
        Play("click NextPageButton");
        Assert.False(menu.tooltipPanel.gameObject.activeInHierarchy);

        // Hard is picked first, then two edits (20 steps, shadow off) turn it into a custom config
        // that page 2 summarises.
        Play("click PrevPageButton", "click FreeHardButton", "slide StepsSlider 20", "click ShadowToggle", "click NextPageButton");
        Assert.True(Shows("Стр. 2 / 2"));
        Assert.True(Shows("Своя конфигурация"));
        Assert.True(Shows("Длина пути:</b> 20 узлов"));
        Assert.True(Shows("Тень:</b> откл."));

        Play("click Начать");
        GameManager gm = GameManager.Instance;
        Assert.True(gm.IsCustomConfig);
        // A custom run keeps the difficulty of the preset it was built from, Hard, while the HUD
        // names it СВОЙ.
        Assert.Equal(GameDifficulty.Hard, gm.Difficulty);
        Assert.Equal(20, gm.RouteSteps);
        Assert.False(gm.ShadowDebuffEnabled);
        // The map generator is built with the custom 20 steps.
        Assert.Equal(20, Find<SeaMapGenerator>().stepsAlongCourse);
        Assert.True(Shows("Сложность: СВОЙ"));
    }

    // Free play as the end screen's button opens it: the mode entered, the level loaded again.
    static void OpenFreePlay()
    {
        GameManager.Instance.EnterFreePlay();
        SceneManager.LoadScene("StormSplitLevel");
        // A short wait lets the loaded scene open its menu before the caller reads it.
        Play("wait 0.1");
    }

    [Fact]
    public void AFreePlayPresetUndoesTheEditsAndStartsAsThatPreset()
    {
        Boot("StormSplitLevel");
        OpenFreePlay();
        // Pressing a preset after an edit throws away the 50-step edit and shows Easy's 26 nodes.
        Play("slide StepsSlider 50", "click FreeEasyButton");
        Assert.True(Shows("26 узл."));
        Play("click NextPageButton");
        Assert.True(Shows("Режим:</b> Пресет: Easy"));

        Play("click Начать");
        // A preset start is not custom, and the run uses Easy's 26 steps.
        Assert.False(GameManager.Instance.IsCustomConfig);
        Assert.Equal(GameDifficulty.Easy, GameManager.Instance.Difficulty);
        Assert.Equal(26, Find<SeaMapGenerator>().stepsAlongCourse);
        Assert.True(Shows("Сложность: ЛЁГКИЙ"));
    }

    [Fact]
    public void PagesShowTheirRowsAndStopAtOneAndTwo()
    {
        Boot("StormSplitLevel");
        OpenFreePlay();
        Assert.True(Shows("Стр. 1 / 2"));
        // The previous-page button is disabled on page 1 and the next-page button on page 2, so
        // paging never passes 1 or 2.
        Assert.False(Find<StormStartMenuUI>().prevPageBtn.interactable);
        Assert.True(Shows("Маршрут и шхуна"));
        Assert.False(Shows("Глубинные миномёты"));

        Play("click NextPageButton");
        Assert.True(Shows("Стр. 2 / 2"));
        Assert.False(Find<StormStartMenuUI>().nextPageBtn.interactable);
        Assert.False(Shows("Маршрут и шхуна"));
        Assert.True(Shows("Глубинные миномёты"));

        Play("click PrevPageButton");
        Assert.True(Shows("Стр. 1 / 2"));
    }

    [Fact]
    public void MortarRateSetsFireRateAndSixTenthsOfItForSpawning()
    {
        Boot("StormSplitLevel");
        OpenFreePlay();
        // The expected 1.6 matches 1 + (2 − 1) × 0.6, six tenths of the rise above 1, rather than
        // 0.6 × 2 = 1.2.
        Play("click NextPageButton", "slide MortarRateSlider 2", "click Начать");
        GameManager gm = GameManager.Instance;
        Assert.Equal(2f, gm.MortarFireRateMultiplier, 3);
        Assert.Equal(1.6f, gm.MortarSpawnRateMultiplier, 3);
    }

    [Fact]
    public void TooltipShowsNearTheMouseInsideTheScreenAndHides()
    {
        Boot("StormSplitLevel");
        OpenFreePlay();
        var menu = Find<StormStartMenuUI>();
        menu.ShowTooltip("Подсказка", "Сколько узлов до бухты");
        Assert.True(Shows("Подсказка") && Shows("Сколько узлов до бухты"));
        // The mouse starts mid-screen (960, 540): the panel's corner sits 20 px right and below.
        Assert.Equal(new Vector3(980f, 520f, 0f), menu.tooltipPanel.position);

        // Near the bottom-left corner the panel is kept 16 px inside the screen, its 130 px height above.
        Play("mouse -950 -530");
        // The move of (-950, -530) brings the mouse to (10, 10). The 20 px offset gives x 30,
        // already inside, while y would be -10, so it is raised to 16 + 130 = 146.
        Assert.Equal(new Vector3(30f, 146f, 0f), menu.tooltipPanel.position);

        // HideTooltip and a page change each hide the tooltip that ShowTooltip opened.
        menu.HideTooltip();
        Assert.False(Shows("Сколько узлов до бухты"));
        menu.ShowTooltip("Подсказка", "Сколько узлов до бухты");
        Play("click NextPageButton");
        Assert.False(Shows("Сколько узлов до бухты"));
    }

    [Fact]
    public void BackLeavesFreePlayForTheKeeperAndDropsTheCustomConfig()
    {
        Boot("StormSplitLevel");
        OpenFreePlay();
        Play("slide StepsSlider 20", "click Начать");
        Assert.True(GameManager.Instance.IsCustomConfig);

        // A custom config comes back as custom when the level is loaded again, and Back drops it.
        SceneManager.LoadScene("StormSplitLevel");
        Play("wait 0.1");
        Assert.True(Shows("20 узл."));
        // RouteSteps returning to 34 shows the manager fell back to its Medium preset; timeScale
        // must also be 1 again in the keeper level.
        Play("click Назад");
        Assert.Equal("KeeperLevel", ActiveScene);
        Assert.False(GameManager.Instance.IsFreePlayMode);
        Assert.False(GameManager.Instance.IsCustomConfig);
        Assert.Equal(34, GameManager.Instance.RouteSteps);
        Assert.Equal(1f, Time.timeScale);
    }
}
