using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Overlay of the storm level. While a run is on it shows one status line (difficulty, the
/// boat's shadow and ink, lens heat, banished enemies) and, once the boat is consumed, the
/// restart hint. When the run is won it opens the end screen with free play and continue.
/// </summary>
[DisallowMultipleComponent]
public sealed class StormSplitHUD : MonoBehaviour
{
    /// <summary>
    /// Read by the beam, which stops steering while the end screen is up.
    /// </summary>
    public static bool IsEndScreenOpen { get; private set; }

    private const string MenuSceneName = "MainMenu";
    private static readonly Color ColPaper = new(0.92f, 0.87f, 0.76f, 1f);
    private static readonly Color ColInk = new(0.20f, 0.15f, 0.10f, 1f);
    private static readonly Color ColBtn = new(0.56f, 0.38f, 0.18f, 1f);
    private static readonly Color ColHud = new(0.93f, 0.87f, 0.74f, 1f);

    private Font uiFont;
    private GameObject statusRoot;
    private Text statusText;
    private GameObject restartHint;
    private GameObject endScreen;
    private bool endScreenOpen;

    private BoatShadowExposure boatExposure;
    private StormLighthouseBeam beam;
    private AbyssalTentacleSpawner spawner;

    private void Awake()
    {
        // Same fallback as the other overlays: the built-in font name differs between Unity
        // versions.
        uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null) uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");

        BuildStatusUI();
    }

    private void OnDestroy()
    {
        // The flag is static and the level reloads on free play and on restart, so it must not
        // outlive this screen or the next run's beam would stay frozen.
        if (endScreenOpen)
        {
            IsEndScreenOpen = false;
        }
    }

    private void Update()
    {
        var gm = GameManager.Instance;

        // CompleteRun is called by the harbour trigger; the screen follows the flag rather than a
        // call, so nothing else has to know about the HUD.
        if (!endScreenOpen && gm != null && gm.IsVictory)
        {
            OpenEndScreen();
        }

        if (endScreenOpen) return;

        // A run is on once the start menu is closed; before that its own canvases cover the
        // screen.
        bool running = !StormStartMenuUI.IsOpen;
        if (statusRoot.activeSelf != running) statusRoot.SetActive(running);
        if (!running) return;

        // Looked up until found: the boat and the spawner are scene objects, but the course is
        // generated only when the run starts.
        if (boatExposure == null) boatExposure = FindFirstObjectByType<BoatShadowExposure>();
        if (beam == null) beam = FindFirstObjectByType<StormLighthouseBeam>();
        if (spawner == null) spawner = FindFirstObjectByType<AbyssalTentacleSpawner>();

        statusText.text = BuildStatusLine(gm);

        bool consumed = boatExposure != null && boatExposure.IsConsumed;
        if (restartHint.activeSelf != consumed) restartHint.SetActive(consumed);
    }

    private string BuildStatusLine(GameManager gm)
    {
        string line = $"Сложность: {(gm != null ? gm.DifficultyDisplayName : "—")}";

        if (boatExposure != null)
        {
            line += $"   ·   Тень: {boatExposure.Exposure01 * 100f:0}%";
            // The veil is shown only while it lasts, so the line stays short in a clear sea.
            if (boatExposure.InkVeil01 > 0f)
            {
                line += $"   ·   Чернила: {boatExposure.InkVeil01 * 100f:0}%";
            }
        }

        if (beam != null)
        {
            line += beam.IsOverheated
                ? "   ·   Линза: ПЕРЕГРЕВ"
                : $"   ·   Линза: {beam.LensHeat01 * 100f:0}%";
        }

        if (spawner != null)
        {
            line += $"   ·   Изгнано: {spawner.BanishedCount}";
        }

        return line;
    }

    private void OpenEndScreen()
    {
        endScreenOpen = true;
        IsEndScreenOpen = true;

        statusRoot.SetActive(false);
        if (endScreen == null) BuildEndScreen();
        endScreen.SetActive(true);

        // The beam locks the cursor for steering; the buttons need it free.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void StartFreePlay()
    {
        // CompleteRun has just unlocked free play. The reloaded level's start menu sees the mode
        // and opens its free-play canvas instead of the briefing.
        if (GameManager.Instance != null) GameManager.Instance.EnterFreePlay();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    private void ContinueStory()
    {
        // As the start menu's back button: the keeper's house stands in for a menu scene that is
        // not in the build, and there the young keeper's evening begins.
        if (Application.CanStreamedLevelBeLoaded(MenuSceneName))
        {
            SceneManager.LoadScene(MenuSceneName);
        }
        else
        {
            SceneManager.LoadScene("KeeperLevel");
        }
    }

    private GameObject CreateCanvas(string name, int sortingOrder)
    {
        var go = new GameObject(name);
        // Parented to the HUD so its canvases go with it.
        go.transform.SetParent(transform, false);
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;

        var scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;
        return go;
    }

    private void BuildStatusUI()
    {
        // Below the start menu's briefing (80): the status is hidden while the menu is open anyway.
        statusRoot = CreateCanvas("StormHudCanvas", 40);

        var bar = CreatePanel("StatusBar", statusRoot.transform, new Color(0.02f, 0.025f, 0.035f, 0.6f));
        // The HUD only reports; it must never take a click from the beam.
        bar.GetComponent<Image>().raycastTarget = false;
        var barRt = bar.GetComponent<RectTransform>();
        barRt.anchorMin = new Vector2(0f, 1f);
        barRt.anchorMax = new Vector2(1f, 1f);
        barRt.pivot = new Vector2(0.5f, 1f);
        barRt.anchoredPosition = Vector2.zero;
        barRt.sizeDelta = new Vector2(0f, 48f);

        statusText = CreateText("StatusText", bar.transform, string.Empty, 22, ColHud, TextAnchor.MiddleCenter);
        Stretch(statusText.GetComponent<RectTransform>());

        var hint = CreateText("RestartHint", statusRoot.transform,
            "Тьма поглотила лодку.\nНажмите <b>[R]</b>, чтобы начать заново.", 34, ColHud, TextAnchor.MiddleCenter);
        hint.fontStyle = FontStyle.Bold;
        var hintRt = hint.GetComponent<RectTransform>();
        hintRt.anchorMin = new Vector2(0.5f, 0.5f);
        hintRt.anchorMax = new Vector2(0.5f, 0.5f);
        hintRt.sizeDelta = new Vector2(1100f, 120f);
        restartHint = hint.gameObject;
        restartHint.SetActive(false);

        statusRoot.SetActive(false);
    }

    private void BuildEndScreen()
    {
        // Below the journal (200), so the pause menu still opens over it. The start menu, which
        // is in the same scene, has made the EventSystem these buttons need.
        endScreen = CreateCanvas("StormEndCanvas", 90);
        endScreen.AddComponent<GraphicRaycaster>();

        var backdrop = CreatePanel("Backdrop", endScreen.transform, new Color(0.01f, 0.015f, 0.025f, 0.82f));
        Stretch(backdrop.GetComponent<RectTransform>());

        var frame = CreatePanel("Frame", backdrop.transform, new Color(0.20f, 0.14f, 0.10f, 0.98f));
        var frameRt = frame.GetComponent<RectTransform>();
        frameRt.anchorMin = new Vector2(0.5f, 0.5f);
        frameRt.anchorMax = new Vector2(0.5f, 0.5f);
        frameRt.sizeDelta = new Vector2(720f, 400f);

        var paper = CreatePanel("Paper", frame.transform, ColPaper);
        var paperRt = paper.GetComponent<RectTransform>();
        paperRt.anchorMin = Vector2.zero;
        paperRt.anchorMax = Vector2.one;
        paperRt.offsetMin = new Vector2(12f, 12f);
        paperRt.offsetMax = new Vector2(-12f, -12f);

        var title = CreateText("Title", paper.transform, "ЛОДКА В БУХТЕ", 30,
            new Color(0.16f, 0.11f, 0.08f, 1f), TextAnchor.UpperCenter);
        title.fontStyle = FontStyle.Bold;
        var titleRt = title.GetComponent<RectTransform>();
        titleRt.anchorMin = new Vector2(0f, 1f);
        titleRt.anchorMax = new Vector2(1f, 1f);
        titleRt.pivot = new Vector2(0.5f, 1f);
        titleRt.anchoredPosition = new Vector2(0f, -24f);
        titleRt.sizeDelta = new Vector2(-40f, 46f);

        var body = CreateText("Body", paper.transform,
            "Лодка прошла сквозь рифы и шторм и добралась до бухты — свет маяка не погас.\n\n" +
            "Открыта <b>свободная игра</b> — свой шторм с любыми настройками.",
            22, ColInk, TextAnchor.UpperCenter);
        var bodyRt = body.GetComponent<RectTransform>();
        bodyRt.anchorMin = Vector2.zero;
        bodyRt.anchorMax = Vector2.one;
        // The bottom inset clears the buttons (22 + 52 px), the top one the title.
        bodyRt.offsetMin = new Vector2(40f, 96f);
        bodyRt.offsetMax = new Vector2(-40f, -84f);

        var freePlayButton = CreateButton("FreePlayButton", paper.transform, "Свободная игра", new Vector2(-150f, 22f));
        freePlayButton.onClick.AddListener(StartFreePlay);

        var continueButton = CreateButton("ContinueButton", paper.transform, "Продолжить", new Vector2(150f, 22f));
        continueButton.onClick.AddListener(ContinueStory);

        endScreen.SetActive(false);
    }

    private Button CreateButton(string name, Transform parent, string label, Vector2 anchoredPos)
    {
        var go = CreatePanel(name, parent, ColBtn);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0f);
        rt.anchorMax = new Vector2(0.5f, 0f);
        rt.pivot = new Vector2(0.5f, 0f);
        rt.anchoredPosition = anchoredPos;
        rt.sizeDelta = new Vector2(260f, 52f);

        var btn = go.AddComponent<Button>();
        btn.targetGraphic = go.GetComponent<Image>();

        var text = CreateText("Label", go.transform, label, 24, Color.white, TextAnchor.MiddleCenter);
        text.fontStyle = FontStyle.Bold;
        Stretch(text.GetComponent<RectTransform>());
        return btn;
    }

    private static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    private static GameObject CreatePanel(string name, Transform parent, Color c)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        go.GetComponent<Image>().color = c;
        return go;
    }

    private Text CreateText(string name, Transform parent, string text, int size, Color c, TextAnchor align)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var t = go.GetComponent<Text>();
        t.font = uiFont;
        t.text = text;
        t.fontSize = size;
        t.color = c;
        t.alignment = align;
        t.supportRichText = true;
        t.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Labels never block clicks; the buttons' images take them.
        t.raycastTarget = false;
        return t;
    }
}
