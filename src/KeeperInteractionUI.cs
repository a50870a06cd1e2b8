using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Экран смотрителя поверх сцены: подсказка к предмету в центре экрана, полоска удержания E
/// и чёрная шторка для затемнений. Холст строится из кода, префаб не нужен.
/// </summary>
[DisallowMultipleComponent]
public sealed class KeeperInteractionUI : MonoBehaviour
{
    private KeeperInteraction interaction;
    private Image fadeImage;
    private Text promptText;
    private GameObject progressRoot;
    private RectTransform progressFill;

    private void Awake()
    {
        // Built in Awake, not Start: KeeperInteraction creates this component and may fade on the
        // very next frame.
        BuildUI();
    }

    /// <summary>
    /// LateUpdate, so the prompt shows the focus KeeperInteraction found in this frame's Update.
    /// </summary>
    private void LateUpdate()
    {
        // Looked up again while missing, so a keeper spawned after this UI is still picked up.
        if (interaction == null)
        {
            interaction = FindFirstObjectByType<KeeperInteraction>();
        }

        // The journal draws over the scene, so the prompt and the bar step aside while it is open.
        bool show = interaction != null && !JournalMenuUI.IsOpen;

        string label = show ? GetPromptLabel(interaction) : string.Empty;
        if (promptText.text != label)
        {
            promptText.text = label;
        }

        float progress = show ? interaction.HoldProgress : 0f;
        bool showBar = progress > 0f;
        if (progressRoot.activeSelf != showBar)
        {
            progressRoot.SetActive(showBar);
        }
        if (showBar)
        {
            progressFill.anchorMax = new Vector2(Mathf.Clamp01(progress), 1f);
        }
    }

    /// <summary>
    /// Moves the black screen from its current alpha to the target. Callers yield on it. Scaled time,
    /// like the WaitForSeconds KeeperInteraction falls back to when there is no UI.
    /// </summary>
    public IEnumerator FadeTo(float alpha, float seconds)
    {
        float from = fadeImage.color.a;
        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            SetFadeAlpha(Mathf.Lerp(from, alpha, Mathf.Clamp01(t / seconds)));
            yield return null;
        }
        // Also the whole fade when seconds ≤ 0, and the exact end value after the last step.
        SetFadeAlpha(alpha);
    }

    private void SetFadeAlpha(float alpha)
    {
        fadeImage.color = new Color(0f, 0f, 0f, Mathf.Clamp01(alpha));
    }

    /// <summary>
    /// The furnace and the storm door word their own prompts, because what E does there depends on
    /// their state. Other items show their name with the keys they accept.
    /// </summary>
    private static string GetPromptLabel(KeeperInteraction actor)
    {
        Interactable item = actor.FocusedItem;
        if (item == null)
        {
            return string.Empty;
        }

        HearthFurnace furnace = item.GetComponent<HearthFurnace>();
        if (furnace != null)
        {
            return furnace.GetPromptLabel(actor);
        }

        StormDoorInteractable door = item.GetComponent<StormDoorInteractable>();
        if (door != null)
        {
            return door.GetPromptLabel();
        }

        // An empty name hides the prompt, as the chair does once the keeper has sat down.
        if (string.IsNullOrEmpty(item.displayName))
        {
            return string.Empty;
        }

        string label = item.displayName;
        if (item.allowActivate)
        {
            label += "  [E]";
        }
        // With something in hand, F drops it instead of picking up, so the hint is left out.
        if (item.allowPickup && actor.HeldItem == null)
        {
            label += "  [F] — взять";
        }
        return label;
    }

    private void BuildUI()
    {
        // Unity versions ship different built-in font names, so the second name is a fallback.
        Font uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null)
        {
            uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
        }

        GameObject canvasGo = new GameObject("KeeperInteractionCanvas");
        // Parented to this object so the overlay goes away with it.
        canvasGo.transform.SetParent(transform, false);
        Canvas canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the mirror's canvas (50), so the black screen covers its buttons while fading, and
        // below the ending and storm transition overlays, which draw their own black.
        canvas.sortingOrder = 60;

        CanvasScaler scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;

        GameObject promptGo = new GameObject("InteractionPrompt", typeof(RectTransform), typeof(Text));
        promptGo.transform.SetParent(canvasGo.transform, false);
        RectTransform promptRt = promptGo.GetComponent<RectTransform>();
        // Just under the screen centre, where the keeper is looking.
        promptRt.anchorMin = new Vector2(0.5f, 0.5f);
        promptRt.anchorMax = new Vector2(0.5f, 0.5f);
        promptRt.anchoredPosition = new Vector2(0f, -70f);
        promptRt.sizeDelta = new Vector2(1100f, 40f);
        promptText = promptGo.GetComponent<Text>();
        promptText.font = uiFont;
        promptText.fontSize = 22;
        promptText.alignment = TextAnchor.MiddleCenter;
        promptText.color = new Color(0.95f, 0.92f, 0.85f, 1f);
        // Raycasts are off on every graphic here so the overlay never blocks clicks.
        promptText.raycastTarget = false;
        promptText.text = string.Empty;
        // Keeps the prompt readable against the bright fire and the pale walls.
        Outline outline = promptGo.AddComponent<Outline>();
        outline.effectColor = new Color(0f, 0f, 0f, 0.85f);
        outline.effectDistance = new Vector2(1.5f, -1.5f);

        progressRoot = new GameObject("HoldProgress", typeof(RectTransform), typeof(Image));
        progressRoot.transform.SetParent(canvasGo.transform, false);
        RectTransform barRt = progressRoot.GetComponent<RectTransform>();
        barRt.anchorMin = new Vector2(0.5f, 0.5f);
        barRt.anchorMax = new Vector2(0.5f, 0.5f);
        barRt.anchoredPosition = new Vector2(0f, -105f);
        barRt.sizeDelta = new Vector2(260f, 12f);
        Image barImg = progressRoot.GetComponent<Image>();
        barImg.color = new Color(0f, 0f, 0f, 0.55f);
        barImg.raycastTarget = false;

        GameObject fillGo = new GameObject("Fill", typeof(RectTransform), typeof(Image));
        fillGo.transform.SetParent(progressRoot.transform, false);
        progressFill = fillGo.GetComponent<RectTransform>();
        // The fill grows from the left edge: its right anchor follows the progress.
        progressFill.anchorMin = Vector2.zero;
        progressFill.anchorMax = new Vector2(0f, 1f);
        progressFill.offsetMin = Vector2.zero;
        progressFill.offsetMax = Vector2.zero;
        Image fillImg = fillGo.GetComponent<Image>();
        fillImg.color = new Color(1f, 0.78f, 0.38f, 0.95f);
        fillImg.raycastTarget = false;
        progressRoot.SetActive(false);

        // Last child, so the black screen draws over the prompt and the bar.
        GameObject fadeGo = new GameObject("Fade", typeof(RectTransform), typeof(Image));
        fadeGo.transform.SetParent(canvasGo.transform, false);
        RectTransform fadeRt = fadeGo.GetComponent<RectTransform>();
        // Zero offsets with full anchors stretch the fade over the whole screen.
        fadeRt.anchorMin = Vector2.zero;
        fadeRt.anchorMax = Vector2.one;
        fadeRt.offsetMin = Vector2.zero;
        fadeRt.offsetMax = Vector2.zero;
        fadeImage = fadeGo.GetComponent<Image>();
        fadeImage.raycastTarget = false;
        SetFadeAlpha(0f);
    }
}
