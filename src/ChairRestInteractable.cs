/*
 * Runs the ending at the hearth chair. Once the young keeper is unlocked and the furnace burns,
 * activating the chair locks the player's input and glides the camera to a seat facing the fire,
 * where the head can look around within limits. It then fades to a thank-you screen and loads the
 * main menu. The Interactable's activate event calls HandleActivated, which starts
 * SitAndFinishRoutine; that coroutine fills the shared camera fields and raises isSitting, and
 * LateUpdate reads those fields every frame to place the camera. RefreshPrompt runs every frame
 * and rewrites the Interactable's label and activation flag from the unlock state, hasSatDown and
 * the furnace.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Awake relies on this attribute to find the Interactable it subscribes to.
/// </summary>
[RequireComponent(typeof(Interactable))]
public sealed class ChairRestInteractable : MonoBehaviour
{
    [Header("Точки у печи")]
    [InspectorName("Точка посадки (Sit)")]
    public Transform sitPositionPoint;
    [InspectorName("Точка взгляда (View)")]
    public Transform lookTargetPoint;
    [InspectorName("Старый стул (выключать для нового)")]
    public GameObject oldChairToDisable;
    [InspectorName("Высота глаз (смещение Y)")]
    public float eyeHeightOffset = 0f;
    [InspectorName("Время посадки (сек)")]
    [Min(0.2f)]
    public float sitDurationSeconds = 2f;
    [Header("Финальный фейд и титры")]
    [InspectorName("Пауза у огня перед фейдом (сек)")]
    public float sitWatchSeconds = 2.6f;
    [InspectorName("Длительность фейда (сек)")]
    public float fadeOutSeconds = 2.2f;
    [InspectorName("Задержка на экране благодарности (сек)")]
    public float thanksHoldSeconds = 7f;
    [InspectorName("Сцена главного меню")]
    public string mainMenuSceneName = "MainMenu";

    private Interactable interactable;
    private HearthFurnace furnace;
    /// <summary>
    /// Set on the first accepted activation and never cleared, so the chair works once per scene
    /// load.
    /// </summary>
    private bool hasSatDown;
    /// <summary>
    /// LateUpdate moves the camera only while this is true.
    /// </summary>
    private bool isSitting;
    private Transform camTransform;
    private Vector3 transStartPos;
    private Quaternion transStartRot;
    private Vector3 targetWorldPos;
    private Quaternion baseLookRot;
    /// <summary>
    /// Runs from 0 to 1 over the glide. Reaching 1 switches LateUpdate from gliding to head-look.
    /// </summary>
    private float glideProgress;
    /// <summary>
    /// Head offsets in degrees, applied on top of baseLookRot and reset to zero when a sit begins.
    /// </summary>
    private float headYaw;
    private float headPitch;

    void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.allowActivate = true;
        interactable.useFadeOnActivate = false;
        interactable.onActivate.AddListener(HandleActivated);
    }

    void Start()
    {
        // May stay null here; Update keeps retrying the lookup.
        furnace = FindFirstObjectByType<HearthFurnace>();
        if (sitPositionPoint == null)
        {
            // The first name found wins. PointPechkaView ends this list and heads the look list,
            // so if it is the only point, both fields hold the same transform and the routine aims
            // at the furnace instead.
            GameObject sitPointGo = GameObject.Find("PointPechkaSit") ?? GameObject.Find("PointSit") ?? GameObject.Find("SitPoint") ?? GameObject.Find("ChairSitPoint") ?? GameObject.Find("PointPechkaView");
            if (sitPointGo != null) sitPositionPoint = sitPointGo.transform;
        }
        if (lookTargetPoint == null)
        {
            GameObject lookPointGo = GameObject.Find("PointPechkaView") ?? GameObject.Find("PointView") ?? GameObject.Find("ViewPoint") ?? GameObject.Find("ChairViewPoint");
            if (lookPointGo != null) lookTargetPoint = lookPointGo.transform;
        }
        RefreshPrompt();
    }

    void OnDestroy()
    {
        // Unsubscribes so the Interactable's event stops calling into this destroyed component.
        if (interactable != null)
            interactable.onActivate.RemoveListener(HandleActivated);
    }

    void Update()
    {
        if (furnace == null)
        {
            // Scans the scene each frame until a furnace is found.
            furnace = FindFirstObjectByType<HearthFurnace>();
        }
        RefreshPrompt();
    }

    void LateUpdate()
    {
        if (!isSitting || camTransform == null)
        {
            return;
        }

        if (glideProgress < 1f)
        {
            // Same floor as the [Min] attribute, in case the field is set from code. Example: 2 s
            // at 60 fps advances glideProgress about 0.0083 per frame.
            float sitDuration = Mathf.Max(0.2f, sitDurationSeconds);
            glideProgress = Mathf.Clamp01(glideProgress + Time.deltaTime / sitDuration);
            // SmoothStep eases both ends. Example: glideProgress 0.25 gives t = 0.15625, and 0.5
            // gives t = 0.5.
            float t = Mathf.SmoothStep(0f, 1f, glideProgress);
            camTransform.position = Vector3.Lerp(transStartPos, targetWorldPos, t);
            camTransform.rotation = Quaternion.Slerp(transStartRot, baseLookRot, t);
            // Returning here keeps mouse look off until the glide ends.
            return;
        }

        Mouse mouse = Mouse.current;
        // Without focus or a locked cursor, the last head offsets are kept.
        if (mouse != null && Application.isFocused && Cursor.lockState == CursorLockMode.Locked)
        {
            // The scale is 0.06 degrees per pixel, so a 100-pixel sideways move turns the head 6
            // degrees. Yaw stays within ±25, and pitch allows 15 degrees up and 18 down.
            Vector2 mouseDelta = mouse.delta.ReadValue() * 0.06f;
            headYaw = Mathf.Clamp(headYaw + mouseDelta.x, -25f, 25f);
            headPitch = Mathf.Clamp(headPitch - mouseDelta.y, -15f, 18f);
        }

        camTransform.position = targetWorldPos;
        // Right-multiplying applies the offsets on the seated view's own axes.
        camTransform.rotation = baseLookRot * Quaternion.Euler(headPitch, headYaw, 0f);
    }

    private void RefreshPrompt()
    {
        if (interactable == null)
        {
            return;
        }

        bool youngUnlocked = GameManager.Instance != null && GameManager.Instance.IsYoungKeeperUnlocked;
        if (!youngUnlocked)
        {
            interactable.allowActivate = false;
            interactable.displayName = "Стул у очага";
            return;
        }

        if (hasSatDown)
        {
            interactable.allowActivate = false;
            interactable.displayName = "";
            return;
        }

        // Activation stays allowed with a cold furnace; the label explains this, and
        // HandleActivated refuses the sit.
        bool furnaceLit = furnace != null && furnace.IsBurning;
        interactable.allowActivate = true;
        interactable.displayName = furnaceLit ? "Сесть у очага" : "Стул у очага (сначала разведите огонь)";
    }

    private void HandleActivated(KeeperInteraction actor)
    {
        if (hasSatDown || actor == null)
        {
            return;
        }

        bool youngUnlocked = GameManager.Instance != null && GameManager.Instance.IsYoungKeeperUnlocked;
        if (!youngUnlocked)
        {
            return;
        }

        // With no furnace found, this check is skipped and sitting proceeds.
        if (furnace != null && !furnace.IsBurning)
        {
            return;
        }

        // Set before the coroutine starts so a second activation is rejected at once.
        hasSatDown = true;
        StartCoroutine(SitAndFinishRoutine(actor));
    }

    private IEnumerator SitAndFinishRoutine(KeeperInteraction actor)
    {
        KeeperController keeper = actor.GetComponent<KeeperController>();
        CharacterController characterController = actor.GetComponent<CharacterController>();
        // If the keeper or its camera is missing the routine ends here, yet hasSatDown stays true,
        // so the chair stays disabled.
        if (keeper == null || keeper.playerCamera == null)
        {
            yield break;
        }

        camTransform = keeper.playerCamera.transform;

        keeper.SetInputLocked(true);
        // The CharacterController is not re-enabled before the scene load.
        if (characterController != null) characterController.enabled = false;

        targetWorldPos = sitPositionPoint != null
            ? sitPositionPoint.position + Vector3.up * eyeHeightOffset
            : transform.position + Vector3.up * (1.1f + eyeHeightOffset);

        Vector3 look;
        if (lookTargetPoint != null && lookTargetPoint != sitPositionPoint)
        {
            look = lookTargetPoint.position - targetWorldPos;
            // A direction shorter than about 0.03 units has no usable heading, so the rotation
            // falls back to the sit point's or this chair's rotation.
            baseLookRot = look.sqrMagnitude > 0.001f ? Quaternion.LookRotation(look.normalized, Vector3.up) : (sitPositionPoint != null ? sitPositionPoint.rotation : transform.rotation);
        }
        else if (furnace != null)
        {
            Vector3 toFurn = furnace.transform.position - targetWorldPos;
            baseLookRot = toFurn.sqrMagnitude > 0.001f ? Quaternion.LookRotation(toFurn.normalized, Vector3.up) : (sitPositionPoint != null ? sitPositionPoint.rotation : transform.rotation);
        }
        else
        {
            baseLookRot = sitPositionPoint != null ? sitPositionPoint.rotation : transform.rotation;
        }

        // The glide starts from wherever the camera is at activation.
        transStartPos = camTransform.position;
        transStartRot = camTransform.rotation;
        glideProgress = 0f;
        headYaw = 0f;
        headPitch = 0f;
        isSitting = true;

        yield return new WaitForSeconds(sitWatchSeconds);

        // Final fade and thank-you screen.
        (Image fadeImg, Text titleTxt, Text subTxt) = BuildEndOverlay();

        float t = 0f;
        // Example: with fadeOutSeconds 2.2, text appears once alpha passes 0.35 (0.77 s) and is
        // fully opaque at alpha 0.9 (1.98 s).
        while (t < fadeOutSeconds)
        {
            t += Time.deltaTime;
            // The 0.1 floor avoids dividing by zero. With a non-positive duration the loop never
            // runs, and the lines below set the end colors directly.
            float a = Mathf.Clamp01(t / Mathf.Max(0.1f, fadeOutSeconds));
            fadeImg.color = new Color(0.01f, 0.012f, 0.02f, a);
            float textIn = Mathf.Clamp01((a - 0.35f) / 0.55f);
            titleTxt.color = new Color(0.95f, 0.89f, 0.76f, textIn);
            subTxt.color = new Color(0.78f, 0.74f, 0.64f, textIn * 0.85f);
            yield return null;
        }

        // Forces the end state even when the loop was skipped or stopped short of full.
        fadeImg.color = new Color(0.01f, 0.012f, 0.02f, 1f);
        titleTxt.color = new Color(0.95f, 0.89f, 0.76f, 1f);
        subTxt.color = new Color(0.78f, 0.74f, 0.64f, 0.85f);

        // This wait and the fade use scaled time; Time.timeScale is reset to 1 only below.
        yield return new WaitForSeconds(thanksHoldSeconds);

        // Without a GameManager, the new run is skipped and only the menu loads.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.StartNewStoryRun();
        }

        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        SceneManager.LoadScene(mainMenuSceneName);
    }

    /// <summary>
    /// Builds a new full-screen canvas on each call; nothing here destroys it, and the scene load
    /// removes it.
    /// </summary>
    private (Image, Text, Text) BuildEndOverlay()
    {
        // Tries one built-in font name, then the other.
        Font f = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (f == null) f = Resources.GetBuiltinResource<Font>("Arial.ttf");

        GameObject canvasGo = new GameObject("YoungKeeperEndCanvas");
        Canvas canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A sorting order of 100 draws this canvas above overlay canvases with a lower order.
        canvas.sortingOrder = 100;
        CanvasScaler scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);

        GameObject fadeGo = new GameObject("Fade", typeof(RectTransform), typeof(Image));
        fadeGo.transform.SetParent(canvasGo.transform, false);
        RectTransform fadeRt = fadeGo.GetComponent<RectTransform>();
        // Zero offsets with full-stretch anchors make the fade cover the whole screen.
        fadeRt.anchorMin = Vector2.zero;
        fadeRt.anchorMax = Vector2.one;
        fadeRt.offsetMin = Vector2.zero;
        fadeRt.offsetMax = Vector2.zero;
        Image fadeImg = fadeGo.GetComponent<Image>();
        fadeImg.color = new Color(0.01f, 0.012f, 0.02f, 0f);

        GameObject titleGo = new GameObject("ThanksTitle", typeof(RectTransform), typeof(Text));
        // The texts are children of the fade image, so they render on top of it.
        titleGo.transform.SetParent(fadeGo.transform, false);
        RectTransform titleRt = titleGo.GetComponent<RectTransform>();
        titleRt.anchorMin = new Vector2(0.5f, 0.5f);
        titleRt.anchorMax = new Vector2(0.5f, 0.5f);
        titleRt.anchoredPosition = new Vector2(0f, 24f);
        titleRt.sizeDelta = new Vector2(900f, 70f);
        Text titleTxt = titleGo.GetComponent<Text>();
        titleTxt.font = f;
        titleTxt.fontSize = 42;
        titleTxt.fontStyle = FontStyle.Bold;
        titleTxt.alignment = TextAnchor.MiddleCenter;
        titleTxt.text = "Спасибо за игру!";
        // Starts fully transparent; the routine's fade loop raises the alpha.
        titleTxt.color = new Color(0.95f, 0.89f, 0.76f, 0f);

        GameObject subGo = new GameObject("ThanksSub", typeof(RectTransform), typeof(Text));
        subGo.transform.SetParent(fadeGo.transform, false);
        RectTransform subRt = subGo.GetComponent<RectTransform>();
        subRt.anchorMin = new Vector2(0.5f, 0.5f);
        subRt.anchorMax = new Vector2(0.5f, 0.5f);
        subRt.anchoredPosition = new Vector2(0f, -34f);
        subRt.sizeDelta = new Vector2(900f, 50f);
        Text subTxt = subGo.GetComponent<Text>();
        subTxt.font = f;
        subTxt.fontSize = 24;
        subTxt.alignment = TextAnchor.MiddleCenter;
        subTxt.text = "Новый смотритель заступил на вахту.";
        subTxt.color = new Color(0.78f, 0.74f, 0.64f, 0f);

        return (fadeImg, titleTxt, subTxt);
    }
}
