using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Меню паузы и журнал смотрителя: Esc открывает и закрывает его в любой сцене. Пока оно
/// открыто, игра стоит, курсор свободен, а в журнале расписано управление и механики.
/// </summary>
[DisallowMultipleComponent]
public sealed class JournalMenuUI : MonoBehaviour
{
    /// <summary>
    /// Read by the keeper, the tasks note, the prologue and the beam, which all stand still
    /// while the journal is open.
    /// </summary>
    public static bool IsOpen { get; private set; }

    private const string JournalBody =
        "<b>Смотритель</b>\n" +
        "• <b>W / A / S / D</b> — ходьба, <b>Shift</b> — бег, <b>мышь</b> — осмотреться\n" +
        "• <b>E</b> — действие с предметом в прицеле (печь, чайник, лампа, дверь, зеркало)\n" +
        "• <b>Удерживать E</b> — разжечь печь, открыть дверь в шторм\n" +
        "• <b>F</b> или <b>правая кнопка</b> — взять / положить полено, <b>левая кнопка</b> — бросить\n\n" +
        "<b>Судно</b>\n" +
        "• <b>W / A / S / D</b> — ход и руль, <b>Q / E</b> — осмотреться с борта\n\n" +
        "<b>Луч маяка в шторм</b>\n" +
        "• <b>Мышь</b> — вести луч, <b>левая кнопка</b> — сузить, <b>правая</b> — расширить\n" +
        "• Узкий луч жжёт щупальца, но греет линзу: при перегреве луч сам раскрывается и слабеет\n" +
        "• Во тьме и рядом со щупальцами лодку затягивает тень, свет маяка её рассеивает\n" +
        "• Миномёты забрызгивают лодку чернилами; в луче маяка они сходят быстрее\n" +
        "• Если тьма поглотит лодку — <b>[R]</b>, начать заново";

    private GameObject overlay;
    private bool isOpen;
    private float timeScaleBeforeOpen = 1f;
    private CursorLockMode cursorLockBeforeOpen = CursorLockMode.Locked;
    private bool cursorVisibleBeforeOpen;

    private void Update()
    {
        // Update still runs at time scale 0, so the journal can be closed while it pauses the game.
        var kb = Keyboard.current;
        if (kb != null && kb.escapeKey.wasPressedThisFrame)
        {
            if (isOpen) Close();
            else Open();
        }
    }

    private void OnDisable()
    {
        // The journal goes with its scene. Closing here gives the next scene its time back and
        // keeps the static from reporting a journal that no longer exists.
        if (isOpen) Close();
    }

