/*
 * Builds the storm scene in code, in dependency order. The moonlight comes first, since the render
 * settings, the sea lighting and the lightning all take it. The coast and the lighthouse rig come
 * next, the rig placed on the coast's cliff mount with the main camera riding the beam's pitch
 * pivot. Then comes the ocean, whose OceanSurface the boat and the border rocks receive. The
 * weather, enemies, HUD and start menu follow. BuildStormStartMenu lays out two canvases and hands
 * every control to StormStartMenuUI fields, with SettingRow, ToggleRow and AddTooltip giving each
 * setting a caption, a control, a value text and hover help.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// 2 StormSplitLevel: the course (SeaMapGenerator) runs +Z around the origin, the coast lies on
    /// the -X side with the lighthouse on its cliff, and the camera looks along the beam.
    /// </summary>
    static void BuildStormSplitLevel()
    {
        var moonGo = new GameObject("Moonlight");
        moonGo.transform.rotation = Quaternion.Euler(35f, 140f, 0f);
        // Intensity 0.08 keeps the night dark.
        var moon = AddLight(moonGo, LightType.Directional, new Color(0.45f, 0.55f, 0.85f), 0.08f, 10f);
        RenderSettings.sun = moon;
        // The scene's lighting settings: its fog is the dark night's sky, which lightning blends from and back to.
        RenderSettings.fogColor = Color.black;

        var rock = Mat("SeaRock", new Color(0.2f, 0.21f, 0.24f));
        var coastGo = new GameObject("CoastlineTerrain");
        // The coast's origin is 290 m out on -X; the mount point below is measured from it.
        coastGo.transform.position = new Vector3(-290f, 0f, 0f);
        var coast = coastGo.AddComponent<CoastTerrainGenerator>();
        // The cliff plateau sits near the course start, where the lighthouse is aligned to.
        coast.lighthouseAlongZ = 0.24f;
        coast.coastMaterial = rock;

        // Mount point of the default coast: x 148, y 24 and z (0.24 - 0.5) * 1020 from its origin.
        var mount = new Vector3(-142f, 24f, -265f);
        // The mount follows from the coast's values: x is -290 + 148 = -142, and z is (0.24 - 0.5)
        // × 1020 = -265.2, rounded to -265. A y scale of 12 makes the cylinder 24 tall, so
        // centring it 12 above the mount stands it from y 24 to 48, with radius 3.
        Prim(PrimitiveType.Cylinder, "LighthouseCliffTower", null, mount + Vector3.up * 12f, new Vector3(6f, 12f, 6f))
            .GetComponent<Renderer>().sharedMaterial = Mat("TowerWhite", new Color(0.85f, 0.84f, 0.8f));

        var rig = new GameObject("LighthouseRig");
        // The rig sits at y 51, 3 above the tower top. Turned 90° about Y, its forward points
        // along +X, out to sea from the -X coast.
        rig.transform.SetPositionAndRotation(mount + Vector3.up * 27f, Quaternion.Euler(0f, 90f, 0f));
        var pitch = Obj("BeamPitchPivot", rig.transform, Vector3.zero);
        // Tilts the beam 19° down from the rig's forward.
        pitch.transform.localRotation = Quaternion.Euler(19f, 0f, 0f);
        var spot = AddLight(pitch, LightType.Spot, new Color(1f, 0.9f, 0.7f), 90000f, 450f);
        spot.spotAngle = 30f;
        spot.innerSpotAngle = 15f;
        var waterBeam = pitch.AddComponent<OceanLighthouseLight>();
        waterBeam.waterBrightness = 2.8f;
        // The same 90000 as the spot's intensity set above.
        waterBeam.referenceLightIntensity = 90000f;
        // The camera is a child of the pitch pivot, 0.6 above and 1.5 behind it, so it turns and
        // tilts with the beam. A far plane of 1500 takes in the 1000 m ocean and the coast.
        var cam = AddMainCamera(Obj("LighthouseCamera", pitch.transform, new Vector3(0f, 0.6f, -1.5f)));
        cam.farClipPlane = 1500f;
        var beam = rig.AddComponent<StormLighthouseBeam>();
        beam.pitchPivot = pitch.transform;

        var map = new GameObject("SeaMapGenerator").AddComponent<SeaMapGenerator>();
        map.rockMaterial = rock;

        // The ocean is 1000 on a side.
        var ocean = BuildOcean(1000f);
        var weather = ocean.GetComponent<OceanWeather>();
        weather.startCalm = false;
        // The storm is already at its strongest when the scene opens.
        weather.startSuperStorm = true;

        var lighting = new GameObject("SeaLighting").AddComponent<SeaLighting>();
        lighting.sun = moon;
        lighting.sceneCamera = cam;
        lighting.startWith = SeaLighting.StartingPreset.DarkNight;

        // The boat starts at x 8, 150 m east of the tower at -142, and at z -264, about level with
        // the mount at -265.
        var boat = BuildBoat(new Vector3(8f, 0f, -264f), ocean, Mat("BoatWood", new Color(0.36f, 0.24f, 0.15f)));
        boat.GetComponent<BoatMovement>().hideSailsOnStart = true;
        boat.AddComponent<BoatShadowExposure>();

        var border = new GameObject("OceanBorderRocks").AddComponent<OceanBorderRocksGenerator>();
        border.ocean = ocean;
        // The border rocks take both the ocean and the coast.
        border.coastline = coast;
        border.rockMaterial = rock;

        new GameObject("AbyssalTentacleSpawner").AddComponent<AbyssalTentacleSpawner>();

        var lightning = new GameObject("StormLightning").AddComponent<StormLightning>();
        lightning.directionalLight = moon;
        // The thunder source sits on the lightning's own object and is kept from playing on wake.
        lightning.thunderSource = lightning.gameObject.AddComponent<AudioSource>();
        lightning.thunderSource.playOnAwake = false;
        lightning.thunderClips = new[] { Clip("Thunder1"), Clip("Thunder2") };

        new GameObject("StormRain").AddComponent<StormRain>();
        new GameObject("StormSplitHUD").AddComponent<StormSplitHUD>();

        // The EventSystem is built before the menu, so its buttons and sliders receive input.
        AddEventSystem();
        BuildStormStartMenu();
        AddMusicAndJournal("StormTheme");
    }

    /// <summary>
    /// Creates the StormStartMenuUI and both of its canvases, then assigns every control to the
    /// menu's fields; what the controls do is up to the menu.
    /// </summary>
    static void BuildStormStartMenu()
    {
        var menu = new GameObject("StormStartMenu").AddComponent<StormStartMenuUI>();
        var paper = new Color(0.92f, 0.87f, 0.76f, 0.97f);

        // Story mode: three difficulties, their description and start.
        var story = UiCanvas("StoryCanvas", 60);
        var sp = UiPanel("Panel", story.transform, Vector2.zero, new Vector2(760f, 520f), paper).transform;
        UiText("Title", sp, "ШТОРМОВОЕ ДЕЖУРСТВО · СЛОЖНОСТЬ", 28, new Vector2(0f, 215f), new Vector2(700f, 50f)).alignment = TextAnchor.MiddleCenter;
        // The difficulty buttons are centred at -230, 0 and 230 and are 200 wide, leaving gaps of
        // 30.
        menu.storyEasyBtn = UiButton("StoryEasyButton", sp, "Лёгкий", new Vector2(-230f, 130f), new Vector2(200f, 56f));
        menu.storyMediumBtn = UiButton("StoryMediumButton", sp, "Средний", new Vector2(0f, 130f), new Vector2(200f, 56f));
        menu.storyHardBtn = UiButton("StoryHardButton", sp, "Сложный", new Vector2(230f, 130f), new Vector2(200f, 56f));
        // The description starts empty.
        menu.storyDescText = UiText("Description", sp, "", 21, new Vector2(0f, 0f), new Vector2(680f, 160f));
        menu.storyStartBtn = UiButton("StoryStartButton", sp, "Начать дежурство", new Vector2(0f, -195f), new Vector2(300f, 60f));
        menu.storyCanvas = story;

        // Free play: presets, two pages of settings, navigation, back and start.
        var free = UiCanvas("FreePlayCanvas", 60);
        var fp = UiPanel("Panel", free.transform, Vector2.zero, new Vector2(1500f, 900f), paper).transform;
        UiText("Title", fp, "СВОБОДНОЕ ПЛАВАНИЕ", 30, new Vector2(0f, 410f), new Vector2(1400f, 50f)).alignment = TextAnchor.MiddleCenter;
        menu.freeEasyBtn = UiButton("FreeEasyButton", fp, "Лёгкий", new Vector2(-230f, 340f), new Vector2(200f, 50f));
        menu.freeMediumBtn = UiButton("FreeMediumButton", fp, "Средний", new Vector2(0f, 340f), new Vector2(200f, 50f));
        menu.freeHardBtn = UiButton("FreeHardButton", fp, "Сложный", new Vector2(230f, 340f), new Vector2(200f, 50f));

        // Both pages share this centre and size, 1400×560, below the preset buttons. Both are
        // active as built and reach the menu as freePage1 and freePage2.
        var page1 = UiRect("FreePage1", fp, new Vector2(0f, -10f), new Vector2(1400f, 560f)).transform;
        // Each page has two columns, at x -350 and 350, with rows stepping down by 70 from y 180.
        UiText("RouteHeader", page1, "<b>Маршрут и шхуна</b>", 22, new Vector2(-350f, 250f), new Vector2(600f, 40f));
        // The out argument writes the row's value text straight into the menu's field.
        menu.stepsSlider = SettingRow(page1, "Steps", "Длина пути", -350f, 180f, 12f, 60f, true, "Сколько шагов курса от маяка до гавани: больше шагов — длиннее путь.", out menu.stepsValText);
        menu.boatSpeedSlider = SettingRow(page1, "BoatSpeed", "Скорость шхуны", -350f, 110f, 0.5f, 1.5f, false, "Во сколько раз быстрее или медленнее идёт шхуна.", out menu.boatSpeedValText);
        menu.shadowToggleBtn = ToggleRow(page1, "Shadow", "Тень во тьме", -350f, 40f, "Вне луча маяка шхуну накрывает тень, и она начинает тонуть.", out menu.shadowToggleText);
        menu.shadowRateSlider = SettingRow(page1, "ShadowRate", "Скорость тени", -350f, -30f, 0f, 2f, false, "Как быстро тень накрывает шхуну вне луча.", out menu.shadowRateValText);
        menu.heatSlider = SettingRow(page1, "Heat", "Перегрев линзы", -350f, -100f, 0f, 2f, false, "Как быстро греется линза в узком луче; при 0 она не перегревается.", out menu.heatValText);
        UiText("TentaclesHeader", page1, "<b>Щупальца</b>", 22, new Vector2(350f, 250f), new Vector2(600f, 40f));
        menu.tentaclesToggleBtn = ToggleRow(page1, "Tentacles", "Включены", 350f, 180f, "Щупальца поднимаются из моря, хватают шхуну и тормозят её.", out menu.tentaclesToggleText);
        menu.maxTentaclesSlider = SettingRow(page1, "MaxTentacles", "Не больше", 350f, 110f, 0f, 6f, true, "Сколько щупалец может быть в море сразу.", out menu.maxTentaclesValText);
        menu.tentacleFreqSlider = SettingRow(page1, "TentacleFreq", "Частота появления", 350f, 40f, 0.25f, 3f, false, "Как часто поднимаются новые щупальца.", out menu.tentacleFreqValText);
        menu.tentacleHpSlider = SettingRow(page1, "TentacleHp", "Живучесть", 350f, -30f, 0.25f, 3f, false, "Сколько луча выдерживают щупальца и миномётчики.", out menu.tentacleHpValText);
        menu.tentacleSpeedSlider = SettingRow(page1, "TentacleSpeed", "Скорость", 350f, -100f, 0.25f, 2f, false, "Как быстро щупальца ползут к шхуне.", out menu.tentacleSpeedValText);
        menu.ambushToggleBtn = ToggleRow(page1, "Ambush", "Засады (−30 HP)", 350f, -170f, "Щупальце, у которого осталось 30 HP, один раз ныряет и уходит от луча.", out menu.ambushToggleText);

        var page2 = UiRect("FreePage2", fp, new Vector2(0f, -10f), new Vector2(1400f, 560f)).transform;
        UiText("MortarsHeader", page2, "<b>Глубинные миномёты</b>", 22, new Vector2(-350f, 250f), new Vector2(600f, 40f));
        menu.mortarsToggleBtn = ToggleRow(page2, "Mortars", "Миномётчики", -350f, 180f, "Миномётчики поднимаются из глубины и обстреливают шхуну.", out menu.mortarsToggleText);
        menu.maxMortarsSlider = SettingRow(page2, "MaxMortars", "Не больше", -350f, 110f, 0f, 4f, true, "Сколько миномётчиков может быть в море сразу.", out menu.maxMortarsValText);
        menu.mortarRateSlider = SettingRow(page2, "MortarRate", "Частота залпов", -350f, 40f, 0.25f, 3f, false, "Как часто миномётчики стреляют и появляются.", out menu.mortarRateValText);
        // The summary fills page 2's right column and starts empty.
        menu.summaryText = UiText("Summary", page2, "", 20, new Vector2(350f, 60f), new Vector2(620f, 380f));
        menu.summaryText.alignment = TextAnchor.UpperLeft;
        menu.freePage1 = page1.gameObject;
        menu.freePage2 = page2.gameObject;

        menu.prevPageBtn = UiButton("PrevPageButton", fp, "<", new Vector2(-120f, -380f), new Vector2(60f, 50f));
        menu.pageIndicatorText = UiText("PageIndicator", fp, "", 22, new Vector2(0f, -380f), new Vector2(160f, 50f));
        menu.pageIndicatorText.alignment = TextAnchor.MiddleCenter;
        menu.nextPageBtn = UiButton("NextPageButton", fp, ">", new Vector2(120f, -380f), new Vector2(60f, 50f));
        menu.freeBackBtn = UiButton("FreeBackButton", fp, "Назад", new Vector2(-560f, -380f), new Vector2(220f, 56f));
        menu.freeStartBtn = UiButton("FreeStartButton", fp, "Начать", new Vector2(560f, -380f), new Vector2(220f, 56f));

        // A child of the free-play canvas itself rather than its panel, centred on the canvas. The
        // menu receives its RectTransform.
        var tooltip = UiPanel("TooltipPanel", free.transform, Vector2.zero, new Vector2(340f, 130f), new Color(0.12f, 0.09f, 0.07f, 0.95f));
        menu.tooltipPanel = tooltip.rectTransform;
        menu.tooltipTitleText = UiText("TooltipTitle", tooltip.transform, "", 20, new Vector2(0f, 40f), new Vector2(310f, 34f));
        menu.tooltipBodyText = UiText("TooltipBody", tooltip.transform, "", 17, new Vector2(0f, -15f), new Vector2(310f, 80f));
        // The chained assignment gives both texts the same light colour over UiText's dark
        // default, to read on the dark panel.
        menu.tooltipTitleText.color = menu.tooltipBodyText.color = new Color(0.93f, 0.87f, 0.74f, 1f);
        menu.freePlayCanvas = free;
    }

    // A caption, a slider with the caption and tip as its hover help, and the text that shows its value.
    static Slider SettingRow(Transform page, string name, string caption, float x, float y, float min, float max, bool whole, string tip, out Text valueText)
    {
        UiText(name + "Label", page, caption, 20, new Vector2(x - 190f, y), new Vector2(220f, 40f));
        valueText = UiText(name + "Value", page, "", 20, new Vector2(x + 240f, y), new Vector2(110f, 40f));
        // For a row at x and y, the label is centred at x-190 (220 wide), the slider at x+40 (260
        // wide) and the value at x+240 (110 wide). For the x -350 column that is -540, -310 and
        // -110.
        var slider = UiSlider(name + "Slider", page, min, max, whole, new Vector2(x + 40f, y));
        // The hover help sits on the slider's own object.
        AddTooltip(slider.gameObject, caption, tip);
        return slider;
    }

    // A caption and an on/off button, with the caption and tip as its hover help, whose label the menu sets.
    static Button ToggleRow(Transform page, string name, string caption, float x, float y, string tip, out Text label)
    {
        UiText(name + "Label", page, caption, 20, new Vector2(x - 190f, y), new Vector2(220f, 40f));
        // The button starts with an empty label.
        var btn = UiButton(name + "Toggle", page, "", new Vector2(x + 40f, y), new Vector2(140f, 44f));
        AddTooltip(btn.gameObject, caption, tip);
        // Returns the button's own child Text, created by UiButton, as the label.
        label = btn.GetComponentInChildren<Text>();
        return btn;
    }

    static void AddTooltip(GameObject control, string title, string body)
    {
        // The tooltip behaviour goes on the control itself and holds its title and body text.
        var tooltip = control.AddComponent<StormSettingTooltip>();
        tooltip.title = title;
        tooltip.body = body;
    }
}
