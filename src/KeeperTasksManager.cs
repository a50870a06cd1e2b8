/*
 * Tracks the keeper's chores in the current scene and shows the current one on a small note on
 * screen. Start reads from GameManager whether the young-keeper variant is unlocked. It then finds
 * or creates the furnace, kettle, chair and sleeping-keeper props, hides the props that don't
 * belong to that variant, and builds the note UI. Update polls the furnace, advances the kettle's
 * boil timer while the fire burns, toggles the note and rewrites its text every frame. Other
 * objects reach the manager through the static Instance: they report oil through CollectOilCan and
 * read progress from the Is* properties, AreAllTasksDone and GetDoorLockedHint.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class KeeperTasksManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it stays null until a manager has awoken, and it becomes null again when
    /// that manager is destroyed.
    /// </summary>
    public static KeeperTasksManager Instance { get; private set; }

    [Header("Goals")]
    [Min(1)]
    public int requiredOilCans = 2;
    /// <summary>
    /// Used by the timer in Update. When a KettleInteractable exists, IsKettleBoiled asks the
    /// kettle instead, and this value only decides the second flag Update passes to it.
    /// </summary>
    [Min(1)]
    [InspectorName("Время закипания чайника (сек)")]
    public float kettleBoilSeconds = 15f;

    [Header("Scene References (Optional)")]
    [InspectorName("Модель спящего старого смотрителя")]
    public GameObject sleepingKeeperObject;

    private HearthFurnace furnace;
    private KettleInteractable kettle;
    private BedRestInteractable bedRest;
    private ChairRestInteractable chairRest;
    private int oilCollected;
    /// <summary>
    /// Counts seconds of burning furnace. It is not reset when the fire goes out, so boiling
    /// resumes where it stopped.
    /// </summary>
    private float kettleBoilTimer;
    /// <summary>
    /// Fixed in Start from GameManager. It is false when no GameManager exists, which selects the
    /// morning task chain.
    /// </summary>
    private bool isYoungKeeper;

    private GameObject taskNoteRoot;
    private Text taskText;
    private Font uiFont;

    public bool IsYoungKeeper => isYoungKeeper;
    public bool IsFurnaceDone => furnace != null && furnace.IsBurning;

    public bool IsKettleBoiled
    {
        get
        {
            // A present kettle decides. Without one, the timer stands in: with 15 s, this reads
            // true from the first frame the timer reaches 15.
            if (kettle != null)
            {
                return kettle.IsBoiled;
            }

            return kettleBoilTimer >= kettleBoilSeconds;
        }
    }

    /// <summary>
    /// With no kettle the tea step counts as done, so the chain can still complete.
    /// </summary>
    public bool IsTeaDone => kettle == null || kettle.IsTeaDrunk;
    public bool IsOilDone => oilCollected >= requiredOilCans;

    public bool AreAllTasksDone
    {
        // Always false in the young-keeper variant, whose chain ends at the chair.
        get { return !isYoungKeeper && IsFurnaceDone && IsKettleBoiled && IsTeaDone && IsOilDone; }
    }

    public int OilCollected
    {
        get { return oilCollected; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // The guard keeps a newer manager from being cleared when an older one is torn down.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Start()
    {
        // Falls back to the Arial built-in when the LegacyRuntime font is not returned.
        uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null)
        {
            uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
        }

        // Read before the Ensure* calls and UpdateSleepingKeeperVisibility, because they all
        // branch on it.
        isYoungKeeper = GameManager.Instance != null && GameManager.Instance.IsYoungKeeperUnlocked;

        // The furnace must be found before EnsureKettleExists, which places a generated kettle
        // beside it and creates none without it.
        furnace = FindFirstObjectByType<HearthFurnace>();
        bedRest = FindFirstObjectByType<BedRestInteractable>();
        EnsureKettleExists();
        EnsureChairInteractable();
        UpdateSleepingKeeperVisibility();

        // BuildTaskUI must come before RefreshText, which does nothing while taskText is null.
        BuildTaskUI();
        RefreshText();
    }

    private void UpdateSleepingKeeperVisibility()
    {
        if (sleepingKeeperObject == null)
        {
            // The search includes inactive objects, so a model that starts hidden is still found.
            sleepingKeeperObject = FindObjectByNameIncludingInactive("SleepingKeeper");
        }

        if (sleepingKeeperObject != null)
        {
            // The sleeping model is shown only in the young-keeper variant.
            sleepingKeeperObject.SetActive(isYoungKeeper);
        }
    }

    /// <summary>
    /// Walks each root of the active scene depth-first, inactive children included, and returns the
    /// first object whose name matches exactly, or null. Unlike GameObject.Find, it also sees
    /// inactive objects.
    /// </summary>
    private static GameObject FindObjectByNameIncludingInactive(string targetName)
    {
        Scene scene = SceneManager.GetActiveScene();
        if (!scene.IsValid())
        {
            return null;
        }

        GameObject[] roots = scene.GetRootGameObjects();
        foreach (GameObject root in roots)
        {
            Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i].name == targetName)
                {
                    return transforms[i].gameObject;
                }
            }
        }

        return null;
    }

    private void Update()
    {
        // Looked up again each frame while missing, in case the furnace or bed appears after
        // Start.
        if (furnace == null)
        {
            furnace = FindFirstObjectByType<HearthFurnace>();
        }

        if (bedRest == null)
        {
            bedRest = FindFirstObjectByType<BedRestInteractable>();
        }

        if (!isYoungKeeper && IsFurnaceDone)
        {
            // The timer stops growing once it reaches the limit, but it can overshoot by one
            // frame's delta. With 15 s and 0.02 s frames, it ends between 15.00 and 15.02.
            if (kettleBoilTimer < kettleBoilSeconds)
            {
                kettleBoilTimer += Time.deltaTime;
            }

            if (kettle != null)
            {
                // Passes true while the furnace burns and, as the second argument, whether the
                // timer has reached kettleBoilSeconds.
                kettle.SetBoilingProgress(true, kettleBoilTimer >= kettleBoilSeconds);
            }
        }
        else if (!isYoungKeeper && kettle != null)
        {
            // With the fire out, both flags are false. The young-keeper variant skips this because
            // its kettle was hidden in Start.
            kettle.SetBoilingProgress(false, false);
        }

        // The note shows only while the player is not resting in bed, the journal is closed and
        // the cursor is locked.
        bool show = taskNoteRoot != null
                    && (bedRest == null || !bedRest.IsResting)
                    && !JournalMenuUI.IsOpen
                    && Cursor.lockState == CursorLockMode.Locked;
        // Activation is toggled only when the state changes.
        if (taskNoteRoot != null && taskNoteRoot.activeSelf != show)
        {
            taskNoteRoot.SetActive(show);
        }

        // Rebuilt every frame, so changes made by other objects, such as the furnace lighting,
        // appear without any notification.
        RefreshText();
    }

    public void CollectOilCan()
    {
        // No upper limit here. The task line clamps its display, so collecting 3 cans of 2 still
        // shows 2/2.
        oilCollected++;
        RefreshText();
    }

    /// <summary>
    /// Checks run in the same order as the morning task line, so the hint names the first
    /// unfinished step. The exit prompt is returned only when all steps are done, and the
    /// young-keeper variant always gets the stay-inside message.
    /// </summary>
    public string GetDoorLockedHint()
    {
        if (isYoungKeeper)
        {
            return "Сейчас не время выходить в бурю — отдохните у очага";
        }

        if (furnace == null || !furnace.IsBurning)
        {
            if (furnace == null || furnace.LoadedLogs < furnace.maxLogs)
            {
                // Without a furnace the hint reads 0/3, the same defaults the task line uses.
                return "Сначала положите дрова в печь (" + (furnace != null ? furnace.LoadedLogs : 0) + "/" + (furnace != null ? furnace.maxLogs : 3) + ")";
            }

            return "Сначала разведите огонь в печи";
        }

        if (!IsKettleBoiled)
        {
            return "Дождитесь, пока закипит чайник";
        }

        if (!IsTeaDone)
        {
            return "Сначала попейте горячего чая";
        }

        if (!IsOilDone)
        {
            return "Сначала соберите керосин (" + oilCollected + "/" + requiredOilCans + ")";
        }

        return "Выйти на маяк (удерживать [E])";
    }

    /// <summary>
    /// Returns the first unfinished step. The young keeper goes logs, fire, chair; the morning
    /// keeper goes logs, fire, kettle, tea, oil, then the door. A missing furnace counts as zero of
    /// three logs.
    /// </summary>
    private string GetCurrentTaskLine()
    {
        if (isYoungKeeper)
        {
            if (furnace == null || !furnace.IsBurning)
            {
                int logs = furnace != null ? furnace.LoadedLogs : 0;
                int need = furnace != null ? furnace.maxLogs : 3;
                if (logs < need)
                {
                    return "Положите дрова в печь (" + logs + "/" + need + ")";
                }

                return "Разведите огонь в печи (удерживайте [E])";
            }

            return "Сядьте на стул у огня";
        }

        if (furnace == null || !furnace.IsBurning)
        {
            int logs = furnace != null ? furnace.LoadedLogs : 0;
            int need = furnace != null ? furnace.maxLogs : 3;
            if (logs < need)
            {
                return "Положите дрова в печь (" + logs + "/" + need + ")";
            }

            return "Разведите огонь в печи (удерживайте [E])";
        }

        if (!IsKettleBoiled)
        {
            return "Дождитесь, пока закипит чайник";
        }

        if (!IsTeaDone)
        {
            return "Попейте горячего чая (подойдите к чайнику)";
        }

        if (!IsOilDone)
        {
            // Clamped for display only. With 3 collected and 2 required, it shows 2/2.
            int shown = Mathf.Min(oilCollected, requiredOilCans);
            return "Соберите керосин (" + shown + "/" + requiredOilCans + ")";
        }

        return "Идите на маяк (выйдите через дверь)";
    }

    private void RefreshText()
    {
        if (taskText == null)
        {
            return;
        }

        // The <b> tags render because BuildTaskUI enables rich text.
        string title = isYoungKeeper ? "<b>ТИХИЙ ВЕЧЕР</b>" : "<b>УТРО СМОТРИТЕЛЯ</b>";
        taskText.text = title + "\n" + "• " + GetCurrentTaskLine();
    }

    /// <summary>
    /// Resolves the kettle in three tiers: an existing active KettleInteractable; then an active
    /// object named Cottage_Kettle, fitted with a collider, an Interactable and a
    /// KettleInteractable; then a primitive kettle built beside the furnace.
    /// </summary>
    private void EnsureKettleExists()
    {
        kettle = FindFirstObjectByType<KettleInteractable>();
        if (kettle != null)
        {
            if (isYoungKeeper)
            {
                // The kettle stays in the field but is deactivated. Update's kettle calls already
                // require a non-young keeper.
                kettle.gameObject.SetActive(false);
            }

            return;
        }

        GameObject sceneKettle = GameObject.Find("Cottage_Kettle");
        if (sceneKettle != null)
        {
            if (isYoungKeeper)
            {
                sceneKettle.SetActive(false);
                return;
            }

            // A 0.35 × 0.3 × 0.35 box is added only when neither the object nor its children have
            // a collider.
            Collider kettleCol = sceneKettle.GetComponentInChildren<Collider>();
            if (kettleCol == null)
            {
                BoxCollider box = sceneKettle.AddComponent<BoxCollider>();
                box.size = new Vector3(0.35f, 0.3f, 0.35f);
            }

            Interactable sceneInteractable = sceneKettle.GetComponent<Interactable>();
            if (sceneInteractable == null) sceneInteractable = sceneKettle.AddComponent<Interactable>();
            sceneInteractable.allowActivate = true;
            sceneInteractable.allowPickup = false;

            kettle = sceneKettle.GetComponent<KettleInteractable>();
            if (kettle == null) kettle = sceneKettle.AddComponent<KettleInteractable>();
            return;
        }

        // No kettle is generated for the young keeper or without a furnace. The field then stays
        // null, so IsTeaDone is true and IsKettleBoiled follows the timer.
        if (isYoungKeeper || furnace == null)
        {
            return;
        }

        GameObject kettleRoot = new GameObject("Kettle_Auto");
        // Offset 0.92 along the furnace's up axis and 0.28 along its right axis, so the kettle
        // follows the furnace's rotation.
        kettleRoot.transform.position = furnace.transform.position
                                        + furnace.transform.up * 0.92f
                                        + furnace.transform.right * 0.28f;

        // Uses URP Lit if present, else the built-in Standard shader. Both colour properties are
        // tried because the two shaders name their base colour differently.
        Shader shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
        Material metal = new Material(shader);
        if (metal.HasProperty("_BaseColor"))
        {
            metal.SetColor("_BaseColor", new Color(0.22f, 0.24f, 0.27f, 1f));
        }

        if (metal.HasProperty("_Color"))
        {
            metal.SetColor("_Color", new Color(0.22f, 0.24f, 0.27f, 1f));
        }

        GameObject body = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        body.name = "Body";
        body.transform.SetParent(kettleRoot.transform, false);
        body.transform.localScale = new Vector3(0.24f, 0.12f, 0.24f);
        body.GetComponent<Renderer>().sharedMaterial = metal;

        GameObject lid = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        lid.name = "Lid";
        lid.transform.SetParent(kettleRoot.transform, false);
        lid.transform.localPosition = new Vector3(0f, 0.12f, 0f);
        lid.transform.localScale = new Vector3(0.16f, 0.06f, 0.16f);
        // The lid and spout lose their primitive colliders. The box added to the root below spans
        // the kettle.
        Destroy(lid.GetComponent<Collider>());
        lid.GetComponent<Renderer>().sharedMaterial = metal;

        GameObject spout = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        spout.name = "Spout";
        spout.transform.SetParent(kettleRoot.transform, false);
        spout.transform.localPosition = new Vector3(0.12f, 0.08f, 0f);
        spout.transform.localRotation = Quaternion.Euler(0f, 0f, -42f);
        spout.transform.localScale = new Vector3(0.045f, 0.09f, 0.045f);
        Destroy(spout.GetComponent<Collider>());
        spout.GetComponent<Renderer>().sharedMaterial = metal;

        BoxCollider col = kettleRoot.AddComponent<BoxCollider>();
        col.center = new Vector3(0f, 0.05f, 0f);
        col.size = new Vector3(0.36f, 0.30f, 0.36f);

        Interactable interactable = kettleRoot.AddComponent<Interactable>();
        interactable.allowActivate = true;
        interactable.allowPickup = false;

        kettle = kettleRoot.AddComponent<KettleInteractable>();
    }

    /// <summary>
    /// Finds the chair by component, or by the name Chair_new, even when it is inactive. In the
    /// morning variant the chair is hidden. In the young-keeper variant it is activated, given an
    /// Interactable and a ChairRestInteractable if they are missing, and an older chair is hidden.
    /// </summary>
    private void EnsureChairInteractable()
    {
        chairRest = FindFirstObjectByType<ChairRestInteractable>(FindObjectsInactive.Include);

        GameObject chair = chairRest != null ? chairRest.gameObject : FindObjectByNameIncludingInactive("Chair_new");
        if (chair == null)
        {
            return;
        }

        if (!isYoungKeeper)
        {
            chair.SetActive(false);
            return;
        }

        chair.SetActive(true);

        if (chair.GetComponent<Interactable>() == null)
        {
            Interactable interactable = chair.AddComponent<Interactable>();
            interactable.allowPickup = false;
            interactable.allowActivate = true;
        }

        if (chairRest == null)
        {
            chairRest = chair.AddComponent<ChairRestInteractable>();
        }

        GameObject oldChair = chairRest.oldChairToDisable;
        if (oldChair == null)
        {
            // The names are tried in this order, and only active objects can match, because
            // GameObject.Find ignores inactive ones.
            oldChair = GameObject.Find("OldChair") ?? GameObject.Find("Chair_old") ?? GameObject.Find("Chair");
        }

        // This check stops the chair from hiding itself when a name search returns the same
        // object.
        if (oldChair != null && oldChair != chair)
        {
            oldChair.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the note in code under this manager's transform, so the note is destroyed along with
    /// the manager.
    /// </summary>
    private void BuildTaskUI()
    {
        GameObject canvasGo = new GameObject("KeeperTasksCanvas");
        canvasGo.transform.SetParent(transform, false);
        Canvas canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 45;

        CanvasScaler scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // A value of 0.5 weighs width and height scaling equally against the 1920 × 1080
        // reference.
        scaler.matchWidthOrHeight = 0.5f;

        taskNoteRoot = new GameObject(
            "KeeperTasksNote",
            typeof(RectTransform),
            typeof(Image));
        taskNoteRoot.transform.SetParent(canvasGo.transform, false);
        Image outerImg = taskNoteRoot.GetComponent<Image>();
        outerImg.color = new Color(0.18f, 0.12f, 0.09f, 0.92f);
        // None of the note's graphics take raycasts, so it never blocks clicks on UI beneath it.
        outerImg.raycastTarget = false;

        RectTransform outerRt = taskNoteRoot.GetComponent<RectTransform>();
        outerRt.anchorMin = new Vector2(0f, 1f);
        outerRt.anchorMax = new Vector2(0f, 1f);
        outerRt.pivot = new Vector2(0f, 1f);
        // Pinned to the top-left corner, 24 units in from each edge, at 440 × 92 reference units.
        outerRt.anchoredPosition = new Vector2(24f, -24f);
        outerRt.sizeDelta = new Vector2(440f, 92f);

        GameObject innerGo = new GameObject("Inner", typeof(RectTransform), typeof(Image));
        innerGo.transform.SetParent(taskNoteRoot.transform, false);
        Image innerImg = innerGo.GetComponent<Image>();
        innerImg.color = new Color(0.91f, 0.86f, 0.75f, 0.95f);
        innerImg.raycastTarget = false;

        RectTransform innerRt = innerGo.GetComponent<RectTransform>();
        innerRt.anchorMin = Vector2.zero;
        innerRt.anchorMax = Vector2.one;
        // The 7-unit inset leaves the dark outer image showing as a border around the light inner
        // panel.
        innerRt.offsetMin = new Vector2(7f, 7f);
        innerRt.offsetMax = new Vector2(-7f, -7f);

        GameObject textGo = new GameObject("TasksText", typeof(RectTransform), typeof(Text));
        textGo.transform.SetParent(innerGo.transform, false);

        taskText = textGo.GetComponent<Text>();
        taskText.font = uiFont;
        taskText.fontSize = 19;
        taskText.color = new Color(0.17f, 0.13f, 0.09f, 1f);
        taskText.alignment = TextAnchor.UpperLeft;
        taskText.supportRichText = true;
        taskText.raycastTarget = false;

        RectTransform textRt = taskText.GetComponent<RectTransform>();
        textRt.anchorMin = Vector2.zero;
        textRt.anchorMax = Vector2.one;
        // Padding of 12 units horizontally and 10 vertically inside the inner panel.
        textRt.offsetMin = new Vector2(12f, 10f);
        textRt.offsetMax = new Vector2(-12f, -10f);
    }
}
