/*
 * Runs the pre-run menu: it pauses the game, then shows either a briefing followed by the story
 * difficulty picker, or the two-page free-play settings screen. Awake keeps a single instance,
 * makes sure UI input exists and binds every widget once; Start then calls OpenForCurrentMode,
 * which seeds selectedPreset and workingConfig from GameManager, or from a Medium preset when
 * there is none. Widget handlers edit workingConfig and call MarkEdited, which runs RefreshUI to
 * write the values back into the widgets without firing their events. BeginRun passes the custom
 * config or the preset to GameManager, regenerates the map and resumes time, while BackToMainMenu
 * leaves free play and loads a scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;

public class StormStartMenuUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first copy and cleared in OnDestroy only while it still points at that
    /// copy.
    /// </summary>
    public static StormStartMenuUI Instance { get; private set; }
    /// <summary>
    /// Lets other code ask whether the menu is showing without holding a reference; false when no
    /// instance exists.
    /// </summary>
    public static bool IsOpen => Instance != null && Instance.isOpen;

    [Header("Canvases (Editable in Scene)")]
    public GameObject storyCanvas;
    public GameObject freePlayCanvas;

    [Header("Story Mode UI")]
    public Button storyEasyBtn;
    public Button storyMediumBtn;
    public Button storyHardBtn;
    public Text storyDescText;
    public Button storyStartBtn;

    [Header("Free Play Pages & Navigation")]
    public GameObject freePage1;
    public GameObject freePage2;
    public Button prevPageBtn;
    public Button nextPageBtn;
    public Text pageIndicatorText;
    public Button freeBackBtn;
    public Button freeStartBtn;

    [Header("Free Play Presets")]
    public Button freeEasyBtn;
    public Button freeMediumBtn;
    public Button freeHardBtn;

    [Header("Free Play Controls - Page 1 Left (Route & Boat)")]
    public Slider stepsSlider;
    public Text stepsValText;
    public Slider boatSpeedSlider;
    public Text boatSpeedValText;
    public Button shadowToggleBtn;
    public Text shadowToggleText;
    public Slider shadowRateSlider;
    public Text shadowRateValText;
    public Slider heatSlider;
    public Text heatValText;

    [Header("Free Play Controls - Page 1 Right (Tentacles)")]
    public Button tentaclesToggleBtn;
    public Text tentaclesToggleText;
    public Slider maxTentaclesSlider;
    public Text maxTentaclesValText;
    public Slider tentacleFreqSlider;
    public Text tentacleFreqValText;
    public Slider tentacleHpSlider;
    public Text tentacleHpValText;
    public Slider tentacleSpeedSlider;
    public Text tentacleSpeedValText;
    public Button ambushToggleBtn;
    public Text ambushToggleText;

    [Header("Free Play Controls - Page 2 (Mortars & Summary)")]
    public Button mortarsToggleBtn;
    public Text mortarsToggleText;
    public Slider maxMortarsSlider;
    public Text maxMortarsValText;
    public Slider mortarRateSlider;
    public Text mortarRateValText;
    public Text summaryText;

    [Header("Hover Tooltip Modal")]
    public RectTransform tooltipPanel;
    public Text tooltipTitleText;
    public Text tooltipBodyText;

    /// <summary>
    /// Loaded only when CanStreamedLevelBeLoaded confirms it is in the build; otherwise
    /// BackToMainMenu loads a fixed fallback scene.
    /// </summary>
    private const string MenuSceneName = "MainMenu";
    /// <summary>
    /// Idle and active colours for preset buttons; toggle buttons use the active colour for "on"
    /// and ColToggleOff for "off".
    /// </summary>
    private static readonly Color ColBtnIdle = new(0.79f, 0.72f, 0.59f, 1f);
    private static readonly Color ColBtnActive = new(0.56f, 0.38f, 0.18f, 1f);
    private static readonly Color ColToggleOff = new(0.45f, 0.24f, 0.20f, 1f);

    /// <summary>
    /// True from OpenForCurrentMode until BeginRun or BackToMainMenu; Update does nothing while it
    /// is false.
    /// </summary>
    private bool isOpen;
    /// <summary>
    /// Only the story path sets this; while it is true, Update only listens for the dismiss keys
    /// and skips tooltip tracking.
    /// </summary>
    private bool isBriefingOpen;
    private int currentPage = 1;
    /// <summary>
    /// Built on first use by EnsureBriefingCanvas and reused by later openings.
    /// </summary>
    private GameObject briefingCanvas;
    private GameDifficulty selectedPreset = GameDifficulty.Medium;
    /// <summary>
    /// Settings being edited on the free-play pages; they reach GameManager only when BeginRun
    /// calls ApplyCustomConfig.
    /// </summary>
    private StormRunConfig workingConfig;
    /// <summary>
    /// Set by MarkEdited and cleared by SelectPreset; it decides whether BeginRun sends
    /// workingConfig or just the preset, and whether a preset button is highlighted.
    /// </summary>
    private bool editedSincePreset;
    /// <summary>
    /// Guards BindListeners so a second call cannot add duplicate handlers that would toggle a flag
    /// twice per click.
    /// </summary>
    private bool listenersBound;

    private void Awake()
    {
        // A second copy destroys its whole GameObject and returns at once, so only the first copy
        // ever binds listeners or opens the menu.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Without an EventSystem, neither the scene buttons nor the generated OK button would
        // receive clicks.
        EnsureEventSystem();
        BindListeners();
    }

    private void Start()
    {
        // Unity calls Start after every Awake in the loaded scene, so opening here runs after the
        // singleton checks above.
        OpenForCurrentMode();
    }

    private void OnDestroy()
    {
        // A destroyed duplicate must not clear the reference held by the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Public so the menu can be reopened; with no GameManager it falls back to a Medium preset and
    /// the story path.
    /// </summary>
    public void OpenForCurrentMode()
    {
        var gm = GameManager.Instance;
        selectedPreset = gm != null ? gm.Difficulty : GameDifficulty.Medium;
        workingConfig = gm != null ? gm.ActiveConfig.Clone() : StormRunConfig.CreatePreset(selectedPreset);
        // Mirrors the manager's custom flag, so a config customised earlier still shows as custom
        // and is sent again by BeginRun.
        editedSincePreset = gm != null && gm.IsCustomConfig;

        // A missing manager counts as story mode.
        bool freePlay = gm != null && gm.IsFreePlayMode;

        isOpen = true;
        // Each opening starts on the first free-play page.
        currentPage = 1;

        // The story path shows only the briefing first; the story canvas stays hidden until
        // DismissBriefing reveals it.
        if (!freePlay)
        {
            isBriefingOpen = true;
            if (storyCanvas != null) storyCanvas.SetActive(false);
            if (freePlayCanvas != null) freePlayCanvas.SetActive(false);
            EnsureBriefingCanvas();
            if (briefingCanvas != null) briefingCanvas.SetActive(true);
        }
        else
        {
            isBriefingOpen = false;
            if (briefingCanvas != null) briefingCanvas.SetActive(false);
            if (storyCanvas != null) storyCanvas.SetActive(false);
            if (freePlayCanvas != null) freePlayCanvas.SetActive(true);
        }

        HideTooltip();

        // A zero timeScale freezes time-driven gameplay while Update and UI events keep running;
        // BeginRun and BackToMainMenu set it back to 1.
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        // Brings every widget in line with the freshly seeded preset and config.
        RefreshUI();
    }

    private void Update()
    {
        if (!isOpen) return;

        // Keep cursor visible while menu is open.
        if (Cursor.lockState != CursorLockMode.None)
        {
            Cursor.lockState = CursorLockMode.None;
        }

        if (!Cursor.visible)
        {
            Cursor.visible = true;
        }

        // Enter, keypad Enter or Space closes the briefing; the early return skips tooltip work
        // while it is up.
        if (isBriefingOpen)
        {
            var kb = Keyboard.current;
            if (kb != null && (kb.enterKey.wasPressedThisFrame
                || kb.numpadEnterKey.wasPressedThisFrame
                || kb.spaceKey.wasPressedThisFrame))
            {
                DismissBriefing();
            }

            return;
        }

        // Moving the visible tooltip every frame makes it follow the pointer.
        if (tooltipPanel != null && tooltipPanel.gameObject.activeSelf)
        {
            PositionTooltipNearMouse();
        }
    }

    private void DismissBriefing()
    {
        // The guard makes a second call harmless, for example a key press and an OK click in the
        // same frame.
        if (!isBriefingOpen) return;

        isBriefingOpen = false;
        if (briefingCanvas) briefingCanvas.SetActive(false);
        // The story difficulty picker becomes visible only once the briefing is gone.
        if (storyCanvas) storyCanvas.SetActive(true);
    }

    private void EnsureBriefingCanvas()
    {
        // The canvas is built once; later story openings only reactivate it.
        if (briefingCanvas != null) return;

        // Tries the newer built-in font name first, then the older one.
        Font uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null) uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");

        briefingCanvas = new GameObject("StormBriefingCanvas");
        var canvas = briefingCanvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sorting order 80 draws this overlay above screen-space canvases with a lower order.
        canvas.sortingOrder = 80;

        var scaler = briefingCanvas.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // A match of 0.5 weighs width and height scaling equally against the 1920×1080 reference.
        scaler.matchWidthOrHeight = 0.5f;

        briefingCanvas.AddComponent<GraphicRaycaster>();

        // Stretched anchors with zero offsets make the dark backdrop fill the screen; its Image
        // also catches pointer raycasts aimed at UI underneath.
        var backdrop = CreatePanel("Backdrop", briefingCanvas.transform, new Color(0.01f, 0.015f, 0.025f, 0.88f));
        var backdropRt = backdrop.GetComponent<RectTransform>();
        backdropRt.anchorMin = Vector2.zero;
        backdropRt.anchorMax = Vector2.one;
        backdropRt.offsetMin = Vector2.zero;
        backdropRt.offsetMax = Vector2.zero;

        // A fixed 680×380 frame centred on screen; the paper inside it is inset 12 pixels on each
        // side so the frame shows as a border.
        var frame = CreatePanel("Frame", backdrop.transform, new Color(0.20f, 0.14f, 0.10f, 0.98f));
        var frameRt = frame.GetComponent<RectTransform>();
        frameRt.anchorMin = new Vector2(0.5f, 0.5f);
        frameRt.anchorMax = new Vector2(0.5f, 0.5f);
        frameRt.sizeDelta = new Vector2(680f, 380f);

        var paper = CreatePanel("Paper", frame.transform, new Color(0.92f, 0.87f, 0.76f, 1f));
        var paperRt = paper.GetComponent<RectTransform>();
        paperRt.anchorMin = Vector2.zero;
        paperRt.anchorMax = Vector2.one;
        paperRt.offsetMin = new Vector2(12f, 12f);
        paperRt.offsetMax = new Vector2(-12f, -12f);

        // The title is anchored to the paper's top edge: 24 pixels down, 44 tall, and 20 pixels in
        // from each side, because the −40 width is split by the centred pivot.
        var title = CreateBriefingText("Title", paper.transform, uiFont,
            "ШТОРМОВОЕ ДЕЖУРСТВО", 28, new Color(0.16f, 0.11f, 0.08f, 1f), TextAnchor.UpperCenter);
        title.fontStyle = FontStyle.Bold;
        var titleRt = title.GetComponent<RectTransform>();
        titleRt.anchorMin = new Vector2(0f, 1f);
        titleRt.anchorMax = new Vector2(1f, 1f);
        titleRt.pivot = new Vector2(0.5f, 1f);
        titleRt.anchoredPosition = new Vector2(0f, -24f);
        titleRt.sizeDelta = new Vector2(-40f, 44f);

        var body = CreateBriefingText("Body", paper.transform, uiFont,
            "• Управляйте камерой, чтобы направлять луч маяка и сжигать монстров.\n" +
            "• Проведите судно сквозь рифы — корабль должен доплыть до бухты.\n" +
            "• Подробное описание управления и механик смотрите в меню паузы [Esc].",
            21, new Color(0.20f, 0.15f, 0.10f, 1f), TextAnchor.UpperLeft);
        // The body fills the paper between margins: 84 from the top clears the title (24 + 44 =
        // 68), and 92 from the bottom clears the OK button (22 + 52 = 74).
        var bodyRt = body.GetComponent<RectTransform>();
        bodyRt.anchorMin = Vector2.zero;
        bodyRt.anchorMax = Vector2.one;
        bodyRt.offsetMin = new Vector2(36f, 92f);
        bodyRt.offsetMax = new Vector2(-36f, -84f);

        // A 200×52 button pinned to the bottom centre, 22 pixels above the paper's edge.
        var okButtonGo = CreatePanel("OkButton", paper.transform, ColBtnActive);
        var okRt = okButtonGo.GetComponent<RectTransform>();
        okRt.anchorMin = new Vector2(0.5f, 0f);
        okRt.anchorMax = new Vector2(0.5f, 0f);
        okRt.pivot = new Vector2(0.5f, 0f);
        okRt.anchoredPosition = new Vector2(0f, 22f);
        okRt.sizeDelta = new Vector2(200f, 52f);

        var okBtn = okButtonGo.AddComponent<Button>();
        // Using the panel's Image as the target graphic lets the button's colour transitions tint
        // it.
        okBtn.targetGraphic = okButtonGo.GetComponent<Image>();
        // Clicking does the same as the dismiss keys handled in Update.
        okBtn.onClick.AddListener(DismissBriefing);

        var okLabel = CreateBriefingText("OkLabel", okButtonGo.transform, uiFont,
            "ОК", 24, Color.white, TextAnchor.MiddleCenter);
        okLabel.fontStyle = FontStyle.Bold;
        var okLabelRt = okLabel.GetComponent<RectTransform>();
        okLabelRt.anchorMin = Vector2.zero;
        okLabelRt.anchorMax = Vector2.one;
        okLabelRt.offsetMin = Vector2.zero;
        okLabelRt.offsetMax = Vector2.zero;
    }

    private static GameObject CreatePanel(string name, Transform parent, Color c)
    {
        // With worldPositionStays set to false, the anchors and offsets set afterwards apply
        // relative to the parent.
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        go.GetComponent<Image>().color = c;
        return go;
    }

    /// <summary>
    /// Rich text is enabled and horizontal wrapping is on, so long lines break inside the rect that
    /// the caller sets up.
    /// </summary>
    private static Text CreateBriefingText(string name, Transform parent, Font font, string text, int size, Color c,
        TextAnchor align)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var t = go.GetComponent<Text>();
        t.font = font;
        t.text = text;
        t.fontSize = size;
        t.color = c;
        t.alignment = align;
        t.supportRichText = true;
        t.horizontalOverflow = HorizontalWrapMode.Wrap;
        return t;
    }

    /// <summary>
    /// Each slider or toggle handler writes one field of workingConfig and calls MarkEdited. The
    /// lambdas read workingConfig when they run, so they follow the new object that SelectPreset
    /// assigns.
    /// </summary>
    private void BindListeners()
    {
        if (listenersBound) return;
        listenersBound = true;

        // Story buttons pass false and free-play buttons pass true; both paths reset the config
        // and the difficulty the same way.
        if (storyEasyBtn != null) storyEasyBtn.onClick.AddListener(() => SelectPreset(GameDifficulty.Easy, false));
        if (storyMediumBtn != null) storyMediumBtn.onClick.AddListener(() => SelectPreset(GameDifficulty.Medium, false));
        if (storyHardBtn != null) storyHardBtn.onClick.AddListener(() => SelectPreset(GameDifficulty.Hard, false));
        if (storyStartBtn != null) storyStartBtn.onClick.AddListener(BeginRun);

        if (freeEasyBtn != null) freeEasyBtn.onClick.AddListener(() => SelectPreset(GameDifficulty.Easy, true));
        if (freeMediumBtn != null) freeMediumBtn.onClick.AddListener(() => SelectPreset(GameDifficulty.Medium, true));
        if (freeHardBtn != null) freeHardBtn.onClick.AddListener(() => SelectPreset(GameDifficulty.Hard, true));

        if (prevPageBtn != null) prevPageBtn.onClick.AddListener(() => SetPage(1));
        if (nextPageBtn != null) nextPageBtn.onClick.AddListener(() => SetPage(2));

        if (freeBackBtn != null) freeBackBtn.onClick.AddListener(BackToMainMenu);
        if (freeStartBtn != null) freeStartBtn.onClick.AddListener(BeginRun);

        if (stepsSlider != null)
            stepsSlider.onValueChanged.AddListener(v =>
            {
                // Count settings are rounded, so a slider value of 26.6 is stored as 27.
                workingConfig.routeSteps = Mathf.RoundToInt(v);
                MarkEdited();
            });

        if (boatSpeedSlider != null)
            boatSpeedSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.boatSpeedMultiplier = v;
                MarkEdited();
            });

        if (shadowToggleBtn != null)
            shadowToggleBtn.onClick.AddListener(() =>
            {
                // Toggle buttons invert the stored flag, so every click flips it exactly once.
                workingConfig.shadowDebuffEnabled = !workingConfig.shadowDebuffEnabled;
                MarkEdited();
            });

        if (shadowRateSlider != null)
            shadowRateSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.shadowFillRateMultiplier = v;
                MarkEdited();
            });

        if (heatSlider != null)
            heatSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.lensOverheatMultiplier = v;
                MarkEdited();
            });

        if (tentaclesToggleBtn != null)
            tentaclesToggleBtn.onClick.AddListener(() =>
            {
                workingConfig.tentaclesEnabled = !workingConfig.tentaclesEnabled;
                MarkEdited();
            });

        if (maxTentaclesSlider != null)
            maxTentaclesSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.maxActiveTentacles = Mathf.RoundToInt(v);
                MarkEdited();
            });

        if (tentacleFreqSlider != null)
            tentacleFreqSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.tentacleSpawnRateMultiplier = v;
                MarkEdited();
            });

        if (tentacleHpSlider != null)
            tentacleHpSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.tentacleHpMultiplier = v;
                MarkEdited();
            });

        if (tentacleSpeedSlider != null)
            tentacleSpeedSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.tentacleSpeedMultiplier = v;
                MarkEdited();
            });

        if (ambushToggleBtn != null)
            ambushToggleBtn.onClick.AddListener(() =>
            {
                workingConfig.tentacleAmbushEnabled = !workingConfig.tentacleAmbushEnabled;
                MarkEdited();
            });

        if (mortarsToggleBtn != null)
            mortarsToggleBtn.onClick.AddListener(() =>
            {
                workingConfig.mortarsEnabled = !workingConfig.mortarsEnabled;
                MarkEdited();
            });

        if (maxMortarsSlider != null)
            maxMortarsSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.maxActiveMortars = Mathf.RoundToInt(v);
                MarkEdited();
            });

        if (mortarRateSlider != null)
            mortarRateSlider.onValueChanged.AddListener(v =>
            {
                workingConfig.mortarFireRateMultiplier = v;
                // The spawn rate moves 60% of the way from 1 toward the slider value: 2 gives 1.6
                // and 0.5 gives 0.7. Only the fire rate is written back to the slider.
                workingConfig.mortarSpawnRateMultiplier = Mathf.Lerp(1f, v, 0.6f);
                MarkEdited();
            });
    }

    private void MarkEdited()
    {
        // Calling RefreshUI is safe here because it updates sliders with SetValueWithoutNotify, so
        // it does not re-enter these handlers.
        editedSincePreset = true;
        RefreshUI();
    }

    private void SetPage(int page)
    {
        // Only pages 1 and 2 exist, so a request for 3 lands on 2 and one for 0 lands on 1.
        currentPage = Mathf.Clamp(page, 1, 2);
        // The control being hovered may sit on the page that is about to be hidden.
        HideTooltip();
        RefreshPageVisibility();
    }

    /// <summary>
    /// Discards every edit by replacing workingConfig with a fresh preset, and tells GameManager
    /// the difficulty at once rather than waiting for BeginRun.
    /// </summary>
    private void SelectPreset(GameDifficulty difficulty, bool syncSliders)
    {
        selectedPreset = difficulty;
        workingConfig = StormRunConfig.CreatePreset(difficulty);
        editedSincePreset = false;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetDifficulty(difficulty);
        }

        RefreshUI();
    }

    private void RefreshPageVisibility()
    {
        if (freePage1 != null) freePage1.SetActive(currentPage == 1);
        if (freePage2 != null) freePage2.SetActive(currentPage == 2);

        // Prev is disabled on page 1 and Next on page 2, so the buttons never point past either
        // end.
        if (prevPageBtn != null) prevPageBtn.interactable = currentPage > 1;
        if (nextPageBtn != null) nextPageBtn.interactable = currentPage < 2;

        if (pageIndicatorText != null) pageIndicatorText.text = $"Стр. {currentPage} / 2";
    }

    private void RefreshUI()
    {
        // The story widgets update even without a working config; the free-play block below
        // returns early when workingConfig is null.
        RefreshPageVisibility();

        SetBtnColor(storyEasyBtn, selectedPreset == GameDifficulty.Easy);
        SetBtnColor(storyMediumBtn, selectedPreset == GameDifficulty.Medium);
        SetBtnColor(storyHardBtn, selectedPreset == GameDifficulty.Hard);

        if (storyDescText != null)
        {
            // These descriptions are fixed strings chosen by the selected preset; they do not read
            // the preset's actual values.
            storyDescText.text = selectedPreset switch
            {
                GameDifficulty.Easy =>
                    "<b>Лёгкий:</b> спокойный маршрут (26 узлов).\nБез щупалец, без миномётов и без дебафа темноты — отлично для первого выхода.",
                GameDifficulty.Hard =>
                    "<b>Сложный:</b> длинный штормовой путь (38 узлов).\nТьма, до 4 щупалец со скрытой засадой (−30 HP), до 2 глубинных миномётов и перегрев линзы.",
                _ =>
                    "<b>Средний:</b> стандартный баланс (34 узла).\nДебаф темноты, перегрев линзы, до 2 щупалец и 1 глубинный миномёт."
            };
        }

        if (workingConfig == null) return;

        // A preset button is highlighted only while the config still matches that preset unedited.
        SetBtnColor(freeEasyBtn, !editedSincePreset && selectedPreset == GameDifficulty.Easy);
        SetBtnColor(freeMediumBtn, !editedSincePreset && selectedPreset == GameDifficulty.Medium);
        SetBtnColor(freeHardBtn, !editedSincePreset && selectedPreset == GameDifficulty.Hard);

        // SetValueWithoutNotify keeps syncing from firing the handlers, which would otherwise mark
        // the config as edited.
        if (stepsSlider != null) stepsSlider.SetValueWithoutNotify(workingConfig.routeSteps);
        if (stepsValText != null) stepsValText.text = $"{workingConfig.routeSteps} узл.";

        if (boatSpeedSlider != null) boatSpeedSlider.SetValueWithoutNotify(workingConfig.boatSpeedMultiplier);
        if (boatSpeedValText != null) boatSpeedValText.text = $"{workingConfig.boatSpeedMultiplier:0.00}x";

        SetToggleVisual(shadowToggleBtn, shadowToggleText, workingConfig.shadowDebuffEnabled);
        if (shadowRateSlider != null)
            shadowRateSlider.SetValueWithoutNotify(workingConfig.shadowFillRateMultiplier);
        if (shadowRateValText != null)
            shadowRateValText.text = $"{workingConfig.shadowFillRateMultiplier:0.00}x";

        if (heatSlider != null)
            heatSlider.SetValueWithoutNotify(workingConfig.lensOverheatMultiplier);
        // Multipliers up to 0.01 show as the off label: 0.005 reads as off, while 0.02 reads as
        // 0.02x.
        if (heatValText != null)
            heatValText.text = workingConfig.lensOverheatMultiplier <= 0.01f
                ? "Выкл"
                : $"{workingConfig.lensOverheatMultiplier:0.00}x";

        SetToggleVisual(tentaclesToggleBtn, tentaclesToggleText, workingConfig.tentaclesEnabled);
        if (maxTentaclesSlider != null) maxTentaclesSlider.SetValueWithoutNotify(workingConfig.maxActiveTentacles);
        if (maxTentaclesValText != null) maxTentaclesValText.text = $"{workingConfig.maxActiveTentacles}";

        if (tentacleFreqSlider != null)
            tentacleFreqSlider.SetValueWithoutNotify(workingConfig.tentacleSpawnRateMultiplier);
        if (tentacleFreqValText != null)
            tentacleFreqValText.text = $"{workingConfig.tentacleSpawnRateMultiplier:0.00}x";

        if (tentacleHpSlider != null) tentacleHpSlider.SetValueWithoutNotify(workingConfig.tentacleHpMultiplier);
        if (tentacleHpValText != null) tentacleHpValText.text = $"{workingConfig.tentacleHpMultiplier:0.00}x";

        if (tentacleSpeedSlider != null)
            tentacleSpeedSlider.SetValueWithoutNotify(workingConfig.tentacleSpeedMultiplier);
        if (tentacleSpeedValText != null)
            tentacleSpeedValText.text = $"{workingConfig.tentacleSpeedMultiplier:0.00}x";

        SetToggleVisual(ambushToggleBtn, ambushToggleText, workingConfig.tentacleAmbushEnabled);

        SetToggleVisual(mortarsToggleBtn, mortarsToggleText, workingConfig.mortarsEnabled);
        if (maxMortarsSlider != null) maxMortarsSlider.SetValueWithoutNotify(workingConfig.maxActiveMortars);
        if (maxMortarsValText != null) maxMortarsValText.text = $"{workingConfig.maxActiveMortars}";

        if (mortarRateSlider != null)
            mortarRateSlider.SetValueWithoutNotify(workingConfig.mortarFireRateMultiplier);
        if (mortarRateValText != null)
            mortarRateValText.text = $"{workingConfig.mortarFireRateMultiplier:0.00}x";

        if (summaryText != null)
        {
            // Unedited configs show the preset's enum name, such as Medium.
            string modeLabel = editedSincePreset ? "Своя конфигурация" : $"Пресет: {selectedPreset}";
            // The summary rounds to one decimal, unlike the two used by the value labels, so 1.26
            // shows here as 1.3x.
            string tentaclesLine = workingConfig.tentaclesEnabled
                ? $"до {workingConfig.maxActiveTentacles} шт. (HP {workingConfig.tentacleHpMultiplier:0.0}x, ск. {workingConfig.tentacleSpeedMultiplier:0.0}x)"
                : "отключены";
            string mortarsLine = workingConfig.mortarsEnabled
                ? $"до {workingConfig.maxActiveMortars} шт. (залпы {workingConfig.mortarFireRateMultiplier:0.0}x)"
                : "отключены";

            summaryText.text =
                $"<b>Режим:</b> {modeLabel}\n" +
                $"<b>Длина пути:</b> {workingConfig.routeSteps} узлов\n" +
                $"<b>Скорость шхуны:</b> {workingConfig.boatSpeedMultiplier:0.00}x\n" +
                $"<b>Тень:</b> {(workingConfig.shadowDebuffEnabled ? $"{workingConfig.shadowFillRateMultiplier:0.00}x" : "откл.")}\n" +
                $"<b>Перегрев линзы:</b> {(workingConfig.lensOverheatMultiplier <= 0.01f ? "откл." : $"{workingConfig.lensOverheatMultiplier:0.00}x")}\n" +
                $"<b>Щупальца:</b> {tentaclesLine}\n" +
                $"<b>Засады (−30 HP):</b> {(workingConfig.tentacleAmbushEnabled ? "включены" : "выкл.")}\n" +
                $"<b>Миномётчики:</b> {mortarsLine}";
        }
    }

    /// <summary>
    /// Does nothing without a panel; it is positioned at once so it never shows a frame at its old
    /// spot.
    /// </summary>
    public void ShowTooltip(string title, string body)
    {
        if (tooltipPanel == null) return;

        if (tooltipTitleText != null) tooltipTitleText.text = title;
        if (tooltipBodyText != null) tooltipBodyText.text = body;

        tooltipPanel.gameObject.SetActive(true);
        PositionTooltipNearMouse();
    }

    public void HideTooltip()
    {
        if (tooltipPanel != null)
        {
            tooltipPanel.gameObject.SetActive(false);
        }
    }

    private void PositionTooltipNearMouse()
    {
        if (tooltipPanel == null || Mouse.current == null) return;

        Vector2 mousePos = Mouse.current.position.ReadValue();
        Vector2 panelSize = tooltipPanel.sizeDelta;

        // Offsets the panel 20 pixels right of and below the pointer, then clamps with a 16-pixel
        // margin, treating the position as the panel's top-left corner. On a 1920-wide screen with
        // a 400-wide panel, pointer x 1800 gives 1820, clamped to 1504.
        float tx = Mathf.Clamp(mousePos.x + 20f, 16f, Screen.width - panelSize.x - 16f);
        float ty = Mathf.Clamp(mousePos.y - 20f, panelSize.y + 16f, Screen.height - 16f);

        tooltipPanel.position = new Vector3(tx, ty, 0f);
    }

    private void BeginRun()
    {
        var gm = GameManager.Instance;
        if (gm != null)
        {
            // workingConfig is sent only in free play after an edit; every other case, including
            // story mode, re-applies the chosen preset.
            if (gm.IsFreePlayMode && editedSincePreset)
            {
                gm.ApplyCustomConfig(workingConfig);
            }
            else
            {
                gm.SetDifficulty(selectedPreset);
            }
        }

        // The map is regenerated at the start of each run; the boat is moved only when the
        // generator's own flag asks for it.
        var gen = FindFirstObjectByType<SeaMapGenerator>();
        if (gen != null)
        {
            gen.Generate();
            if (gen.placeBoatAtStart)
            {
                gen.MoveBoatToStart();
            }
        }

        // Clearing isOpen stops Update from forcing the cursor visible again after it is locked
        // below.
        isOpen = false;
        HideTooltip();

        if (storyCanvas != null) storyCanvas.SetActive(false);
        if (freePlayCanvas != null) freePlayCanvas.SetActive(false);

        Time.timeScale = 1f;

        // The cursor is locked only when the beam is steered by mouse and asks for a locked
        // cursor; otherwise it stays free.
        var beam = FindFirstObjectByType<StormLighthouseBeam>();
        if (beam != null && beam.useMouse && beam.lockCursorInPlayMode)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private void BackToMainMenu()
    {
        if (GameManager.Instance != null)
        {
            // Tells the manager to leave free play before the scene changes.
            GameManager.Instance.ExitFreePlay();
        }

        isOpen = false;
        HideTooltip();

        if (storyCanvas != null) storyCanvas.SetActive(false);
        if (freePlayCanvas != null) freePlayCanvas.SetActive(false);

        // timeScale is global and survives a scene load, so it is reset before loading to avoid a
        // frozen scene.
        Time.timeScale = 1f;

        // When the menu scene is not in the build, the fixed level below is loaded.
        if (Application.CanStreamedLevelBeLoaded(MenuSceneName))
        {
            SceneManager.LoadScene(MenuSceneName);
        }
        else
        {
            SceneManager.LoadScene("KeeperLevel");
        }
    }

    /// <summary>
    /// Needs an Image on the button's own GameObject; otherwise the colour stays as it was.
    /// </summary>
    private static void SetBtnColor(Button btn, bool active)
    {
        if (btn == null) return;
        var img = btn.GetComponent<Image>();
        if (img != null) img.color = active ? ColBtnActive : ColBtnIdle;
    }

    /// <summary>
    /// Sets the button colour and the label to match the flag; a missing button or label is
    /// skipped.
    /// </summary>
    private static void SetToggleVisual(Button btn, Text lbl, bool on)
    {
        if (btn != null)
        {
            var img = btn.GetComponent<Image>();
            if (img != null) img.color = on ? ColBtnActive : ColToggleOff;
        }

        if (lbl != null)
        {
            lbl.text = on ? "ВКЛ" : "ВЫКЛ";
        }
    }

    /// <summary>
    /// Creates an EventSystem only when none is current, using the new Input System's UI module to
    /// match the Keyboard and Mouse devices read here.
    /// </summary>
    private static void EnsureEventSystem()
    {
        if (EventSystem.current != null) return;

        var go = new GameObject("EventSystem");
        go.AddComponent<EventSystem>();
        go.AddComponent<InputSystemUIInputModule>();
    }
}
