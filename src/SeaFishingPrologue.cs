/*
 * Runs a scripted open-sea prologue as a state machine over Phase, driven once per frame from
 * Update. The phases are opening captions on a black screen, a fade-in, an instructions modal, a
 * voyage leg toward a waypoint, an optional hold-Enter skip (fade, teleport, fade back), a storm
 * leg toward a coast trigger, and a final fade that loads the next scene. Start must run first: it
 * finds the scene components, fixes the lighthouse, waypoint and trigger positions, builds
 * invisible boundary walls and creates all UI. During each leg the boat's horizontal distance
 * becomes a progress value that only ever grows. That value drives weather, lighting, fog and
 * lighthouse strength, and one overlay image plus one caption text are reused by every fade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Пролог открытого моря (SeaFishing):
/// — Этап 1: лёгкое волнение, плавание до позиции Phase2Point;
/// — Удержание Enter — ускоренный переход к 3-му этапу (маяк, ночь);
/// — Этап 3: ночная гроза, подсвеченный маяк, рифы у берега;
/// — Триггер у дальнего маяка → затемнение → следующая сцена.
/// </summary>
public class SeaFishingPrologue : MonoBehaviour
{
    /// <summary>
    /// Normal order is OpeningPrologue, IntroFade, IntroModal, VoyageToPhase2, StormApproach,
    /// FadingOut. The skip branch leaves VoyageToPhase2 through SkipFadeOut, SkipHoldBlack and
    /// SkipFadeIn, then rejoins at StormApproach.
    /// </summary>
    enum Phase
    {
        /// <summary>
        /// OpeningLines are shown one at a time over a fully opaque overlay while boat control is
        /// off.
        /// </summary>
        OpeningPrologue,
        /// <summary>Проявление сцены из черноты после текста пролога.</summary>
        IntroFade,
        /// <summary>Оверлей с управлением (кнопка ОК) до старта плавания.</summary>
        IntroModal,
        /// <summary>
        /// First leg: progress toward phase2Pos blends the weather, day-to-night lighting, fog and
        /// lighthouse beam, and unlocks the skip hint at 20%.
        /// </summary>
        VoyageToPhase2,
        /// <summary>Затемнение перед телепортом (skip timeskip).</summary>
        SkipFadeOut,
        /// <summary>Чёрный экран после телепорта в точку 3-го этапа.</summary>
        SkipHoldBlack,
        /// <summary>Возврат из черноты: маяк далеко на горизонте, уже грозовое море.</summary>
        SkipFadeIn,
        /// <summary>
        /// Second leg: progress toward coastTriggerPos darkens the night and fog and strengthens
        /// the beam until the boat enters triggerRadius.
        /// </summary>
        StormApproach,
        /// <summary>
        /// Overlay fades to black, the caption appears, and the scene loads 1.2 seconds after the
        /// fade completes.
        /// </summary>
        FadingOut
    }

    /// <summary>
    /// Passed to SceneManager.LoadScene at the end of FadingOut.
    /// </summary>
    [Header("Next Scene")]
    [SerializeField] private string nextSceneName = "KeeperLevel";

    [Tooltip("Точка начала второй фазы (ночь и 3-й этап волн). Если пусто — ищется объект Phase2Point на сцене.")]
    [Header("Route Waypoints")]
    [SerializeField] private Transform phase2Point;
    /// <summary>
    /// The first leg ends when the boat is within this horizontal distance of phase2Pos. The radius
    /// is also subtracted in the progress formula, so progress reaches 1 exactly at the radius
    /// edge.
    /// </summary>
    [SerializeField] private float phase2ArrivalRadius = 38f;
    /// <summary>
    /// Enter must be held this many seconds to trigger the skip. Releasing drains the timer three
    /// times faster than holding fills it.
    /// </summary>
    [SerializeField] private float skipHoldSeconds = 2f;

    [Header("Coastal Reef Obstacles (Near Finish)")]
    [SerializeField] private bool spawnCoastalRocks = true;
    /// <summary>
    /// Each index places one rock, alternating right and left of the route. A count of 0 produces
    /// no vertices, so no reef object is created.
    /// </summary>
    [SerializeField] private int coastalRockCount = 12;
    /// <summary>
    /// Rocks are spread evenly from 40 units up to this distance back from the trigger, measured
    /// along the route.
    /// </summary>
    [SerializeField] private float coastalReefLength = 240f;
    /// <summary>
    /// Half of this is the largest random extra lateral offset a rock gets beyond the corridor
    /// edge.
    /// </summary>
    [SerializeField] private float coastalReefWidth = 110f;
    /// <summary>
    /// Every rock's base point sits at least this far to either side of the wavy centre line used
    /// in SpawnCoastalReefObstacles.
    /// </summary>
    [SerializeField] private float safeCorridorHalfWidth = 22f;

    [Header("Distant Coast & Trigger")]
    [SerializeField] private float coastLighthouseZ = 750f;
    /// <summary>
    /// Only the difference coastLighthouseZ - triggerZ is used when an anchor exists without a
    /// CoastReturnTrigger child; with the defaults that is 150 units.
    /// </summary>
    [SerializeField] private float triggerZ = 600f;
    [SerializeField] private float triggerRadius = 42f;
    /// <summary>
    /// Clamped to at least 0.2 seconds in UpdateIntroFade.
    /// </summary>
    [SerializeField] private float introFadeDuration = 1.6f;
    /// <summary>
    /// Length of the final overlay fade; the scene loads 1.2 seconds after it, so 3.8 seconds with
    /// the default.
    /// </summary>
    [SerializeField] private float fadeDuration = 2.6f;

    [Header("Sea Boundary Walls")]
    [SerializeField] private float boundaryHalfWidth = 360f;
    /// <summary>
    /// Extra depth added behind the nearer of start and lighthouse when sizing the walls.
    /// </summary>
    [SerializeField] private float boundaryBackPadding = 140f;
    /// <summary>
    /// Extra depth added beyond the farther of start and lighthouse.
    /// </summary>
    [SerializeField] private float boundaryFrontPadding = 180f;

    /// <summary>
    /// Cached property ids for SetMatColor, which writes whichever of the two colour properties the
    /// shader exposes.
    /// </summary>
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId = Shader.PropertyToID("_Color");

    // --- Цветовая палитра переходов света/тумана между 2-м и 3-м этапом ---
    private static readonly Color DayFogColor = new Color(0.56f, 0.69f, 0.8f);
    /// <summary>
    /// Fog colour at the end of the first leg and at the start of the storm leg.
    /// </summary>
    private static readonly Color NightFogColor = new Color(0.03f, 0.05f, 0.09f);
    /// <summary>
    /// Fog colour reached at full storm progress.
    /// </summary>
    private static readonly Color DarkFogColor = new Color(0.01f, 0.015f, 0.03f);

    // --- Интро-пролог на воде ---
    private static readonly string[] OpeningLines = {
        "Что ж... Мне предстоит стать новым смотрителем маяка на далёком острове.\nМестный рыбак согласился меня подвезти.",
        "Говорят, это странное и опасное место — будто бы здесь даже чудища водятся.\nНо я-то знаю, что всё это просто деревенские выдумки.",
        "Думаю, к вечеру уже буду на новом месте.\nНадеюсь, старый смотритель не такой, как о нём судачат люди в деревне.",
        "Хозяйка лавки говорила, что он любит готовить и гордо зовёт это «стряпнёй»...\nХотя сама она назвала это скорее похлёбкой."
    };

    /// <summary>
    /// Overwritten with OpeningPrologue in Start, so this initial value is never acted on.
    /// </summary>
    private Phase phase = Phase.IntroFade;
    private Transform boat;
    private BoatMovement boatMovement;
    private OceanWeather oceanWeather;
    private SeaLighting seaLighting;
    /// <summary>
    /// Spun 20 degrees per second about its local up axis in Update, but only while
    /// lighthouseActive is true.
    /// </summary>
    private Transform distantBeamPivot;
    private Light distantBeamLight;
    private OceanLighthouseLight distantOceanLight;
    private Vector3 startBoatPos;
    private Vector3 phase2Pos;
    private Vector3 coastLighthousePos;
    private Vector3 coastTriggerPos;
    /// <summary>
    /// Both distances are recomputed in Start with floors of 60 and 80 so the progress denominators
    /// never become tiny or zero.
    /// </summary>
    private float startToPhase2Distance = 500f;
    private float phase2ToTriggerDistance = 400f;
    /// <summary>
    /// Ratchet values: each frame keeps the larger of the stored and current progress, so sailing
    /// back never undoes lighting or weather changes.
    /// </summary>
    private float maxPhase2Progress;
    private float maxStormProgress;
    /// <summary>
    /// Becomes true at 35% of the first leg, or on entering the storm leg, and stays true.
    /// </summary>
    private bool lighthouseActive;
    /// <summary>
    /// One-shot flags that keep the lantern ignition and the reef spawn from repeating.
    /// </summary>
    private bool boatLanternIgnited;
    private bool stormStageSpawned;
    private BoatLanternLight boatLantern;

    /// <summary>
    /// Collected once in Start. During the first leg, a boat inside any of them (with a 2.2 margin)
    /// starts the skip sequence immediately, without the hold.
    /// </summary>
    private SeaPhase2TeleportTrigger[] phase2RedirectTriggers;
    /// <summary>
    /// Seconds Enter has been held during the first leg. Reset to zero when the skip is locked and
    /// when a skip begins.
    /// </summary>
    private float skipHoldTimer;
    /// <summary>
    /// Shared by the three skip phases. It is reset at each transition, so each phase times itself
    /// from zero.
    /// </summary>
    private float skipFadeTimer;
    /// <summary>
    /// Durations of the skip fade out or in, and of the black pause between them.
    /// </summary>
    private const float SkipFadeTime = 0.75f;
    private const float SkipHoldBlackTime = 0.95f;

    // --- UI ---
    private Font uiFont;
    /// <summary>
    /// Hidden until the voyage starts, and again during skip blackouts and the final fade.
    /// UpdateCompass does nothing while it is inactive.
    /// </summary>
    private GameObject compassRoot;
    private RectTransform compassDialRt, compassNeedleRt;
    private GameObject skipHintRoot;
    private Text skipHintText;
    private RectTransform skipFillRt;
    private GameObject introModalRoot;
    /// <summary>
    /// The single full-screen image every fade writes its alpha into. Start leaves it opaque so the
    /// prologue begins in darkness.
    /// </summary>
    private Image fadeOverlay;
    /// <summary>
    /// Holds the opening lines first, then the transition captions. Each phase sets its text and
    /// alpha directly.
    /// </summary>
    private Text fadeCaptionText;
    private float fadeTimer;
    private float introFadeTimer;
    /// <summary>
    /// Index into OpeningLines and the time spent on the current line, each line lasting 8 seconds.
    /// </summary>
    private int openingLineIndex;
    private float openingLineTimer;

    /// <summary>
    /// Runs before Start, so a SeaMapGenerator in the scene is neutralised before this prologue
    /// sets anything up.
    /// </summary>
    void Awake()
    {
        // Пролог открытого моря самодостаточен: фоновый архипелаг-лабиринт
        // бывает встроен прямо в сцену и мешает прологу — убираем его.
        var gen = FindFirstObjectByType<SeaMapGenerator>();
        // Its start-up flags are turned off, anything it already built is cleared, and the
        // component is disabled. The object stays in the scene, because SpawnCoastalReefObstacles
        // later asks it for a rock material.
        if (gen != null)
        {
            gen.generateOnStart = false;
            gen.placeBoatAtStart = false;
            gen.ClearGenerated();
            gen.enabled = false;
        }
    }

    /// <summary>
    /// The steps are ordered: the boat must be known before BindDistantLighthouse (which aims the
    /// trigger offset from it), the trigger must be known before ResolvePhase2Point (whose fallback
    /// interpolates toward it), and the font must be loaded before BuildUI creates text.
    /// </summary>
    void Start()
    {
        // Tries the built-in legacy runtime font first and falls back to Arial if that lookup
        // returns null.
        uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null) uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");

        // Увеличиваем море и дальность видимости, чтобы дальний маяк был виден издалека.
        var ocean = FindFirstObjectByType<OceanSurface>();
        // Only enlarges an ocean smaller than 2400 and rebuilds it; a larger ocean is left
        // untouched.
        if (ocean != null && ocean.size < 2400f)
        {
            ocean.size = 2400f;
            ocean.Rebuild();
        }
        // Likewise only raises the main camera's far clip plane to 2000, never lowers it.
        if (Camera.main != null && Camera.main.farClipPlane < 2000f) Camera.main.farClipPlane = 2000f;

        boatMovement = FindFirstObjectByType<BoatMovement>();
        if (boatMovement != null)
        {
            boat = boatMovement.transform;
            startBoatPos = boat.position;
            // A lantern found or attached now starts fully off, light included. IgniteBoatLantern
            // turns it on later in the voyage.
            boatLantern = FindOrAttachBoatLantern();
            if (boatLantern != null)
            {
                boatLantern.enabled = false;
                if (boatLantern.pointLight != null) boatLantern.pointLight.enabled = false;
            }
        }

        // Locks and hides the cursor. Update enforces this every frame except during the modal.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        oceanWeather = FindFirstObjectByType<OceanWeather>();
        seaLighting = FindFirstObjectByType<SeaLighting>();
        // Both blends start at zero so the first leg begins from calm daylight.
        if (oceanWeather != null) oceanWeather.SetStormBlend(0f);
        if (seaLighting != null) seaLighting.SetDayToNightBlend(0f);

        // Daytime fog baseline. UpdateVoyageToPhase2 later raises its density from 0.0009 to
        // 0.0032 and UpdateStormApproach raises it to 0.0072.
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        RenderSettings.fogColor = DayFogColor;
        RenderSettings.fogDensity = 0.0009f;

        // Default positions on the z axis. BindDistantLighthouse overwrites either one if scene
        // anchors exist.
        coastLighthousePos = new Vector3(0f, 0f, coastLighthouseZ);
        coastTriggerPos = new Vector3(0f, 0f, triggerZ);
        BindDistantLighthouse();
        ResolvePhase2Point();
        EnsureSeaBoundaryWalls();
        // Triggers created later at runtime are not picked up, because the search happens only
        // here.
        phase2RedirectTriggers = FindObjectsByType<SeaPhase2TeleportTrigger>(FindObjectsSortMode.None);

        BuildUI();

        // Example: a start at z=0 and phase2Pos at z=330 give 330. Two points closer than 60 still
        // give 60.
        startToPhase2Distance = Mathf.Max(60f, HorizontalDistance(startBoatPos, phase2Pos));
        phase2ToTriggerDistance = Mathf.Max(80f, HorizontalDistance(phase2Pos, coastTriggerPos));

        // Starts the caption sequence with boat control off. The overlay and caption below are
        // preset so the first frame is already black.
        phase = Phase.OpeningPrologue;
        openingLineIndex = 0;
        openingLineTimer = 0f;
        introFadeTimer = 0f;

        // Во время пролога на воде нет управления кораблём.
        if (boatMovement != null) boatMovement.enabled = false;

        // Компас и подсказка пропуска появляются только с началом плавания
        if (compassRoot != null) compassRoot.SetActive(false);
        // The skip hint only shows once UpdateVoyageToPhase2 reaches 20% progress.
        if (skipHintRoot != null) skipHintRoot.SetActive(false);

        // Готовим оверлей черноты на первые секунды пролога
        if (fadeOverlay != null) fadeOverlay.color = new Color(0.01f, 0.015f, 0.025f, 1f);
        // The first line is loaded with zero alpha; UpdateOpeningPrologue fades it in over 0.9
        // seconds.
        if (fadeCaptionText != null)
        {
            fadeCaptionText.text = OpeningLines[0];
            fadeCaptionText.color = new Color(0.93f, 0.87f, 0.74f, 0f);
        }
    }

    /// <summary>
    /// An assigned phase2Point wins, then an object named Phase2Point. Otherwise the point is
    /// placed 55% of the way from the start to coastTriggerPos.
    /// </summary>
    private void ResolvePhase2Point()
    {
        if (phase2Point == null)
        {
            var wp = GameObject.Find("Phase2Point");
            if (wp != null) phase2Point = wp.transform;
        }

        if (phase2Point != null)
        {
            phase2Pos = new Vector3(phase2Point.position.x, 0f, phase2Point.position.z);
            return;
        }

        // Example: a start at z=0 and a trigger at z=600 put the fallback point at z=330, both
        // heights flattened to 0.
        var lineOrigin = new Vector3(startBoatPos.x, 0f, startBoatPos.z);
        phase2Pos = Vector3.Lerp(lineOrigin, coastTriggerPos, 0.55f);
    }

    /// <summary>
    /// Builds four invisible colliders around the route unless an object named SeaBoundaryWalls
    /// already exists.
    /// </summary>
    private void EnsureSeaBoundaryWalls()
    {
        if (GameObject.Find("SeaBoundaryWalls") != null) return;

        var root = new GameObject("SeaBoundaryWalls");
        // Example: start z=0, lighthouse z=750 and default paddings give zMin=-140, zMax=930,
        // centre 395 and depth 1070.
        float zMin = Mathf.Min(startBoatPos.z, coastLighthousePos.z) - boundaryBackPadding;
        float zMax = Mathf.Max(startBoatPos.z, coastLighthousePos.z) + boundaryFrontPadding;
        float zCenter = (zMin + zMax) * 0.5f;
        // Depth is never below 400, so a very short route still gets side walls at least that
        // long.
        float depth = Mathf.Max(400f, zMax - zMin);
        float xCenter = (startBoatPos.x + coastLighthousePos.x) * 0.5f;
        // 2 × 360 + 40 = 760 with the default half-width. The front and back walls reach 380 to
        // each side of centre, overlapping the side walls' thickness.
        float lengthX = boundaryHalfWidth * 2f + 40f;

        // Every wall is centred at height 10 and is 50 tall, so it spans heights -15 to 35.
        CreateBoundaryWall(root.transform, "Wall_Left", new Vector3(xCenter - boundaryHalfWidth - 12f, 10f, zCenter), new Vector3(24f, 50f, depth));
        CreateBoundaryWall(root.transform, "Wall_Right", new Vector3(xCenter + boundaryHalfWidth + 12f, 10f, zCenter), new Vector3(24f, 50f, depth));
        CreateBoundaryWall(root.transform, "Wall_Back", new Vector3(xCenter, 10f, zMin - 12f), new Vector3(lengthX, 50f, 24f));
        CreateBoundaryWall(root.transform, "Wall_Front", new Vector3(xCenter, 10f, zMax + 12f), new Vector3(lengthX, 50f, 24f));
    }

    /// <summary>
    /// Creates a collider-only object with no renderer, so the wall blocks physics but cannot be
    /// seen.
    /// </summary>
    private static void CreateBoundaryWall(Transform parent, string wallName, Vector3 pos, Vector3 size)
    {
        var wall = new GameObject(wallName);
        wall.transform.SetParent(parent, false);
        wall.transform.position = pos;
        var bc = wall.AddComponent<BoxCollider>();
        bc.isTrigger = false;
        bc.size = size;
    }

    private void BindDistantLighthouse()
    {
        // Expects DistantCoastAnchor, with optional children LighthouseRig (optionally holding
        // LampPivot) and CoastReturnTrigger, all found by exact name.
        var anchor = GameObject.Find("DistantCoastAnchor");
        if (anchor != null)
        {
            var rig = anchor.transform.Find("LighthouseRig");
            if (rig != null)
            {
                var pivot = rig.Find("LampPivot");
                // Rotates LampPivot when present, otherwise the whole rig.
                distantBeamPivot = pivot != null ? pivot : rig;
                distantBeamLight = rig.GetComponentInChildren<Light>(true);
                distantOceanLight = rig.GetComponentInChildren<OceanLighthouseLight>(true);
                // Replaces coastLighthousePos with the rig's flattened position, so the compass
                // and walls follow the scene's actual lighthouse.
                coastLighthousePos = new Vector3(rig.position.x, 0f, rig.position.z);
            }
            else
            {
                coastLighthousePos = new Vector3(anchor.transform.position.x, 0f, anchor.transform.position.z);
            }

            var returnTrigger = anchor.transform.Find("CoastReturnTrigger");
            if (returnTrigger != null) coastTriggerPos = new Vector3(returnTrigger.position.x, 0f, returnTrigger.position.z);
            else
            {
                // Without a CoastReturnTrigger, the trigger is offset from the lighthouse toward
                // the boat's current position. If the boat is missing or within 1 unit
                // horizontally, the offset points along -z.
                var away = (boat != null ? boat.position : Vector3.zero) - coastLighthousePos;
                away.y = 0f;
                Vector3 outFromCoast = away.sqrMagnitude > 1f ? away.normalized : Vector3.back;
                // The offset distance comes from the two serialized z values, not from the rig
                // position. The defaults give 750 - 600 = 150, and the floor is 80.
                float offDist = Mathf.Max(80f, coastLighthouseZ - triggerZ);
                coastTriggerPos = coastLighthousePos + outFromCoast * offDist;
            }
        }

        // Runs when no Light was found under a rig, including when there is no anchor at all. It
        // builds a spotlight at height 22 on the lighthouse z.
        if (distantBeamLight == null)
        {
            var fallbackLighthouse = new GameObject("DistantLighthouseFallback");
            fallbackLighthouse.transform.position = new Vector3(0f, 22f, coastLighthouseZ);
            distantBeamPivot = fallbackLighthouse.transform;
            var lightObj = new GameObject("LighthouseBeamSpot");
            lightObj.transform.SetParent(distantBeamPivot, false);
            // A 180-degree yaw turns the spot to face -z, back toward the start, and the 11-degree
            // pitch tilts it down toward the water.
            lightObj.transform.localRotation = Quaternion.Euler(11f, 180f, 0f);
            distantBeamLight = lightObj.AddComponent<Light>();
            distantBeamLight.type = LightType.Spot;
            distantBeamLight.color = new Color(1f, 0.86f, 0.55f);
            distantBeamLight.intensity = 160000f;
            distantBeamLight.range = 950f;
            distantBeamLight.spotAngle = 32f;
            distantOceanLight = lightObj.AddComponent<OceanLighthouseLight>();
            distantOceanLight.waterBrightness = 3.2f;
            distantOceanLight.referenceLightIntensity = 120000f;
        }

        // В начале пути дальний маяк выключен; луч включается по мере приближения к 3-му этапу.
        if (distantBeamLight != null) distantBeamLight.enabled = false;
        // Both lights start disabled. They are enabled at 35% of the first leg or on entering the
        // storm leg.
        if (distantOceanLight != null) distantOceanLight.enabled = false;
    }

    // --------------------------------------------------------------
    //  Common update
    // --------------------------------------------------------------

    void Update()
    {
        // Пауза / модал журнала — всё застывает.
        if (Time.timeScale <= 0f || JournalMenuUI.IsOpen) return;

        // В модальном окне курсор свободен; в остальное время, если окно в фокусе, — захвачен.
        if (phase == Phase.IntroModal)
        {
            // The modal needs a free, visible cursor. Every other phase re-locks the cursor, but
            // only while the window has focus, so it is not captured when the player is outside
            // the window.
            if (Cursor.lockState != CursorLockMode.None || !Cursor.visible)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
        else if (Application.isFocused)
        {
            if (Cursor.lockState != CursorLockMode.Locked || Cursor.visible)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        // The beam spins independently of the phase once lit, including during blackouts.
        if (distantBeamPivot != null && lighthouseActive)
            distantBeamPivot.Rotate(Vector3.up, 20f * Time.deltaTime, Space.Self);

        // Runs every frame before the phase logic. It does nothing while the compass is hidden.
        UpdateCompass();

        // Exactly one phase handler runs per frame. A transition made inside a handler takes
        // effect on the next frame.
        switch (phase)
        {
            case Phase.OpeningPrologue:
                UpdateOpeningPrologue();
                break;
            case Phase.IntroFade:
                UpdateIntroFade();
                break;
            case Phase.IntroModal:
                UpdateIntroModal();
                break;
            case Phase.VoyageToPhase2:
                UpdateVoyageToPhase2();
                break;
            case Phase.SkipFadeOut:
                UpdateSkipFadeOut();
                break;
            case Phase.SkipHoldBlack:
                UpdateSkipHoldBlack();
                break;
            case Phase.SkipFadeIn:
                UpdateSkipFadeIn();
                break;
            case Phase.StormApproach:
                UpdateStormApproach();
                break;
            case Phase.FadingOut:
                UpdateFadeOut();
                break;
        }
    }

    // --------------------------------------------------------------
    //  Opening prologue & Intro on water
    // --------------------------------------------------------------

    private void UpdateOpeningPrologue()
    {
        // Timeline of one 8-second line: fade in from 0 to 0.9 s, fully visible until 7.1 s, fade
        // out from 7.1 to 8.0 s.
        openingLineTimer += Time.deltaTime;

        // Skip text by pressing Space or Enter
        var kb = Keyboard.current;
        // A press during the visible part jumps the timer to 7.1, so the line fades out at once
        // instead of vanishing. A press during the fade-in also jumps straight to 7.1, and one
        // during the fade-out changes nothing.
        if (kb != null && (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame || 
                          (kb.numpadEnterKey != null && kb.numpadEnterKey.wasPressedThisFrame)))
        {
            if (openingLineTimer < 7.1f)
            {
                openingLineTimer = 7.1f; // skip smoothly to the fade-out of the current line
            }
        }

        // The fade-out expression simplifies to 1 - (timer - 7.1) / 0.9. Example: timer 7.55 gives
        // alpha 0.5.
        float alpha = 1f;
        if (openingLineTimer < 0.9f) alpha = Mathf.Clamp01(openingLineTimer / 0.9f);
        else if (openingLineTimer > 7.1f) alpha = Mathf.Clamp01(1f - (openingLineTimer - 0.9f - 6.2f) / 0.9f);

        if (fadeCaptionText != null) fadeCaptionText.color = new Color(0.93f, 0.87f, 0.74f, alpha);

        // The overlay stays opaque the whole time; only the caption alpha changes between lines.
        if (openingLineTimer >= 8.0f)
        {
            openingLineIndex++;
            openingLineTimer = 0f;
            // After the last line the caption is hidden and the overlay starts fading out in
            // IntroFade.
            if (openingLineIndex >= OpeningLines.Length)
            {
                if (fadeCaptionText != null) fadeCaptionText.color = new Color(0.93f, 0.87f, 0.74f, 0f);
                phase = Phase.IntroFade;
                introFadeTimer = 0f;
            }
            else
            {
                if (fadeCaptionText != null) fadeCaptionText.text = OpeningLines[openingLineIndex];
            }
        }
    }

    /// <summary>
    /// Overlay alpha goes from 1 to 0 over introFadeDuration. Example: with 1.6 s, alpha is 0.5 at
    /// 0.8 s. At full transparency the modal opens and the cursor is freed.
    /// </summary>
    private void UpdateIntroFade()
    {
        introFadeTimer += Time.deltaTime;
        float a = Mathf.Clamp01(introFadeTimer / Mathf.Max(0.2f, introFadeDuration));
        if (fadeOverlay != null) fadeOverlay.color = new Color(0.01f, 0.015f, 0.025f, 1f - a);
        if (a >= 1f)
        {
            phase = Phase.IntroModal;
            if (introModalRoot != null) introModalRoot.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Enter, keypad Enter or Space dismiss the modal here. The OK button reaches the same method
    /// through its onClick listener.
    /// </summary>
    private void UpdateIntroModal()
    {
        var kb = Keyboard.current;
        if (kb != null && (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame))
        {
            DismissIntroModal();
        }
    }

    /// <summary>
    /// Ends the modal, shows the compass and restores boat control. The skip hint stays hidden
    /// until progress unlocks it.
    /// </summary>
    private void DismissIntroModal()
    {
        // The guard makes a button click and a key press landing in the same frame harmless,
        // because the second call returns.
        if (phase != Phase.IntroModal) return;
        if (introModalRoot != null) introModalRoot.SetActive(false);
        if (compassRoot != null) compassRoot.SetActive(true);
        if (skipHintRoot != null)
        {
            skipHintRoot.SetActive(false);
        }
        if (boatMovement != null)
        {
            boatMovement.enabled = true;
        }

        phase = Phase.VoyageToPhase2;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    // --------------------------------------------------------------
    //  1-й этап: вяло бултыхаемся к Phase2Point
    // --------------------------------------------------------------
    private void UpdateVoyageToPhase2()
    {
        // Nothing on this leg runs without a boat, so the phase never advances then.
        if (boat == null) return;

        // Entering a redirect trigger takes priority over progress: the skip starts at once,
        // without the hold and before the 20% unlock.
        if (phase2RedirectTriggers != null)
        {
            for (int i = 0; i < phase2RedirectTriggers.Length; i++)
            {
                var trigger = phase2RedirectTriggers[i];
                if (trigger != null && trigger.ContainsBoat(boat.position, 2.2f)) { BeginSkipTimeskip(); return; }
            }
        }

        // Example: startToPhase2Distance 330, radius 38 and a current distance of 184 give 1 -
        // (184 - 38) / 292 = 0.5.
        float distToPhase2 = HorizontalDistance(boat.position, phase2Pos);
        float raw = Mathf.Clamp01(1f - (distToPhase2 - phase2ArrivalRadius)
                               / Mathf.Max(1f, startToPhase2Distance - phase2ArrivalRadius));
        // Progress never decreases, so every blend below only moves forward even if the boat turns
        // back.
        maxPhase2Progress = Mathf.Max(maxPhase2Progress, raw);
        float t = maxPhase2Progress;

        // Надпись «удерживайте Enter для пропуска» только как только игрок уже доплыл до 20% пути
        // от старта до 3-го этапа — в начале 1-го этапа её трогать нельзя, иначе случайно перепрыгнет.
        bool skipUnlocked = t >= 0.2f;
        // SetActive is called only when the desired state differs, not every frame.
        if (skipHintRoot != null && skipHintRoot.activeSelf != skipUnlocked)
            skipHintRoot.SetActive(skipUnlocked);

        if (skipUnlocked)
        {
            var kb = Keyboard.current;
            // keypadEnter is null-checked here because the keyboard may lack it.
            bool holdingSkip = kb != null && (kb.enterKey.isPressed || (kb.numpadEnterKey != null && kb.numpadEnterKey.isPressed));
            if (holdingSkip)
            {
                skipHoldTimer += Time.deltaTime;
                if (skipHoldTimer >= skipHoldSeconds)
                {
                    BeginSkipTimeskip();
                    return;
                }
            }
            else if (skipHoldTimer > 0f)
            {
                // After 1.5 s held, releasing drains the timer to zero in 0.5 s, so a short
                // release does not throw away the whole hold.
                skipHoldTimer = Mathf.Max(0f, skipHoldTimer - Time.deltaTime * 3f);
            }
            // Refreshes the hint text and fill bar only while the hint is unlocked and visible.
            UpdateSkipUI();
        }
        else
        {
            skipHoldTimer = 0f;
        }

        if (oceanWeather != null)
        {
            // Weather has three segments: storm blend rises from 0 to 0.5 over t 0 to 0.25, holds
            // at 0.5 until 0.65, then a separate rough-to-storm blend eases from 0 to 1. Example:
            // t=0.825 gives (0.825 - 0.65) / 0.35 = 0.5, and SmoothStep keeps 0.5.
            if (t <= 0.25f)      oceanWeather.SetStormBlend((t / 0.25f) * 0.5f);
            else if (t < 0.65f)  oceanWeather.SetStormBlend(0.5f);
            else                 oceanWeather.SetRoughToStormBlend(Mathf.SmoothStep(0f, 1f, (t - 0.65f) / 0.35f));
        }
        // Lighting and fog follow progress linearly. At t=0.5 the day-to-night blend is 0.5 and
        // fog density is 0.00205.
        if (seaLighting != null) seaLighting.SetDayToNightBlend(t);

        RenderSettings.fogColor   = Color.Lerp(DayFogColor, NightFogColor, t);
        RenderSettings.fogDensity = Mathf.Lerp(0.0009f, 0.0032f, t);

        // Turns the lights on once at 35%. Until then the beam is neither rotated nor brightened.
        if (t >= 0.35f && !lighthouseActive)
        {
            lighthouseActive = true;
            if (distantBeamLight != null) distantBeamLight.enabled = true;
            if (distantOceanLight != null) distantOceanLight.enabled = true;
        }
        if (lighthouseActive)
        {
            // The beam ramps over the progress left after activation. At t = 0.675, beamT is 0.5,
            // which gives intensity 110000 and water brightness 1.8.
            float beamT = Mathf.Clamp01((t - 0.35f) / 0.65f);
            if (distantBeamLight != null) distantBeamLight.intensity = Mathf.Lerp(60000f, 160000f, beamT);
            if (distantOceanLight != null) distantOceanLight.waterBrightness = Mathf.Lerp(1.2f, 2.4f, beamT);
        }

        // The boat lantern lights once at the halfway point; the storm leg lights it too if this
        // was skipped.
        if (t >= 0.50f && !boatLanternIgnited) IgniteBoatLantern();

        // Добрёл до 3-го этапа естественно, без поджатых Enter
        if (distToPhase2 <= phase2ArrivalRadius || t >= 0.995f) EnterStormApproach(false);
    }

    /// <summary>
    /// Freezes the boat, hides the hint and compass, and sets the skip caption. Its alpha stays
    /// whatever it was, normally 0 after the prologue, until the fade-out raises it.
    /// </summary>
    private void BeginSkipTimeskip()
    {
        phase = Phase.SkipFadeOut;
        skipFadeTimer = 0f;
        skipHoldTimer = 0f;
        if (skipHintRoot != null) skipHintRoot.SetActive(false);
        if (compassRoot != null) compassRoot.SetActive(false);
        if (boatMovement != null) boatMovement.enabled = false; // на время телепорта стоим
        // Resetting skipHoldTimer here means a later return to the first leg would need a full
        // hold again.
        if (fadeCaptionText != null) fadeCaptionText.text = "Чуть позже...";
    }

    /// <summary>
    /// Overlay alpha goes from 0 to 1 over 0.75 s. The caption starts appearing at a=0.25 and is
    /// fully opaque from a=0.85.
    /// </summary>
    private void UpdateSkipFadeOut()
    {
        skipFadeTimer += Time.deltaTime;
        float a = Mathf.Clamp01(skipFadeTimer / SkipFadeTime);
        if (fadeOverlay != null) fadeOverlay.color = new Color(0.01f, 0.015f, 0.025f, a);
        if (fadeCaptionText != null) fadeCaptionText.color = new Color(0.93f, 0.87f, 0.74f, Mathf.Clamp01((a - 0.25f) / 0.6f));
        if (a >= 1f)
        {
            // The teleport and storm setup happen at full black, so the jump in position and
            // atmosphere is never seen.
            TeleportBoatToPhase2();
            EnterStormApproach(true);
            // This must come after EnterStormApproach(true), which leaves the phase unchanged on
            // the skip path.
            phase = Phase.SkipHoldBlack;
            skipFadeTimer = 0f;
        }
    }

    /// <summary>
    /// Holds black for 0.95 s with the storm state already applied behind the overlay.
    /// </summary>
    private void UpdateSkipHoldBlack()
    {
        skipFadeTimer += Time.deltaTime;
        if (skipFadeTimer >= SkipHoldBlackTime)
        {
            phase = Phase.SkipFadeIn;
            skipFadeTimer = 0f;
        }
    }

    /// <summary>
    /// The caption fades faster than the overlay and is gone by a ≈ 0.71 (1 / 1.4).
    /// </summary>
    private void UpdateSkipFadeIn()
    {
        skipFadeTimer += Time.deltaTime;
        float a = Mathf.Clamp01(skipFadeTimer / SkipFadeTime);
        if (fadeOverlay != null) fadeOverlay.color = new Color(0.01f, 0.015f, 0.025f, 1f - a);
        if (fadeCaptionText != null) fadeCaptionText.color = new Color(0.93f, 0.87f, 0.74f, Mathf.Clamp01(1f - a * 1.4f));
        if (a >= 1f)
        {
            // Exact zero alphas are written on completion, then control and the compass come back
            // and the storm leg begins.
            if (fadeOverlay != null) fadeOverlay.color = new Color(0.01f, 0.015f, 0.025f, 0f);
            if (fadeCaptionText != null) fadeCaptionText.color = new Color(0.93f, 0.87f, 0.74f, 0f);
            if (boatMovement != null) boatMovement.enabled = true;
            if (compassRoot != null) compassRoot.SetActive(true);
            phase = Phase.StormApproach;
        }
    }

    /// <summary>
    /// Moves the boat to phase2Pos while keeping its current height.
    /// </summary>
    private void TeleportBoatToPhase2()
    {
        if (boat == null) return;
        Vector3 landing = new Vector3(phase2Pos.x, boat.position.y, phase2Pos.z);
        boat.position = landing;
        Vector3 toCoast = coastTriggerPos - phase2Pos;
        toCoast.y = 0f;
        // Faces the boat toward the coast trigger unless the two points nearly coincide.
        if (toCoast.sqrMagnitude > 0.01f) boat.rotation = Quaternion.LookRotation(toCoast.normalized, Vector3.up);
        // Called after the move so leftover motion from before the teleport is not carried over.
        if (boatMovement != null) boatMovement.ResetMotion();
    }

    /// <summary>
    /// Snaps every first-leg effect to its end value. This matters after a skip, where the gradual
    /// ramp never finished, and it also starts the storm-leg ratchet from zero.
    /// </summary>
    private void EnterStormApproach(bool fromTimeskip)
    {
        // Pinning first-leg progress at 1 keeps the values consistent if that state is read again.
        maxPhase2Progress = 1f;
        maxStormProgress = 0f;
        lighthouseActive = true;

        if (skipHintRoot != null) skipHintRoot.SetActive(false);

        // Включаем свет дальнего маяка — с начала 3-го этапа он уже виден
        if (distantBeamLight != null) distantBeamLight.enabled = true;
        if (distantOceanLight != null) distantOceanLight.enabled = true;

        if (!boatLanternIgnited) IgniteBoatLantern();

        // Full rough-to-storm weather from the first storm frame on. UpdateStormApproach keeps
        // re-applying 1.
        if (oceanWeather != null) oceanWeather.SetRoughToStormBlend(1f);
        if (seaLighting != null) seaLighting.SetNightToDarkNightBlend(0f);

        RenderSettings.fogColor = NightFogColor;
        RenderSettings.fogDensity = 0.0032f;

        if (distantBeamLight != null) distantBeamLight.intensity = 160000f;
        if (distantOceanLight != null) distantOceanLight.waterBrightness = 2.4f;

        // Uses a shorter 1.5 s crossfade after a skip than after sailing there (4 s).
        if (GameMusicPlayer.Instance != null) GameMusicPlayer.Instance.CrossfadeToOpenSeaDark(fromTimeskip ? 1.5f : 4f);

        // Guarded so the reef mesh is built only once even if this method runs again.
        if (!stormStageSpawned)
        {
            stormStageSpawned = true;
            if (spawnCoastalRocks) SpawnCoastalReefObstacles();
        }

        // On the skip path the caller sets the phase itself, because the skip still has to hold
        // black and fade in.
        if (!fromTimeskip) phase = Phase.StormApproach;
    }

    /// <summary>
    /// Same ratchet pattern as the first leg, measured against coastTriggerPos and triggerRadius.
    /// </summary>
    private void UpdateStormApproach()
    {
        if (boat == null) return;

        float distToTrigger = HorizontalDistance(boat.position, coastTriggerPos);
        // Example: phase2ToTriggerDistance 270, radius 42, a denominator of 228 and a distance of
        // 156 give stormT 0.5. At that value fog density is 0.0052, beam intensity is 260000 and
        // water brightness is 3.3.
        float denom = Mathf.Max(1f, phase2ToTriggerDistance - triggerRadius);
        float raw = Mathf.Clamp01(1f - (distToTrigger - triggerRadius) / denom);
        maxStormProgress = Mathf.Max(maxStormProgress, raw);
        float stormT = maxStormProgress;

        if (oceanWeather != null) oceanWeather.SetRoughToStormBlend(1f);
        if (seaLighting != null) seaLighting.SetNightToDarkNightBlend(stormT);

        RenderSettings.fogColor   = Color.Lerp(NightFogColor, DarkFogColor, stormT);
        RenderSettings.fogDensity = Mathf.Lerp(0.0032f, 0.0072f, stormT);

        if (distantBeamLight != null) distantBeamLight.intensity = Mathf.Lerp(160000f, 360000f, stormT);
        if (distantOceanLight != null) distantOceanLight.waterBrightness = Mathf.Lerp(2.4f, 4.2f, stormT);

        // Reaching the radius starts the final fade. The caption text is set now, while its alpha
        // is still zero.
        if (distToTrigger <= triggerRadius)
        {
            phase = Phase.FadingOut;
            fadeTimer = 0f;
            if (compassRoot != null) compassRoot.SetActive(false);
            if (fadeCaptionText != null) fadeCaptionText.text = "Чуть ранее на маяке...";
        }
    }

    /// <summary>
    /// The caption starts appearing at overlay alpha 0.35 and is fully opaque from 0.85.
    /// </summary>
    private void UpdateFadeOut()
    {
        fadeTimer += Time.deltaTime;
        float a = Mathf.Clamp01(fadeTimer / fadeDuration);
        if (fadeOverlay != null) fadeOverlay.color = new Color(0.01f, 0.015f, 0.025f, a);
        if (fadeCaptionText != null) fadeCaptionText.color = new Color(0.93f, 0.87f, 0.74f, Mathf.Clamp01((a - 0.35f) / 0.5f));
        // The extra 1.2 s keeps the screen black with the caption readable before loading.
        if (fadeTimer >= fadeDuration + 1.2f)
        {
            // Free play is ended before the load when a GameManager exists.
            if (GameManager.Instance != null) GameManager.Instance.ExitFreePlay();
            SceneManager.LoadScene(nextSceneName);
        }
    }

    // --------------------------------------------------------------
    //  Boat lantern
    // --------------------------------------------------------------

    /// <summary>Находит фонарь на лодке или вешает компонент фонаря на найденный источник света.</summary>
    private BoatLanternLight FindOrAttachBoatLantern()
    {
        // Search order: an existing BoatLanternLight, then a Light whose parent name contains
        // "lantern" in any letter case, then the first Light found. Null is returned only when the
        // boat has no Light at all.
        if (boat == null) return null;
        // Inactive children are included in this search and in the Light scan below.
        var found = boat.GetComponentInChildren<BoatLanternLight>(true);
        if (found != null)
        {
            if (found.pointLight == null) found.pointLight = found.GetComponent<Light>();
            if (found.pointLight == null) found.pointLight = found.GetComponentInChildren<Light>(true);
            return found;
        }

        Light anyLight = null;
        // The first match under a "lantern" parent stops the loop. Otherwise anyLight keeps the
        // first Light seen.
        foreach (var candidate in boat.GetComponentsInChildren<Light>(true))
        {
            if (candidate.transform.parent != null && candidate.transform.parent.name.IndexOf("lantern", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                anyLight = candidate;
                break;
            }
            // ??= only fills the slot while it is still empty, so later candidates never replace
            // the first one.
            anyLight ??= candidate;
        }

        // A component is attached to the chosen light's object if none is there yet.
        if (anyLight != null)
        {
            var lantern = anyLight.GetComponent<BoatLanternLight>();
            if (lantern == null) lantern = anyLight.gameObject.AddComponent<BoatLanternLight>();
            lantern.pointLight = anyLight;
            return lantern;
        }

        // Null here makes IgniteBoatLantern create its own lantern object.
        return null;
    }

    private void IgniteBoatLantern()
    {
        if (boat == null) return;
        // Set first, so a later call skips ignition even if the lookup below fails.
        boatLanternIgnited = true;
        if (boatLantern == null) boatLantern = FindOrAttachBoatLantern();
        // With no usable light, a point light is created on the boat at local (0, 3.2, 1.5).
        if (boatLantern == null)
        {
            var lanternObj = new GameObject("BoatLantern");
            lanternObj.transform.SetParent(boat, false);
            lanternObj.transform.localPosition = new Vector3(0f, 3.2f, 1.5f);
            var lanternLight = lanternObj.AddComponent<Light>();
            lanternLight.type = LightType.Point;
            boatLantern = lanternObj.AddComponent<BoatLanternLight>();
            boatLantern.pointLight = lanternLight;
        }
        // Фиксированная яркость (без завязки на сложность)
        boatLantern.hardRange = boatLantern.easyRange;
        // Copying the easy values over the hard ones makes both settings of the lantern identical.
        boatLantern.hardIntensity = boatLantern.easyIntensity;
        boatLantern.hardWaterRange = boatLantern.easyWaterRange;
        boatLantern.hardWaterBrightness = boatLantern.easyWaterBrightness;

        if (boatLantern.pointLight != null) boatLantern.pointLight.enabled = true;
        boatLantern.enabled = true;
    }

    /// <summary>
    /// Builds one combined, collidable rock mesh flanking the final approach to the coast trigger.
    /// </summary>
    private void SpawnCoastalReefObstacles()
    {
        Vector3 from = new Vector3(phase2Pos.x, 0f, phase2Pos.z);
        Vector3 toCoast = coastTriggerPos - from;
        toCoast.y = 0f;
        // fwd points from phase2Pos to the trigger and falls back to +z when the points are under
        // 1 unit apart. side is fwd turned 90 degrees clockwise seen from above: fwd +z gives side
        // +x.
        Vector3 fwd = toCoast.sqrMagnitude > 1f ? toCoast.normalized : Vector3.forward;
        Vector3 side = new Vector3(fwd.z, 0f, -fwd.x);

        var gen = FindFirstObjectByType<SeaMapGenerator>();
        // Reuses the generator's rock material when one is available. Otherwise it makes a dark
        // material with the URP Lit shader, or Standard if that is not found.
        Material rockMat = gen != null ? gen.GetRockMaterial() : null;
        if (rockMat == null)
        {
            rockMat = new Material(Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard"));
            SetMatColor(rockMat, new Color(0.14f, 0.16f, 0.19f));
        }

        var verts = new List<Vector3>();
        var cols = new List<Color>();
        var tris = new List<int>();
        // A fixed seed gives the same reef on every run. The rng is also passed into
        // AddJaggedRock, so changing the order or number of draws changes the whole layout.
        var rng = new System.Random(4242);

        for (int i = 0; i < coastalRockCount; i++)
        {
            // With 12 rocks and length 240, distances run from 48.3 (i=0) to 231.7 (i=11), evenly
            // spaced.
            float backDist = Mathf.Lerp(40f, coastalReefLength, (i + 0.5f) / coastalRockCount);
            // The centre line sways up to 18 units to either side as it goes back from the
            // trigger.
            float lateral = Mathf.Sin(backDist * 0.028f) * 18f;
            float sideSign = (i % 2 == 0) ? 1f : -1f;
            // Even indices go to +side and odd ones to -side. Each rock sits 22 to 77 units from
            // the wavy line with the defaults (22 + rand × 55).
            float lateralPos = lateral + sideSign * (safeCorridorHalfWidth + (float)rng.NextDouble() * (coastalReefWidth * 0.5f));
            Vector3 basePos = coastTriggerPos - fwd * backDist + side * lateralPos;
            // The base is set below the waterline at -0.8.
            basePos.y = -0.8f;

            // Radius ranges from 5.8 to 9 and height from 5.5 to 12.
            float baseR = 5.8f + (float)rng.NextDouble() * 3.2f;
            float height = 5.5f + (float)rng.NextDouble() * 6.5f;
            float rotY = (float)rng.NextDouble() * Mathf.PI * 2f;
            SeaMapGenerator.AddJaggedRock(verts, cols, tris, basePos, baseR, height, rotY, rng);
        }

        // An empty vertex list, for example from a rock count of 0, creates no object.
        if (verts.Count <= 0) return;
        var go = new GameObject("CoastalReefObstacles");
        var mf = go.AddComponent<MeshFilter>();
        var mr = go.AddComponent<MeshRenderer>();
        var mc = go.AddComponent<MeshCollider>();
        var mesh = new Mesh { name = "PrologueCoastalRocksMesh" };
        // 32-bit indices allow more than 65535 vertices in the combined mesh.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.SetVertices(verts);
        mesh.SetColors(cols);
        mesh.SetTriangles(tris, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mf.sharedMesh = mesh;
        // The collider shares the render mesh, so the rocks physically block the boat where they
        // are drawn.
        mc.sharedMesh = mesh;
        mr.sharedMaterial = rockMat;
    }

    // --------------------------------------------------------------
    //  Палубный компас: диск крутится так, чтобы направление взгляда
    //  оставалось сверху, а стрелка всегда смотрит на дальний маяк.
    // --------------------------------------------------------------
    private void UpdateCompass()
    {
        // Skipped while the compass is hidden or there is no boat.
        if (compassRoot == null || !compassRoot.activeSelf || boat == null) return;

        Vector3 bearing = Vector3.ProjectOnPlane(
            (Camera.main != null ? Camera.main.transform : boat).forward, Vector3.up);
        // Uses the camera's forward flattened onto the ground, or the boat's if there is no main
        // camera. When looking almost straight up or down the flattened vector is near zero, so +z
        // is used instead.
        if (bearing.sqrMagnitude < 1e-3f) bearing = Vector3.forward;
        bearing.Normalize();

        // Диск крутится вместе с тем, куда смотрит камера, чтобы нос оставался наверху:
        if (compassDialRt != null)
        {
            // SignedAngle about up is positive for clockwise turns seen from above, and a positive
            // UI z rotation turns counter-clockwise. The dial therefore turns opposite to the
            // view, keeping the direction faced at the top.
            float angle = Vector3.SignedAngle(Vector3.forward, bearing, Vector3.up);
            compassDialRt.localEulerAngles = new Vector3(0f, 0f, angle);
        }

        if (compassNeedleRt != null)
        {
            // The needle is relative to the view, not the dial. A lighthouse 90 degrees to the
            // right gives ang=+90, so z=-90 swings the gold tip clockwise to point right.
            Vector3 toLight = coastLighthousePos - boat.position;
            toLight.y = 0f;
            if (toLight.sqrMagnitude > 1e-2f)
            {
                float ang = Vector3.SignedAngle(bearing, toLight.normalized, Vector3.up);
                // The last needle angle is kept while the boat is within 0.1 units of the
                // lighthouse horizontally.
                compassNeedleRt.localEulerAngles = new Vector3(0f, 0f, -ang);
            }
        }
    }

    /// <summary>
    /// Example: with skipHoldSeconds 2, a 1 s hold shows 50% and the fill bar covers half the
    /// width. Below 0.02 s the instruction text is shown instead.
    /// </summary>
    private void UpdateSkipUI()
    {
        if (skipHintText != null)
        {
            float progress = Mathf.Clamp01(skipHoldTimer / skipHoldSeconds);
            skipHintText.text = skipHoldTimer > 0.02f
                ? $"Пропуск плавания... {progress * 100f:0}%"
                : "Удерживайте [Enter], чтобы пропустить плавание";
        }
        if (skipFillRt != null)
        {
            float progress = Mathf.Clamp01(skipHoldTimer / skipHoldSeconds);
            // The fill's right anchor follows progress, so its width grows from the left edge.
            skipFillRt.anchorMax = new Vector2(progress, 1f);
        }
    }

    // --------------------------------------------------------------
    //  UI
    // --------------------------------------------------------------

    private void BuildUI()
    {
        // Buttons need an EventSystem to receive clicks, so one is ensured before the canvas is
        // built.
        EnsureEventSystem();
        // The canvas is parented to this object, so the UI goes away with the prologue.
        var canvasObj = new GameObject("SeaPrologueCanvas");
        canvasObj.transform.SetParent(transform, false);
        var canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 50;
        var scaler = canvasObj.AddComponent<CanvasScaler>();
        // Scales against 1920x1080, weighting width and height equally, so the pixel sizes below
        // are in reference units.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;
        canvasObj.AddComponent<GraphicRaycaster>();

        // Creation order sets draw order: compass, then skip hint, then fade overlay, then modal.
        // The overlay covers the compass and hint, and the modal draws above the overlay.
        BuildCompassUI(canvasObj.transform);

        // Подсказка пропуска — в правом верхнем углу, подальше от компаса
        skipHintRoot = CreatePanel("SkipHint", canvasObj.transform, new Color(0.08f, 0.09f, 0.11f, 0.62f));
        var skipHintRt = skipHintRoot.GetComponent<RectTransform>();
        skipHintRt.anchorMin = new Vector2(1f, 1f); skipHintRt.anchorMax = new Vector2(1f, 1f);
        skipHintRt.pivot = new Vector2(1f, 1f);
        skipHintRt.anchoredPosition = new Vector2(-26f, -26f);
        skipHintRt.sizeDelta = new Vector2(410f, 52f);
        skipHintText = CreateText("SkipHintText", skipHintRoot.transform, "Удерживайте [Enter], чтобы пропустить плавание",
            17, new Color(0.94f, 0.9f, 0.8f, 0.95f), TextAnchor.MiddleCenter);
        var skipHintTextRt = skipHintText.GetComponent<RectTransform>();
        skipHintTextRt.anchorMin = Vector2.zero; skipHintTextRt.anchorMax = Vector2.one;
        skipHintTextRt.offsetMin = new Vector2(10f, 8f); skipHintTextRt.offsetMax = new Vector2(-10f, -4f);

        // A 4-unit strip along the bottom of the hint panel, with the fill panel stretched inside
        // it.
        var skipFillBg = CreatePanel("SkipProgressBg", skipHintRoot.transform, new Color(1f, 1f, 1f, 0.15f));
        var skipFillBgRt = skipFillBg.GetComponent<RectTransform>();
        skipFillBgRt.anchorMin = new Vector2(0f, 0f); skipFillBgRt.anchorMax = new Vector2(1f, 0f);
        skipFillBgRt.pivot = new Vector2(0.5f, 0f);
        skipFillBgRt.anchoredPosition = Vector2.zero;
        skipFillBgRt.sizeDelta = new Vector2(0f, 4f);
        var skipFill = CreatePanel("SkipProgressFill", skipFillBg.transform, new Color(0.95f, 0.82f, 0.45f, 0.95f));
        skipFillRt = skipFill.GetComponent<RectTransform>();
        // The fill starts at zero width (anchorMax x = 0) until UpdateSkipUI widens it.
        skipFillRt.anchorMin = Vector2.zero; skipFillRt.anchorMax = new Vector2(0f, 1f);
        skipFillRt.offsetMin = Vector2.zero; skipFillRt.offsetMax = Vector2.zero;

        // Оверлей затемнения
        var overlay = CreatePanel("FadeOverlay", canvasObj.transform, new Color(0f, 0f, 0f, 0f));
        // Stretched over the whole canvas with zero offsets.
        var overlayRt = overlay.GetComponent<RectTransform>();
        overlayRt.anchorMin = Vector2.zero; overlayRt.anchorMax = Vector2.one;
        overlayRt.offsetMin = Vector2.zero; overlayRt.offsetMax = Vector2.zero;
        fadeOverlay = overlay.GetComponent<Image>();
        // The overlay does not receive pointer raycasts.
        fadeOverlay.raycastTarget = false;

        // This placeholder text is replaced in Start before it is ever visible.
        fadeCaptionText = CreateText("FadeCaption", overlay.transform, "Чуть ранее на маяке...",
            30, new Color(1f, 1f, 1f, 0f), TextAnchor.MiddleCenter);
        var capRt = fadeCaptionText.GetComponent<RectTransform>();
        capRt.anchorMin = Vector2.zero; capRt.anchorMax = Vector2.one;
        capRt.offsetMin = new Vector2(120f, 0f); capRt.offsetMax = new Vector2(-120f, 0f);
        fadeCaptionText.raycastTarget = false;

        // Built last so the modal sits above everything else.
        BuildIntroModal(canvasObj.transform);
    }

    /// <summary>
    /// The dial and needle are separate siblings with the same anchor and offset, so they share a
    /// centre while rotating independently.
    /// </summary>
    private void BuildCompassUI(Transform canvasParent)
    {
        // Root in the top-left, 116×138, leaving room for the 112-unit dial and the label below
        // it.
        compassRoot = new GameObject("LighthouseCompass", typeof(RectTransform));
        compassRoot.transform.SetParent(canvasParent, false);
        var rootRt = compassRoot.GetComponent<RectTransform>();
        // Компас — слева вверху, подальше от подсказки пропуска,
        // чтобы они не сливались.
        rootRt.anchorMin = new Vector2(0f, 1f); rootRt.anchorMax = new Vector2(0f, 1f);
        rootRt.pivot = new Vector2(0f, 1f);
        rootRt.anchoredPosition = new Vector2(28f, -26f);
        rootRt.sizeDelta = new Vector2(116f, 138f);

        // The dial centre is 56 units below the top, half its 112 height.
        var dialObj = new GameObject("CompassDial", typeof(RectTransform), typeof(Image));
        dialObj.transform.SetParent(compassRoot.transform, false);
        compassDialRt = dialObj.GetComponent<RectTransform>();
        compassDialRt.anchorMin = new Vector2(0.5f, 1f); compassDialRt.anchorMax = new Vector2(0.5f, 1f);
        compassDialRt.pivot = new Vector2(0.5f, 0.5f);
        compassDialRt.anchoredPosition = new Vector2(0f, -56f);
        compassDialRt.sizeDelta = new Vector2(112f, 112f);
        var dialImg = dialObj.GetComponent<Image>();
        dialImg.sprite = CreateCompassDialSprite();
        dialImg.raycastTarget = false;

        // Uses the same centre as the dial, so the needle rotates about the dial's middle.
        var needleObj = new GameObject("CompassNeedle", typeof(RectTransform), typeof(Image));
        needleObj.transform.SetParent(compassRoot.transform, false);
        compassNeedleRt = needleObj.GetComponent<RectTransform>();
        compassNeedleRt.anchorMin = new Vector2(0.5f, 1f); compassNeedleRt.anchorMax = new Vector2(0.5f, 1f);
        compassNeedleRt.pivot = new Vector2(0.5f, 0.5f);
        compassNeedleRt.anchoredPosition = new Vector2(0f, -56f);
        compassNeedleRt.sizeDelta = new Vector2(24f, 84f);
        var needleImg = needleObj.GetComponent<Image>();
        needleImg.sprite = CreateCompassNeedleSprite();
        needleImg.raycastTarget = false;

        // Label along the bottom 20 units of the root, below the dial.
        var label = CreateText("CompassLabel", compassRoot.transform, "МАЯК", 12, new Color(0.92f, 0.85f, 0.68f, 0.85f), TextAnchor.LowerCenter);
        label.fontStyle = FontStyle.Bold;
        var lblRt = label.GetComponent<RectTransform>();
        lblRt.anchorMin = new Vector2(0f, 0f); lblRt.anchorMax = new Vector2(1f, 0f);
        lblRt.pivot = new Vector2(0.5f, 0f);
        lblRt.anchoredPosition = Vector2.zero;
        lblRt.sizeDelta = new Vector2(0f, 20f);
        label.raycastTarget = false;
    }

    /// <summary>
    /// The 32×32 texture uses point filtering for a hard-edged pixel look.
    /// </summary>
    private static Sprite CreateCompassDialSprite()
    {
        // Пиксельный круг с метками 0/90/180/270° и промежуточными по 45°
        int sz = 32;
        // Unity texture rows count from the bottom, and Atan2 angles start at +x, so the major
        // ticks land at right, top, left and bottom.
        var tex = new Texture2D(sz, sz, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Point;
        // Centre 15.5, outer radius 15 and inner radius 12.9. Pixels beyond 15 are transparent,
        // and those from 12.9 to 15 form the rim.
        float centre = (sz - 1f) * 0.5f;
        float radOut = centre - 0.5f;
        float radIn = radOut - 2.1f;
        Color transp = new Color(0f, 0f, 0f, 0f);
        Color fillCol = new Color(0.07f, 0.09f, 0.12f, 0.88f);
        Color rimCol = new Color(0.76f, 0.62f, 0.36f, 1f);
        Color majorTickCol = new Color(0.95f, 0.86f, 0.64f, 1f);
        Color minorTickCol = new Color(0.65f, 0.62f, 0.52f, 0.85f);

        // Every pixel is written, so no uninitialised texture data is left.
        for (int y = 0; y < sz; y++)
        {
            for (int x = 0; x < sz; x++)
            {
                float dx = x - centre, dy = y - centre;
                float d = Mathf.Sqrt(dx * dx + dy * dy);
                if (d > radOut) { tex.SetPixel(x, y, transp); continue; }
                Color pix = (d >= radIn) ? rimCol : fillCol;

                // Ticks are drawn only in the band from 9.7 to 12.9 from the centre.
                if (d < radIn && d >= radIn - 3.2f)
                {
                    float ang = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                    if (ang < 0f) ang += 360f;
                    // Distance in degrees to the nearest multiple of 90 and of 45. Major ticks
                    // cover ±6 degrees; minor ones cover ±5 degrees and only the outer 2 units of
                    // the band.
                    float nearest90 = Mathf.Abs(Mathf.DeltaAngle(ang, Mathf.Round(ang / 90f) * 90f));
                    float nearest45 = Mathf.Abs(Mathf.DeltaAngle(ang, Mathf.Round(ang / 45f) * 45f));
                    if (nearest90 < 6f) pix = majorTickCol;
                    else if (nearest45 < 5f && d >= radIn - 2f) pix = minorTickCol;
                }
                // A small rim-coloured dot within 1.8 of the centre marks the pivot.
                if (d <= 1.8f) pix = rimCol;

                tex.SetPixel(x, y, pix);
            }
        }
        // Apply uploads the pixels; the sprite uses 100 pixels per unit with a centred pivot.
        tex.Apply();
        return Sprite.Create(tex, new Rect(0f, 0f, sz, sz), new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// The 11×32 diamond needle has a gold upper half and a steel lower half. Because UpdateCompass
    /// treats up as zero rotation, the gold tip is the end that points at the lighthouse.
    /// </summary>
    private static Sprite CreateCompassNeedleSprite()
    {
        int w = 11, h = 32;
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Point;
        // Half-width 5 and vertical centre 15.5.
        float hw = (w - 1f) * 0.5f;
        float centreY = (h - 1f) * 0.5f;
        Color transp = new Color(0f, 0f, 0f, 0f);
        Color gold = new Color(1f, 0.85f, 0.42f, 1f);
        Color ironSteel = new Color(0.45f, 0.5f, 0.56f, 0.92f);
        for (int y = 0; y < h; y++)
        {
            // yN runs from -1 at the bottom row to +1 at the top row.
            float yN = (y - centreY) / centreY;
            // Width shrinks linearly from 4.5 each side at the middle to 0 at both tips.
            float halfW = (1f - Mathf.Abs(yN)) * (hw - 0.5f);
            for (int x = 0; x < w; x++)
            {
                if (Mathf.Abs(x - hw) > halfW) { tex.SetPixel(x, y, transp); continue; }
                // Rows with yN ≥ 0, the upper half of the texture, are gold.
                tex.SetPixel(x, y, (yN >= 0f) ? gold : ironSteel);
            }
        }
        tex.Apply();
        return Sprite.Create(tex, new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// Builds the controls dialog and leaves it inactive. UpdateIntroFade shows it, and
    /// DismissIntroModal hides it.
    /// </summary>
    private void BuildIntroModal(Transform canvasParent)
    {
        // A semi-transparent full-screen backdrop sits behind the dialog.
        introModalRoot = CreatePanel("IntroModalBackdrop", canvasParent, new Color(0.02f, 0.025f, 0.035f, 0.55f));
        var backdropRt = introModalRoot.GetComponent<RectTransform>();
        backdropRt.anchorMin = Vector2.zero; backdropRt.anchorMax = Vector2.one;
        backdropRt.offsetMin = Vector2.zero; backdropRt.offsetMax = Vector2.zero;

        // A 620×340 dark frame with a paper panel inset 12 units inside it.
        var frame = CreatePanel("ModalFrame", introModalRoot.transform, new Color(0.2f, 0.14f, 0.1f, 0.98f));
        var frameRt = frame.GetComponent<RectTransform>();
        frameRt.anchorMin = new Vector2(0.5f, 0.5f); frameRt.anchorMax = new Vector2(0.5f, 0.5f);
        frameRt.sizeDelta = new Vector2(620f, 340f);

        var paper = CreatePanel("ModalPaper", frame.transform, new Color(0.92f, 0.87f, 0.76f, 1f));
        var paperRt = paper.GetComponent<RectTransform>();
        paperRt.anchorMin = Vector2.zero; paperRt.anchorMax = Vector2.one;
        paperRt.offsetMin = new Vector2(12f, 12f); paperRt.offsetMax = new Vector2(-12f, -12f);

        var title = CreateText("ModalTitle", paper.transform, "ОТКРЫТОЕ МОРЕ", 30, new Color(0.16f, 0.11f, 0.08f, 1f), TextAnchor.UpperCenter);
        title.fontStyle = FontStyle.Bold;
        var titleRt = title.GetComponent<RectTransform>();
        titleRt.anchorMin = new Vector2(0f, 1f); titleRt.anchorMax = new Vector2(1f, 1f);
        titleRt.pivot = new Vector2(0.5f, 1f);
        titleRt.anchoredPosition = new Vector2(0f, -24f);
        titleRt.sizeDelta = new Vector2(-40f, 44f);

        // The <b> tags render as bold because CreateText enables rich text.
        var body = CreateText("ModalBody", paper.transform,
            "<b>Управление судном:</b>\n" +
            "• <b>W / A / S / D</b> — ход и поворот руля\n" +
            "• <b>Q / E</b> — повернуть голову / осмотреться с борта\n" +
            "• <b>Esc</b> — меню паузы и журнал\n\n" +
            "Доплывите до далёкого маяка.",
            21, new Color(0.2f, 0.15f, 0.1f, 1f), TextAnchor.UpperLeft);
        var bodyRt = body.GetComponent<RectTransform>();
        bodyRt.anchorMin = new Vector2(0f, 0f); bodyRt.anchorMax = new Vector2(1f, 1f);
        // The 80-unit top offset keeps the body clear of the title.
        bodyRt.offsetMin = new Vector2(34f, 88f); bodyRt.offsetMax = new Vector2(-34f, -80f); // отступ снизу оставляет место под кнопку ОК

        // Кнопка ОК
        var okGo = CreatePanel("OkButton", paper.transform, new Color(0.54f, 0.35f, 0.17f, 1f));
        // OK button anchored to the paper's bottom centre, 22 units up.
        var okRt = okGo.GetComponent<RectTransform>();
        okRt.anchorMin = new Vector2(0.5f, 0f); okRt.anchorMax = new Vector2(0.5f, 0f);
        okRt.pivot = new Vector2(0.5f, 0f);
        okRt.anchoredPosition = new Vector2(0f, 22f);
        okRt.sizeDelta = new Vector2(200f, 52f);
        // The Image is the button's target graphic.
        var okBtn = okGo.AddComponent<Button>();
        okBtn.targetGraphic = okGo.GetComponent<Image>();
        // Clicking calls the same DismissIntroModal as the keyboard path.
        okBtn.onClick.AddListener(DismissIntroModal);

        var okTxt = CreateText("OkLabel", okGo.transform, "ОК", 24, Color.white, TextAnchor.MiddleCenter);
        okTxt.fontStyle = FontStyle.Bold;
        var okTxtRt = okTxt.GetComponent<RectTransform>();
        okTxtRt.anchorMin = Vector2.zero; okTxtRt.anchorMax = Vector2.one;
        okTxtRt.offsetMin = Vector2.zero; okTxtRt.offsetMax = Vector2.zero;

        // Hidden until the intro fade completes.
        introModalRoot.SetActive(false);
    }

    /// <summary>
    /// The new EventSystem uses the Input System UI module, matching the Keyboard.current input
    /// used elsewhere in this class.
    /// </summary>
    private void EnsureEventSystem()
    {
        if (FindFirstObjectByType<EventSystem>() != null) return;
        var esObj = new GameObject("EventSystem");
        esObj.AddComponent<EventSystem>();
        // Only created when no EventSystem is found in the scene.
        esObj.AddComponent<InputSystemUIInputModule>();
    }

    /// <summary>
    /// With no sprite assigned, the Image draws a solid rectangle in the given colour.
    /// </summary>
    private GameObject CreatePanel(string name, Transform parent, Color c)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        go.GetComponent<Image>().color = c;
        return go;
    }

    /// <summary>
    /// Relies on uiFont, so it must only be called after Start has loaded the font. Rich text is on
    /// and lines wrap horizontally.
    /// </summary>
    private Text CreateText(string name, Transform parent, string txt, int size, Color c, TextAnchor align)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var t = go.GetComponent<Text>();
        // The caller sets the anchors and size afterwards.
        t.font = uiFont; t.text = txt; t.fontSize = size; t.color = c; t.alignment = align; t.supportRichText = true;
        t.horizontalOverflow = HorizontalWrapMode.Wrap;
        return t;
    }

    /// <summary>
    /// Height is ignored. Example: (0,5,0) and (3,0,4) are 5 apart.
    /// </summary>
    private static float HorizontalDistance(Vector3 a, Vector3 b)
    {
        return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
    }

    /// <summary>
    /// Sets _BaseColor and _Color independently, writing whichever the shader has, so one call
    /// covers both URP and built-in shaders.
    /// </summary>
    private static void SetMatColor(Material m, Color c)
    {
        if (m.HasProperty(BaseColorId)) m.SetColor(BaseColorId, c);
        if (m.HasProperty(ColorId)) m.SetColor(ColorId, c);
    }
}