    private void Open()
    {
        EnsureOverlay();
        overlay.SetActive(true);

        isOpen = true;
        IsOpen = true;

        // A menu may already hold the game at 0 (the storm start menu), so the old value is kept
        // and given back on close rather than forced to 1.
        timeScaleBeforeOpen = Time.timeScale;
        Time.timeScale = 0f;

        cursorLockBeforeOpen = Cursor.lockState;
        cursorVisibleBeforeOpen = Cursor.visible;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void Close()
    {
        if (overlay != null) overlay.SetActive(false);

        isOpen = false;
        IsOpen = false;
        Time.timeScale = timeScaleBeforeOpen;

        // In play the cursor was locked and is locked again. Over a screen that had freed it (the
        // mirror, the start menu, the end screen) it stays free, or its buttons could not be
        // clicked.
        Cursor.lockState = cursorLockBeforeOpen;
        Cursor.visible = cursorVisibleBeforeOpen;
    }

    private void EnsureOverlay()
    {
        // Built on first use and reused; most scenes never open the journal.
        if (overlay != null) return;

        EnsureEventSystem();

        Font uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null) uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");

        overlay = new GameObject("JournalMenuCanvas");
        // Parented to the journal so the overlay goes with it when the scene unloads.
        overlay.transform.SetParent(transform, false);
        var canvas = overlay.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above every other overlay (the storm door's interlude uses 120), since the briefing
        // card itself points the player here.
        canvas.sortingOrder = 200;

        var scaler = overlay.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        overlay.AddComponent<GraphicRaycaster>();

        // The backdrop catches clicks, so nothing under the paused game reacts.
        var backdrop = CreatePanel("Backdrop", overlay.transform, new Color(0.01f, 0.015f, 0.025f, 0.85f));
        var backdropRt = backdrop.GetComponent<RectTransform>();
        backdropRt.anchorMin = Vector2.zero;
        backdropRt.anchorMax = Vector2.one;
        backdropRt.offsetMin = Vector2.zero;
        backdropRt.offsetMax = Vector2.zero;

        var frame = CreatePanel("Frame", backdrop.transform, new Color(0.20f, 0.14f, 0.10f, 0.98f));
        var frameRt = frame.GetComponent<RectTransform>();
        frameRt.anchorMin = new Vector2(0.5f, 0.5f);
        frameRt.anchorMax = new Vector2(0.5f, 0.5f);
        frameRt.sizeDelta = new Vector2(980f, 760f);

        var paper = CreatePanel("Paper", frame.transform, new Color(0.92f, 0.87f, 0.76f, 1f));
        var paperRt = paper.GetComponent<RectTransform>();
        paperRt.anchorMin = Vector2.zero;
        paperRt.anchorMax = Vector2.one;
        paperRt.offsetMin = new Vector2(12f, 12f);
        paperRt.offsetMax = new Vector2(-12f, -12f);

        var title = CreateText("Title", paper.transform, uiFont, "ПАУЗА · ЖУРНАЛ СМОТРИТЕЛЯ", 30,
            new Color(0.16f, 0.11f, 0.08f, 1f), TextAnchor.UpperCenter);
        title.fontStyle = FontStyle.Bold;
        var titleRt = title.GetComponent<RectTransform>();
        titleRt.anchorMin = new Vector2(0f, 1f);
        titleRt.anchorMax = new Vector2(1f, 1f);
        titleRt.pivot = new Vector2(0.5f, 1f);
        titleRt.anchoredPosition = new Vector2(0f, -24f);
        titleRt.sizeDelta = new Vector2(-40f, 46f);

        var body = CreateText("Body", paper.transform, uiFont, JournalBody, 21,
            new Color(0.20f, 0.15f, 0.10f, 1f), TextAnchor.UpperLeft);
        var bodyRt = body.GetComponent<RectTransform>();
        bodyRt.anchorMin = Vector2.zero;
        bodyRt.anchorMax = Vector2.one;
        // The bottom inset clears the resume button (22 + 52 px), the top one the title.
        bodyRt.offsetMin = new Vector2(40f, 92f);
        bodyRt.offsetMax = new Vector2(-40f, -86f);

        var resume = CreatePanel("ResumeButton", paper.transform, new Color(0.56f, 0.38f, 0.18f, 1f));
        var resumeRt = resume.GetComponent<RectTransform>();
        resumeRt.anchorMin = new Vector2(0.5f, 0f);
        resumeRt.anchorMax = new Vector2(0.5f, 0f);
        resumeRt.pivot = new Vector2(0.5f, 0f);
        resumeRt.anchoredPosition = new Vector2(0f, 22f);
        resumeRt.sizeDelta = new Vector2(300f, 52f);

        // The cursor is free while the journal is open, so it can also be closed by mouse.
        var resumeBtn = resume.AddComponent<Button>();
        resumeBtn.targetGraphic = resume.GetComponent<Image>();
        resumeBtn.onClick.AddListener(Close);

        var resumeLabel = CreateText("ResumeLabel", resume.transform, uiFont, "Вернуться в игру [Esc]", 24,
            Color.white, TextAnchor.MiddleCenter);
        resumeLabel.fontStyle = FontStyle.Bold;
        var resumeLabelRt = resumeLabel.GetComponent<RectTransform>();
        resumeLabelRt.anchorMin = Vector2.zero;
        resumeLabelRt.anchorMax = Vector2.one;
        resumeLabelRt.offsetMin = Vector2.zero;
        resumeLabelRt.offsetMax = Vector2.zero;
    }

    private static GameObject CreatePanel(string name, Transform parent, Color c)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        go.GetComponent<Image>().color = c;
        return go;
    }

    private static Text CreateText(string name, Transform parent, Font font, string text, int size, Color c,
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

    private static void EnsureEventSystem()
    {
        // A scene with no menu of its own may have none, and without one the resume button gets
        // no clicks.
        if (EventSystem.current != null) return;

        var go = new GameObject("EventSystem");
        go.AddComponent<EventSystem>();
        go.AddComponent<InputSystemUIInputModule>();
    }
}
