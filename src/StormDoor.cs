/*
 * Defines two keeper interactables. A lamp's on/off flag drives its light, its flame objects and
 * one material slot. A door must be held for a set time, then plays a fade with captions and a
 * beacon dot and loads the storm scene. The door stays locked while a tasks manager exists and
 * reports unfinished tasks. Once the hold completes, the door either hands over to the keeper's
 * ActivateItem path or starts the transition itself, and LoadStormScene starts its coroutine at
 * most once. The transition builds its own overlay canvas and sprite at runtime, then locks keeper
 * input, crossfades music, exits free play and resets time scale before loading.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>Зажигание и тушение фитиля при интеракции (факел / торшер).</summary>
public sealed class OilLampToggle : MonoBehaviour
{
    [InspectorName("Источник света")]
    public Light lampLight;
    [InspectorName("Объекты огонька (вкл/выкл)")]
    public GameObject[] flameObjects;

    [Header("Материал фитиля (вкл/выкл)")]
    [InspectorName("Renderer лампы")]
    public Renderer lampRenderer;
    [InspectorName("Материал горящего фитиля")]
    public Material litMaterial;
    [InspectorName("Материал потухшего фитиля")]
    public Material unlitMaterial;
    [InspectorName("Индекс материала фитиля")]
    public int flameMaterialIndex = 1;

    [Header("Звуки (необязательно)")]
    [InspectorName("Звук зажигания")]
    public AudioClip lightOnClip;
    [InspectorName("Звук тушения")]
    public AudioClip lightOffClip;

    /// <summary>Включена ли лампа при старте.</summary>
    [InspectorName("Включена при старте")]
    public bool isLit = true;

    /// <summary>
    /// Applies the inspector's starting state, so the light, flames and material agree from the
    /// first frame.
    /// </summary>
    private void Start()
    {
        ApplyState();
    }

    /// <summary>
    /// Flips the state, then applies it. A sound is requested only when an actor is passed.
    /// </summary>
    public void Toggle(KeeperInteraction actor)
    {
        isLit = !isLit;
        ApplyState();

        if (actor != null)
        {
            AudioClip clip = isLit ? lightOnClip : lightOffClip;
            actor.PlayClip(clip, 0.85f);
        }
    }

    /// <summary>
    /// Each visual part is optional. The material swap runs only when the renderer and both
    /// materials are assigned.
    /// </summary>
    private void ApplyState()
    {
        if (lampLight != null) lampLight.enabled = isLit;

        if (flameObjects != null)
        {
            for (int i = 0; i < flameObjects.Length; i++)
            {
                if (flameObjects[i] != null) flameObjects[i].SetActive(isLit);
            }
        }

        if (lampRenderer != null && litMaterial != null && unlitMaterial != null)
        {
            // The keyword is set on the material asset itself, so every renderer sharing it sees
            // the change. It is never cleared here, because the unlit material is swapped in
            // instead.
            if (isLit) litMaterial.EnableKeyword("_EMISSION");
            // sharedMaterials returns a copy of the array, so the edited array must be assigned
            // back for the swap to take effect.
            Material[] mats = lampRenderer.sharedMaterials;
            // An index outside the renderer's material count skips the swap without any error.
            if (flameMaterialIndex >= 0 && flameMaterialIndex < mats.Length)
            {
                mats[flameMaterialIndex] = isLit ? litMaterial : unlitMaterial;
                lampRenderer.sharedMaterials = mats;
            }
        }
    }
}

/// <summary>Дверь грозовой ночи: интеракция с удержанием, свой переход со сценой грозы и маяком.</summary>
[DisallowMultipleComponent]
public sealed class StormDoorInteractable : MonoBehaviour
{
    [Header("Transition")]
    [InspectorName("Сцена шторма")]
    public string targetSceneName = "StormSplitLevel";
    [InspectorName("Время удержания (сек)")]
    [Min(0.2f)] public float holdSeconds = 1.2f;
    [InspectorName("Подсказка")]
    public string promptLabel = "Выйти в шторм (удерживать [E])";

    /// <summary>
    /// Accumulated hold time. After triggering it stays pinned at holdSeconds.
    /// </summary>
    private float holdTimer;
    private bool triggered;
    /// <summary>
    /// Guards LoadStormScene so the transition coroutine starts only once, even if it is called
    /// from several paths.
    /// </summary>
    private bool loadingStarted;

    /// <summary>
    /// Divides by at least 0.2. For example, 0.6 s held of 1.2 gives 0.5.
    /// </summary>
    public float HoldProgress => Mathf.Clamp01(holdTimer / Mathf.Max(0.2f, holdSeconds));

    /// <summary>
    /// With no tasks manager in the scene, the door is always unlocked until it has been triggered.
    /// </summary>
    public bool CanHoldActivate() => !triggered && (KeeperTasksManager.Instance == null || KeeperTasksManager.Instance.AreAllTasksDone);

    /// <summary>
    /// While tasks remain, the manager's locked hint replaces the hold prompt.
    /// </summary>
    public string GetPromptLabel()
    {
        if (KeeperTasksManager.Instance != null && !KeeperTasksManager.Instance.AreAllTasksDone)
        {
            return KeeperTasksManager.Instance.GetDoorLockedHint();
        }
        return promptLabel;
    }

    /// <summary>
    /// Meant to be called each frame while the key is held. When the hold completes, an
    /// Interactable with allowActivate set is handed to the actor. Otherwise the scene transition
    /// starts directly, and either way this runs once.
    /// </summary>
    public void ProcessHoldActivate(KeeperInteraction actor, float deltaTime)
    {
        if (triggered) return;

        holdTimer += deltaTime;
        if (holdTimer >= holdSeconds)
        {
            triggered = true;
            holdTimer = holdSeconds;
            Interactable interactable = GetComponent<Interactable>();
            if (actor != null && interactable != null && interactable.allowActivate)
            {
                actor.ActivateItem(interactable);
                return;
            }

            LoadStormScene(actor);
        }
    }

    /// <summary>
    /// Resets only before triggering, so a completed hold keeps its full progress bar.
    /// </summary>
    public void ResetHoldActivate()
    {
        if (!triggered)
        {
            holdTimer = 0f;
        }
    }

    public void LoadStormScene(KeeperInteraction actor)
    {
        if (loadingStarted) return;
        loadingStarted = true;

        StartCoroutine(StormNarrativeTransitionRoutine(actor));
    }

    private IEnumerator StormNarrativeTransitionRoutine(KeeperInteraction actor)
    {
        // 0) Заблокировать ввод у текущего смотрителя, чтобы он не дёргался во время перехода.
        if (actor != null)
        {
            // Keeper input is locked for the rest of the scene, and nothing in this routine
            // unlocks it.
            KeeperController keeper = actor.GetComponent<KeeperController>();
            if (keeper != null) keeper.SetInputLocked(true);
        }

        // 1) Смена музыки на тихий вариант. Если плеера нет — просто пойдём дальше.
        if (GameMusicPlayer.Instance != null) GameMusicPlayer.Instance.CrossfadeToOpenSeaDark(2f);

        // 2) Оверлейный холст поверх всей сцены — затемняем и показываем подпись.
        (Image bgImg, Text captionTxt, Text footnoteTxt, Image beaconImg) = BuildNarrativeOverlay();

        // 3) Плавное затемнение экрана.
        float t = 0f;
        // Fades the overlay to near-black over 0.8 s.
        while (t < 0.8f)
        {
            t += Time.deltaTime;
            bgImg.color = new Color(0.010f, 0.012f, 0.020f, Mathf.Clamp01(t / 0.8f));
            yield return null;
        }
        bgImg.color = new Color(0.010f, 0.012f, 0.020f, 1f);

        // 4) Подписи, вторая — со сноской внизу.
        yield return ShowCaptionRoutine(captionTxt, null,
            "В эту ночь на остров опустился шторм —\nа вместе со штормом пришло и чудовище...", 0.7f, 2.6f, 0.7f);
        yield return new WaitForSeconds(0.2f);
        footnoteTxt.text = "* здесь должна была быть битва, но я не успел :)";
        yield return ShowCaptionRoutine(captionTxt, footnoteTxt,
            "Долгие часы старик отгонял чудовище светом маяка.\nСилы были уже на исходе...", 0.7f, 3.0f, 0.7f);
        yield return new WaitForSeconds(0.25f);

        // 5) Финальная подпись + маленькая мерцающая точка лодки.
        yield return ShowBoatBeaconAndCaptionRoutine(beaconImg, captionTxt,
            "И вдруг сквозь бурю он заметил огонёк лодки.\nВозможно, это помощь — нужно довести их до берега и не дать свету погаснуть!");

        // 6) Выход из свободной игры через GameManager.
        if (GameManager.Instance != null) GameManager.Instance.ExitFreePlay();

        // 7) Грузим сцену.
        Time.timeScale = 1f;
        // Loading in single mode discards the current scene, including the overlay canvas built
        // here.
        SceneManager.LoadScene(targetSceneName);
    }

    /// <summary>
    /// The footnote's alpha follows the caption's at 78%. The explicit final colours also cover a
    /// zero-length fade, where the loops never run.
    /// </summary>
    private static IEnumerator ShowCaptionRoutine(Text txt, Text footnote, string message, float fadeIn, float hold, float fadeOut)
    {
        txt.text = message;
        float t = 0f;
        while (t < fadeIn)
        {
            t += Time.deltaTime;
            float a = Mathf.Clamp01(t / fadeIn);
            txt.color = new Color(0.93f, 0.87f, 0.74f, a);
            if (footnote != null) footnote.color = new Color(0.76f, 0.72f, 0.62f, a * 0.78f);
            yield return null;
        }
        txt.color = new Color(0.93f, 0.87f, 0.74f, 1f);
        if (footnote != null) footnote.color = new Color(0.76f, 0.72f, 0.62f, 0.78f);
        yield return new WaitForSeconds(hold);
        t = 0f;
        while (t < fadeOut)
        {
            t += Time.deltaTime;
            float a = 1f - Mathf.Clamp01(t / fadeOut);
            txt.color = new Color(0.93f, 0.87f, 0.74f, a);
            if (footnote != null) footnote.color = new Color(0.76f, 0.72f, 0.62f, a * 0.78f);
            yield return null;
        }
        txt.color = new Color(0.93f, 0.87f, 0.74f, 0f);
        if (footnote != null) footnote.color = new Color(0.76f, 0.72f, 0.62f, 0f);
    }

    /// <summary>
    /// The dot fades in over 0.5 s and out over the last 0.8 s. The text starts at 0.7 s, is fully
    /// visible at 1.4 s, and shares the same fade-out. For example, at t = 4.2 both fade
    /// multipliers are (4.6 − 4.2)/0.8 = 0.5.
    /// </summary>
    private static IEnumerator ShowBoatBeaconAndCaptionRoutine(Image beaconImg, Text txt, string message)
    {
        txt.text = message;
        float totalTime = 4.6f;
        float t = 0f;
        while (t < totalTime)
        {
            t += Time.deltaTime;
            float beaconAlpha = Mathf.Clamp01(t / 0.5f);
            if (t > totalTime - 0.8f) beaconAlpha *= Mathf.Clamp01((totalTime - t) / 0.8f);
            // Точка-лодка мягко мерцает и плавно проявляется поверх затемнённой сцены.
            float pulse = 0.45f + 0.55f * (0.5f + 0.5f * Mathf.Sin(t * 7.5f));
            beaconImg.color = new Color(1f, 0.83f, 0.42f, beaconAlpha * pulse);
            float scale = 0.85f + 0.25f * pulse;
            beaconImg.rectTransform.localScale = new Vector3(scale, scale, 1f);

            // Текст проявляется чуть позже, когда точка уже появилась.
            float textAlpha = 0f;
            if (t >= 0.7f)
            {
                float progress = Mathf.Clamp01((t - 0.7f) / 0.7f);
                float fadeOutMul = t > totalTime - 0.8f ? Mathf.Clamp01((totalTime - t) / 0.8f) : 1f;
                textAlpha = Mathf.Min(progress, fadeOutMul);
            }
            txt.color = new Color(0.93f, 0.87f, 0.74f, textAlpha);
            yield return null;
        }
        beaconImg.color = new Color(1f, 0.83f, 0.42f, 0f);
        txt.color = new Color(0.93f, 0.87f, 0.74f, 0f);
    }

    /// <summary>
    /// Sort order 120 draws this overlay above any canvas with a lower sorting order. Its elements
    /// all start fully transparent, and the routines fade them in.
    /// </summary>
    private static (Image, Text, Text, Image) BuildNarrativeOverlay()
    {
        Font f = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        // Falls back to the older built-in font name if the first lookup returns null.
        if (f == null) f = Resources.GetBuiltinResource<Font>("Arial.ttf");

        var root = new GameObject("StormDoorTransitionCanvas");
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 120;
        var scaler = root.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);

        // Stretched to the full screen. The other elements are its children, so they render on top
        // of the dark layer.
        var bgGo = new GameObject("BlackOverlay", typeof(RectTransform), typeof(Image));
        bgGo.transform.SetParent(root.transform, false);
        var bgRt = bgGo.GetComponent<RectTransform>();
        bgRt.anchorMin = Vector2.zero; bgRt.anchorMax = Vector2.one;
        bgRt.offsetMin = Vector2.zero; bgRt.offsetMax = Vector2.zero;
        var bgImg = bgGo.GetComponent<Image>();
        bgImg.color = new Color(0.010f, 0.012f, 0.020f, 0f);

        // Мигающая точка-лодка над подписью.
        var dotGo = new GameObject("BoatBeaconDot", typeof(RectTransform), typeof(Image));
        dotGo.transform.SetParent(bgGo.transform, false);
        var dotRt = dotGo.GetComponent<RectTransform>();
        dotRt.anchorMin = new Vector2(0.5f, 0.5f); dotRt.anchorMax = new Vector2(0.5f, 0.5f);
        // Places the dot 115 units above centre, in 1920×1080 reference units.
        dotRt.anchoredPosition = new Vector2(0f, 115f);
        dotRt.sizeDelta = new Vector2(28f, 28f);
        var dotImg = dotGo.GetComponent<Image>();
        dotImg.sprite = CreateSoftBeaconSprite();
        dotImg.color = new Color(1f, 0.83f, 0.42f, 0f);

        var txtGo = new GameObject("Caption", typeof(RectTransform), typeof(Text));
        txtGo.transform.SetParent(bgGo.transform, false);
        var txtRt = txtGo.GetComponent<RectTransform>();
        txtRt.anchorMin = Vector2.zero; txtRt.anchorMax = Vector2.one;
        // The caption fills the screen minus a 140-unit margin on each side, and centres
        // multi-line text.
        txtRt.offsetMin = new Vector2(140, 0); txtRt.offsetMax = new Vector2(-140, 0);
        var txt = txtGo.GetComponent<Text>();
        txt.font = f;
        txt.fontSize = 30;
        txt.alignment = TextAnchor.MiddleCenter;
        txt.supportRichText = true;
        txt.color = new Color(0.93f, 0.87f, 0.74f, 0f);

        // Маленькая сноска внизу экрана, курсивом.
        var footGo = new GameObject("Footnote", typeof(RectTransform), typeof(Text));
        footGo.transform.SetParent(bgGo.transform, false);
        var footRt = footGo.GetComponent<RectTransform>();
        // Anchored and pivoted at the bottom centre, 44 units above the bottom edge.
        footRt.anchorMin = new Vector2(0.5f, 0f); footRt.anchorMax = new Vector2(0.5f, 0f);
        footRt.pivot = new Vector2(0.5f, 0f);
        footRt.anchoredPosition = new Vector2(0f, 44f);
        footRt.sizeDelta = new Vector2(960f, 36f);
        var foot = footGo.GetComponent<Text>();
        foot.font = f;
        foot.fontSize = 18;
        foot.fontStyle = FontStyle.Italic;
        foot.alignment = TextAnchor.MiddleCenter;
        foot.color = new Color(0.76f, 0.72f, 0.62f, 0f);

        return (bgImg, txt, foot, dotImg);
    }

    /// <summary>Мягкая круглая точка (спрайт на прозрачном фоне без текстур из проекта).</summary>
    private static Sprite CreateSoftBeaconSprite()
    {
        const int size = 32;
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        // mid is 15.5, so no pixel sits exactly at the centre. The normalized distance d is 1 at
        // the edge midpoints.
        float mid = (size - 1) * 0.5f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = (x - mid) / mid;
                float dy = (y - mid) / mid;
                float d = Mathf.Sqrt(dx * dx + dy * dy);
                // Squaring (1 − d) gives a soft falloff. For example, at d = 0.5 the alpha is
                // 0.25, and the corners are zero.
                float a = Mathf.Clamp01(1f - d);
                a *= a;
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        }
        tex.Apply();
        // One texture pixel maps to one sprite pixel, with the pivot at the centre. The Image's
        // 28-unit size then stretches it.
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
    }
}
