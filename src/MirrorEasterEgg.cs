/*
 * Runs a mirror scene. On activation it locks the player's input, ducks the music and fades
 * through the player's interaction UI. It then swaps the player camera for a mirror camera and
 * light and shows a code-built overlay with speak and exit buttons. Speaking shows a random line
 * for the current keeper, avoiding an immediate repeat, plays a matching voice clip if one exists,
 * and clears the text after a delay. Exiting undoes these steps and unlocks input last. isOpen and
 * isTransitioning together keep entry and exit from overlapping.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Пасхалка: зеркало в комнате смотрителя. Смотря в него, можно посмотреть
/// и послушать смотрителя с его пословицами: старого или сменщика,
/// в зависимости от сохранённого прогресса.
/// 
/// При активации основная камера выключается, включается отдельная камера
/// с головой смотрителя, а текст и кнопки выводятся через отдельный Canvas.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Interactable))]
public sealed class MirrorEasterEgg : MonoBehaviour
{
    /// <summary>
    /// Кто смотрит в зеркало.
    /// </summary>
    public enum KeeperIdentity
    {
        /// <summary>
        /// Values are explicit, so reordering members does not change choices already serialized as
        /// integers.
        /// </summary>
        OldKeeper = 0,
        YoungKeeper = 1,
    }

    [Header("Кто смотрит в зеркало")]
    [InspectorName("Текущий смотритель")]
    public KeeperIdentity currentKeeper = KeeperIdentity.OldKeeper;
    [InspectorName("Синхронизировать с сохранением")]
    public bool syncWithSave = true;

    [Header("Сцена зеркала (тёмная комната)")]
    [InspectorName("Камера зеркала")]
    public Camera mirrorCamera;
    [InspectorName("Рендерер головы")]
    public Renderer headRenderer;
    [InspectorName("Материал / текстура старого")]
    public Texture2D oldKeeperTexture;
    [InspectorName("Материал / текстура молодого")]
    public Texture2D youngKeeperTexture;
    [InspectorName("Свет перед головой (необяз.)")]
    public Light mirrorLight;

    [Header("Озвучка (необязательно, по индексам фраз)")]
    [InspectorName("AudioSource для реплик")]
    public AudioSource voiceAudioSource;
    [InspectorName("Озвучка старого смотрителя")]
    public AudioClip[] oldKeeperVoiceClips;
    [InspectorName("Озвучка сменщика")]
    public AudioClip[] youngKeeperVoiceClips;

    [Header("События")]
    public UnityEvent onMirrorEntered;
    public UnityEvent onMirrorExited;

    [Range(0f, 1f)]
    [InspectorName("Громкость музыки в зеркале")]
    public float mirrorMusicDuckVolume = 0.16f;

    [Header("Анимация головы в темноте")]
    [InspectorName("Лёгкое покачивание")]
    public bool subtleIdleMotion = true;
    [InspectorName("Амплитуда поворота")]
    public float swayAngle = 1.0f;
    [InspectorName("Скорость покачивания")]
    public float swaySpeed = 1.1f;

    [Header("Фейд")]
    [Min(0.05f)]
    public float fadeDuration = 0.35f;

    [Header("Реплики старого смотрителя (пословицы)")]
    [TextArea(2, 4)]
    public string[] oldKeeperLines = new[]
    {
        "Без труда не вытащишь и рыбку из пруда... Знаешь, я и сам своего рода философ.",
        "Семь раз отмерь — один раз отрежь.",
        "Любишь кататься — люби и маяк чистить.",
        "Делу время, потехе час. Иди керосин подливай.",
        "Тише едешь — дальше от скал будешь.",
        "Мама всегда говорила, что я стану хорошим актёром... Вот, репетирую перед зеркалом."
    };

    [Header("Реплики сменщика (метаирония)")]
    [TextArea(2, 4)]
    public string[] youngKeeperLines = new[]
    {
        "Слава богу, здесь всегда пасмурно. На солнце я бы начал блестеть.",
        "Я — возмездие. Я — ночь... Ладно, я просто дежурю на маяке.",
        "Огромный прожектор в небе... Подождите, это не Бэт-сигнал.",
        "Только не спрашивай, нравится ли мне твоя стряпня.",
        "Усы вроде ничего. Но мне кажется, я уже играл в этом фильме."
    };

    [Header("Показ цитаты")]
    [Min(0.5f)]
    [InspectorName("Время показа цитаты (сек)")]
    public float quoteDuration = 3.0f;
    private Interactable interactable;
    private KeeperInteraction activeInteraction;
    private KeeperController activeController;
    private KeeperInteractionUI interactionUI;
    private Camera playerCamera;

    private Canvas overlayCanvas;
    private Text quoteText;
    private Button speakButton;
    private Button exitButton;
    /// <summary>
    /// Index of the last shown line, or -1 for none. It is used to avoid repeats and is reset on
    /// each keeper change and each entry.
    /// </summary>
    private int lastLineIndex = -1;

    private bool isOpen;
    /// <summary>
    /// True while either the enter or the exit coroutine runs; it blocks new entries and exits.
    /// </summary>
    private bool isTransitioning;

    /// <summary>
    /// Local rotation captured in Awake; the sway is applied as an offset to it each frame, so it
    /// never accumulates.
    /// </summary>
    private Quaternion headBaseRotation;
    private bool headRotationCaptured;
    /// <summary>
    /// Per-instance copy of the head material, created lazily and destroyed in OnDestroy.
    /// </summary>
    private Material runtimeHeadMaterial;

    private Coroutine hideQuoteCoroutine;

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        // Activation is forced on and the Interactable's own fade is turned off; the enter and
        // exit routines call FadeTo themselves.
        interactable.allowActivate = true;
        interactable.useFadeOnActivate = false;
        interactable.onActivate.AddListener(HandleActivated);

        if (mirrorCamera != null)
        {
            // Mirror camera and light start off and are switched on only while the mirror view is
            // open.
            mirrorCamera.enabled = false;
        }

        if (mirrorLight != null)
        {
            mirrorLight.enabled = false;
        }

        if (headRenderer != null)
        {
            headBaseRotation = headRenderer.transform.localRotation;
            headRotationCaptured = true;
        }

        // Стартовое состояние смотрителя: сначала из GameManager (он грузит из PlayerPrefs),
        // резерв — напрямую из PlayerPrefs, если GameManager ещё не успел инициализироваться.
        if (syncWithSave)
        {
            // Only a stored value of exactly 1 counts as unlocked.
            bool young = GameManager.Instance != null
                ? GameManager.Instance.IsYoungKeeperUnlocked
                : PlayerPrefs.GetInt("LH_YoungKeeperUnlocked", 0) == 1;

            SetYoungKeeper(young);
        }
    }

    private void OnDestroy()
    {
        // Releases the ducking in case the object is destroyed while the mirror is open, because
        // its coroutines stop with it.
        if (GameMusicPlayer.Instance != null)
        {
            GameMusicPlayer.Instance.SetDucking(false);
        }

        if (interactable != null)
        {
            interactable.onActivate.RemoveListener(HandleActivated);
        }

        if (runtimeHeadMaterial != null)
        {
            Destroy(runtimeHeadMaterial);
        }
    }

    private void Update()
    {
        if (!isOpen)
        {
            return;
        }

        if (subtleIdleMotion && headRenderer != null && headRotationCaptured)
        {
            // Unscaled time keeps the sway moving even when Time.timeScale is 0. The 0.7 rate
            // keeps yaw and pitch out of step.
            float t = Time.unscaledTime * swaySpeed;
            float yaw = Mathf.Sin(t) * swayAngle;
            float pitch = Mathf.Cos(t * 0.7f) * (swayAngle * 0.5f);
            headRenderer.transform.localRotation = headBaseRotation * Quaternion.Euler(pitch, yaw, 0f);
        }
    }

    /// <summary>
    /// Можно дёрнуть из скрипта или из игрового события.
    /// </summary>
    public void SetKeeper(KeeperIdentity identity)
    {
        currentKeeper = identity;
        // Reset so the repeat check does not compare against an index from the other keeper's
        // list.
        lastLineIndex = -1;
        ApplyKeeperTexture();
    }

    /// <summary>
    /// Удобный bool-вариант для UnityEvent: true — сменщик, false — старый смотритель.
    /// </summary>
    public void SetYoungKeeper(bool isYoung)
    {
        SetKeeper(isYoung ? KeeperIdentity.YoungKeeper : KeeperIdentity.OldKeeper);
    }

    private void HandleActivated(KeeperInteraction interaction)
    {
        // Activation is ignored while open or mid-transition, so repeated presses cannot start a
        // second routine.
        if (isOpen || isTransitioning || interaction == null)
        {
            return;
        }

        activeInteraction = interaction;
        activeController = interaction.GetComponent<KeeperController>();
        // Each lookup falls back: the interaction's UI, then the first KeeperInteractionUI in the
        // scene; the view camera, then the controller's camera, then Camera.main. Any of these may
        // stay null, and the routines skip null ones.
        interactionUI = interaction.interactionUI != null
            ? interaction.interactionUI
            : FindFirstObjectByType<KeeperInteractionUI>();

        playerCamera = interaction.viewCamera != null
            ? interaction.viewCamera
            : activeController != null ? activeController.playerCamera : Camera.main;

        StartCoroutine(EnterMirrorRoutine());
    }

    private IEnumerator EnterMirrorRoutine()
    {
        isTransitioning = true;

        // Input is locked before any fade and released only at the end of the exit routine.
        if (activeController != null)
        {
            activeController.SetInputLocked(true);
        }

        // Приглушаем основную музыку на время просмотра зеркала.
        if (GameMusicPlayer.Instance != null)
        {
            GameMusicPlayer.Instance.SetDucking(true, mirrorMusicDuckVolume);
        }

        if (interactionUI != null)
        {
            // The camera swap and overlay setup happen only after FadeTo(1f, ...) finishes;
            // FadeTo(0f, ...) runs after the view is ready.
            yield return interactionUI.FadeTo(1f, fadeDuration);
        }

        ApplyKeeperTexture();
        EnsureOverlayUI();

        if (playerCamera != null)
        {
            playerCamera.enabled = false;
        }

        if (mirrorCamera != null)
        {
            mirrorCamera.enabled = true;
        }

        if (mirrorLight != null)
        {
            mirrorLight.enabled = true;
        }

        // Each visit starts with empty text and no pending hide timer from an earlier visit.
        lastLineIndex = -1;
        if (hideQuoteCoroutine != null)
        {
            StopCoroutine(hideQuoteCoroutine);
            hideQuoteCoroutine = null;
        }

        if (quoteText != null)
        {
            quoteText.text = string.Empty;
        }

        if (overlayCanvas != null)
        {
            overlayCanvas.gameObject.SetActive(true);
        }

        // The cursor is freed so the overlay buttons can be clicked; exit locks and hides it
        // again.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // isOpen is set before the fade back, so the sway runs during it, but ExitMirror still
        // refuses until isTransitioning clears.
        isOpen = true;
        onMirrorEntered?.Invoke();

        if (interactionUI != null)
        {
            yield return interactionUI.FadeTo(0f, fadeDuration);
        }

        isTransitioning = false;
    }

    public void SaySomething()
    {
        bool young = currentKeeper == KeeperIdentity.YoungKeeper;
        string[] lines = young ? youngKeeperLines : oldKeeperLines;
        // Does nothing before the overlay exists, since quoteText is null until then, or when the
        // list is empty.
        if (lines == null || lines.Length == 0 || quoteText == null)
        {
            return;
        }

        int index = 0;
        // Rerolls until the index differs from the last one. With two lines and the last one at
        // index 0, it always picks 1. With a single line, index 0 is always used.
        if (lines.Length > 1)
        {
            do
            {
                index = Random.Range(0, lines.Length);
            } while (index == lastLineIndex);
        }

        lastLineIndex = index;
        quoteText.text = lines[index];

        float clipLength = PlayVoiceClip(young ? youngKeeperVoiceClips : oldKeeperVoiceClips, index);

        // Shows the quote for the longer of quoteDuration and the clip length plus 0.4 s. For
        // example, quoteDuration 3 with a 4.2 s clip gives 4.6 s; with no clip it gives 3 s.
        float displayTime = Mathf.Max(quoteDuration, clipLength > 0f ? clipLength + 0.4f : 0f);

        // The old timer is stopped so an earlier quote's timer cannot blank the new quote early.
        if (hideQuoteCoroutine != null)
        {
            StopCoroutine(hideQuoteCoroutine);
        }

        hideQuoteCoroutine = StartCoroutine(HideQuoteAfterDelayRoutine(displayTime));
    }

    private IEnumerator HideQuoteAfterDelayRoutine(float delay)
    {
        // Realtime wait, so the delay is unaffected by timeScale.
        yield return new WaitForSecondsRealtime(delay);

        if (quoteText != null)
        {
            quoteText.text = string.Empty;
        }

        hideQuoteCoroutine = null;
    }

    private float PlayVoiceClip(AudioClip[] clips, int index)
    {
        // A missing array, an out-of-range index or a null slot returns 0 and plays nothing, so
        // clip arrays may be shorter than the line arrays.
        if (clips == null || index < 0 || index >= clips.Length || clips[index] == null)
        {
            return 0f;
        }

        if (voiceAudioSource == null)
        {
            // Reuses an AudioSource on this object or adds one; spatialBlend 0 makes it fully 2D.
            voiceAudioSource = GetComponent<AudioSource>();
            if (voiceAudioSource == null)
            {
                voiceAudioSource = gameObject.AddComponent<AudioSource>();
            }

            voiceAudioSource.playOnAwake = false;
            voiceAudioSource.spatialBlend = 0f;
        }

        // Stopping first makes a new line cut off the previous clip.
        voiceAudioSource.Stop();
        voiceAudioSource.clip = clips[index];
        voiceAudioSource.Play();
        return clips[index].length;
    }

    public void ExitMirror()
    {
        if (!isOpen || isTransitioning)
        {
            return;
        }

        StartCoroutine(ExitMirrorRoutine());
    }

    private IEnumerator ExitMirrorRoutine()
    {
        isTransitioning = true;

        if (interactionUI != null)
        {
            yield return interactionUI.FadeTo(1f, fadeDuration);
        }

        // Cleanup runs only after FadeTo(1f, ...) finishes, mirroring the entry order.
        if (hideQuoteCoroutine != null)
        {
            StopCoroutine(hideQuoteCoroutine);
            hideQuoteCoroutine = null;
        }

        if (voiceAudioSource != null)
        {
            voiceAudioSource.Stop();
        }

        if (quoteText != null)
        {
            quoteText.text = string.Empty;
        }

        if (overlayCanvas != null)
        {
            overlayCanvas.gameObject.SetActive(false);
        }

        if (mirrorCamera != null)
        {
            mirrorCamera.enabled = false;
        }

        if (mirrorLight != null)
        {
            mirrorLight.enabled = false;
        }

        if (playerCamera != null)
        {
            playerCamera.enabled = true;
        }

        // Sets a locked, hidden cursor whatever the cursor state was before entry.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        isOpen = false;

        if (GameMusicPlayer.Instance != null)
        {
            GameMusicPlayer.Instance.SetDucking(false);
        }

        onMirrorExited?.Invoke();

        if (interactionUI != null)
        {
            yield return interactionUI.FadeTo(0f, fadeDuration);
        }

        // Input is unlocked after the final fade, as the last step before isTransitioning clears.
        if (activeController != null)
        {
            activeController.SetInputLocked(false);
        }

        isTransitioning = false;
    }

    private void ApplyKeeperTexture()
    {
        if (headRenderer == null)
        {
            return;
        }

        Texture2D keeperTexture = currentKeeper == KeeperIdentity.YoungKeeper
            ? youngKeeperTexture
            : oldKeeperTexture;

        // With no texture for the current keeper, the head stays as it was.
        if (keeperTexture == null)
        {
            return;
        }

        // Лениво создаём инстанс материала, чтобы не трогать общий ассет проекта.
        if (runtimeHeadMaterial == null)
        {
            // Only this renderer gets the copy; other renderers sharing the original material keep
            // it.
            runtimeHeadMaterial = new Material(headRenderer.sharedMaterial);
            headRenderer.sharedMaterial = runtimeHeadMaterial;
        }

        // URP Lit использует _BaseMap, встроенные шейдеры — _MainTex. Ставим в оба,
        // чтобы текстура применилась независимо от шейдера материала головы.
        if (runtimeHeadMaterial.HasProperty("_BaseMap"))
        {
            runtimeHeadMaterial.SetTexture("_BaseMap", keeperTexture);
        }

        if (runtimeHeadMaterial.HasProperty("_MainTex"))
        {
            runtimeHeadMaterial.SetTexture("_MainTex", keeperTexture);
        }
    }

    /// <summary>
    /// Строит overlay-Canvas, кнопки и текст через код, чтобы не возиться с префабом в инспекторе.
    /// </summary>
    private void EnsureOverlayUI()
    {
        // The overlay is built once, on the first entry; later entries reuse it by toggling its
        // active state.
        if (overlayCanvas != null)
        {
            return;
        }

        GameObject canvasObject = new GameObject("MirrorEasterEgg_UI");
        overlayCanvas = canvasObject.AddComponent<Canvas>();
        overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sorting order 50 draws it above screen-space overlay canvases with a lower order.
        overlayCanvas.sortingOrder = 50;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // With ScaleWithScreenSize and a 1920x1080 reference, the pixel sizes and offsets below
        // are in reference pixels and scale with the screen.
        scaler.referenceResolution = new Vector2(1920f, 1080f);

        canvasObject.AddComponent<GraphicRaycaster>();

        // Tries one built-in font name and uses the other when the first returns null.
        Font uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null)
        {
            uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
        }

        GameObject textObject = new GameObject("QuoteText");
        textObject.transform.SetParent(canvasObject.transform, false);
        quoteText = textObject.AddComponent<Text>();
        quoteText.font = uiFont;
        quoteText.fontSize = 26;
        quoteText.alignment = TextAnchor.MiddleCenter;
        quoteText.color = new Color(0.92f, 0.9f, 0.84f, 1f);
        quoteText.horizontalOverflow = HorizontalWrapMode.Wrap;
        quoteText.verticalOverflow = VerticalWrapMode.Overflow;

        Outline outline = textObject.AddComponent<Outline>();
        outline.effectColor = new Color(0f, 0f, 0f, 0.9f);
        outline.effectDistance = new Vector2(2f, -2f);

        RectTransform textRect = quoteText.rectTransform;
        // The text fills a band from 8% to 92% of the width and 3% to 13% of the height; zero
        // offsets make it stretch exactly to those anchors.
        textRect.anchorMin = new Vector2(0.08f, 0.03f);
        textRect.anchorMax = new Vector2(0.92f, 0.13f);
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        // Both buttons sit 28 px from the left edge; speak is 28 px down and exit 86 px down,
        // which leaves a 12 px gap below the 46 px speak button.
        speakButton = CreateButton(canvasObject.transform, "SpeakButton", "Сказать что-то", uiFont,
            new Vector2(28f, -28f));
        speakButton.onClick.AddListener(SaySomething);

        exitButton = CreateButton(canvasObject.transform, "ExitButton", "Назад", uiFont,
            new Vector2(28f, -86f));
        // Clicks during a transition reach ExitMirror, which ignores them.
        exitButton.onClick.AddListener(ExitMirror);
    }

    private static Button CreateButton(Transform parent, string name, string label, Font font, Vector2 anchoredPos)
    {
        GameObject buttonObject = new GameObject(name);
        buttonObject.transform.SetParent(parent, false);

        Image image = buttonObject.AddComponent<Image>();
        image.color = new Color(0.10f, 0.10f, 0.12f, 0.85f);

        Button button = buttonObject.AddComponent<Button>();
        ColorBlock colors = button.colors;
        colors.normalColor = new Color(0.12f, 0.12f, 0.14f, 0.88f);
        colors.highlightedColor = new Color(0.24f, 0.24f, 0.28f, 0.95f);
        colors.pressedColor = new Color(0.35f, 0.35f, 0.40f, 1f);
        button.colors = colors;

        RectTransform rect = buttonObject.GetComponent<RectTransform>();
        // Anchors and pivot at the top left make anchoredPosition the offset of the button's
        // top-left corner from the screen's top left, so a negative y moves it down.
        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        rect.sizeDelta = new Vector2(220f, 46f);
        rect.anchoredPosition = anchoredPos;

        GameObject textObject = new GameObject("Label");
        textObject.transform.SetParent(buttonObject.transform, false);
        Text text = textObject.AddComponent<Text>();
        text.font = font;
        text.text = label;
        text.fontSize = 22;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = new Color(0.92f, 0.9f, 0.84f, 1f);
        RectTransform textRect = text.rectTransform;
        // The label stretches over the whole button.
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        return button;
    }
}
