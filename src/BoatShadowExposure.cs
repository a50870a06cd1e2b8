/*
 * Tracks how far darkness has taken the boat, as an exposure value from 0 to 1, and turns it into
 * slowdown and sinking. Each Update latches the tentacle counts registered since the previous
 * Update. It samples lighthouse illumination just above the boat, then raises exposure in darkness
 * or while tentacles are near and lowers it in light, scaled by the GameManager's active config.
 * UpdateBoatPhysicsFeedback then eases BoatMovement drag and the OceanBoatFloat sink offset toward
 * targets set by exposure and grabbing tentacles. Reaching full exposure switches to a one-time
 * consumed state where the boat sinks and R reloads the scene.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class BoatShadowExposure : MonoBehaviour
{
    [Header("State")]
    [Range(0f, 1f)]
    [SerializeField] private float exposure = 0f;

    [Header("Shadow & Light Rates (per second)")]
    [Min(0.01f)] public float fillRateInDarkness = 0.085f; 
    [Min(0.05f)] public float drainRateInLight = 0.45f;     
    [Min(0f)] public float extraBeamAngle = 3.5f;

    [Header("Sinking & Drag")]
    [Range(0.4f, 1.2f)] public float baseCruisingSpeedScale = 0.8f; 
    [Min(0f)] public float sinkSpeedOnDeath = 2.6f;
    [Min(1f)] public float maxDeathSinkDepth = 9f;

    [Header("Ink Veil (from Abyssal Mortars)")]
    [Min(2f)] public float maxInkVeilSeconds = 12f;

    public float Exposure01 => exposure;
    public float Safety01 => 1f - exposure;
    public bool IsInLight { get; private set; }
    public bool IsConsumed { get; private set; }

    public int NearbyTentacleCount { get; private set; }
    public int GrabbingTentacleCount { get; private set; }

    public float InkVeilTimer => inkVeilTimer;
    /// <summary>
    /// Reaches 1 once at least 3.5 seconds of veil remain; longer timers still read as 1.
    /// </summary>
    public float InkVeil01 => Mathf.Clamp01(inkVeilTimer / 3.5f);

    /// <summary>
    /// The Register methods increment these. At the start of each unconsumed, non-victory Update
    /// they are copied into the public counts and zeroed, so the public counts describe
    /// registrations made since the previous such Update.
    /// </summary>
    private int nearbyTentaclesThisFrame;
    private int grabbingTentaclesThisFrame;

    private BoatMovement boatMovement;
    private OceanBoatFloat oceanFloat;

    private float currentSinkOffset = 0f;
    private float inkVeilTimer = 0f;
    private bool deathSequenceTriggered = false;

    void Awake()
    {
        boatMovement = GetComponent<BoatMovement>();
        oceanFloat = GetComponent<OceanBoatFloat>();
    }

    /// <summary>Counts a tentacle reaching this boat during the current frame.</summary>
    public void RegisterNearbyTentacle()
    {
        nearbyTentaclesThisFrame++;
    }

    /// <summary>Counts a tentacle grabbing this boat during the current frame.</summary>
    public void RegisterGrabbingTentacle()
    {
        grabbingTentaclesThisFrame++;
    }

    /// <summary>Adds ink veil time, capped at maxInkVeilSeconds.</summary>
    public void AddInkVeil(float seconds)
    {
        // Ignores zero or negative amounts, and any addition after the boat is consumed.
        if (seconds <= 0f || IsConsumed) return;
        inkVeilTimer = Mathf.Min(maxInkVeilSeconds, inkVeilTimer + seconds);
    }

    /// <summary>
    /// Per-second exposure gain from nearby tentacles, rising steeply from the fourth: 1 gives
    /// 0.025, 4 gives 0.10, and 5 gives 0.10 + 0.04 = 0.14.
    /// </summary>
    private static float GetTentacleDrainRate(int count)
    {
        if (count <= 0) return 0f;
        if (count == 1) return 0.025f;
        if (count == 2) return 0.033333334f;
        if (count == 3) return 0.05f;
        return 0.10f + ((count - 4) * 0.04f);
    }

    void Update()
    {
        // Once consumed, only the death sink and the restart key run. The sink offset moves toward
        // maxDeathSinkDepth at sinkSpeedOnDeath, so 2.6 per second covers 9 units in about 3.5
        // seconds.
        if (IsConsumed)
        {
            if (oceanFloat != null)
            {
                currentSinkOffset = Mathf.MoveTowards(currentSinkOffset, maxDeathSinkDepth, sinkSpeedOnDeath * Time.deltaTime);
                oceanFloat.extraSinkOffset = currentSinkOffset;
            }

            if (Keyboard.current != null && Keyboard.current.rKey.wasPressedThisFrame)
            {
                // Clears the victory flag before reloading, because GameManager is kept across
                // scene loads.
                GameManager.Instance?.ResetRunState();
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
            return;
        }

        // After victory nothing below runs, so exposure and physics feedback stay as they were.
        if (GameManager.Instance != null && GameManager.Instance.IsVictory) return;

        NearbyTentacleCount = nearbyTentaclesThisFrame;
        GrabbingTentacleCount = grabbingTentaclesThisFrame;
        nearbyTentaclesThisFrame = 0;
        grabbingTentaclesThisFrame = 0;

        // Samples light 1.2 units above the pivot; an illumination of at least 0.35 counts as
        // being in light.
        Vector3 boatPos = transform.position + Vector3.up * 1.2f;
        float illumination = OceanLighthouseLight.GetIlluminationStrength(boatPos, extraBeamAngle);
        IsInLight = illumination >= 0.35f;
        if (inkVeilTimer > 0f)
        {
            // Veil time wears 1.75 times faster in light than in darkness.
            var veilWearRate = IsInLight ? 1.75f : 1f;
            inkVeilTimer = Mathf.Max(0f, inkVeilTimer - veilWearRate * Time.deltaTime);
        }

        var gm = GameManager.Instance;
        // With the shadow debuff off, exposure is held at 0 and the counts are cleared. The boat
        // then gets no grab slowdown, and the death check below never runs.
        if (gm != null && !gm.ShadowDebuffEnabled)
        {
            exposure = 0f;
            NearbyTentacleCount = 0;
            GrabbingTentacleCount = 0;
            UpdateBoatPhysicsFeedback();
            return;
        }

        float shadowMult = gm != null ? gm.ShadowFillRateMultiplier : 1f;
        float drainMult = gm != null ? gm.TentacleDrainMultiplier : 1f;

        float fillInDark = IsInLight ? 0f : fillRateInDarkness * shadowMult;
        float tentacleDrain = GetTentacleDrainRate(NearbyTentacleCount) * drainMult;

        // Nearby tentacles take precedence over the light branch, so exposure keeps rising even in
        // light, where fillInDark is 0. Medium example, one tentacle in darkness: 0.025 × 0.65 +
        // 0.085 × 0.76 ≈ 0.081 per second, about 12 seconds from 0 to 1.
        if (NearbyTentacleCount > 0)
        {
            exposure += (tentacleDrain + fillInDark) * Time.deltaTime;
        }
        else if (IsInLight)
        {
            // Light drain scales with illumination clamped to 0.35–1.8, so at illumination 1
            // exposure falls by 0.45 per second.
            exposure -= drainRateInLight * Mathf.Clamp(illumination, 0.35f, 1.8f) * Time.deltaTime;
        }
        else
        {
            exposure += fillInDark * Time.deltaTime;
        }

        exposure = Mathf.Clamp01(exposure);
        UpdateBoatPhysicsFeedback();

        // deathSequenceTriggered makes the death setup run once; movement drag is set low before
        // the component is disabled.
        if (exposure >= 1f && !deathSequenceTriggered)
        {
            deathSequenceTriggered = true;
            IsConsumed = true;

            if (boatMovement != null)
            {
                boatMovement.externalDragMultiplier = 0.15f;
                boatMovement.enabled = false;
            }

            // Both lookups are optional; a missing spawner or beam only skips its effect.
            var tentacleSpawner = FindFirstObjectByType<AbyssalTentacleSpawner>();
            if (tentacleSpawner != null)
            {
                tentacleSpawner.SpawnSinkingRing(6);
            }

            var lighthouseBeam = FindFirstObjectByType<StormLighthouseBeam>();
            if (lighthouseBeam != null)
            {
                lighthouseBeam.LockOnTarget(transform);
            }
        }
    }

    private void UpdateBoatPhysicsFeedback()
    {
        if (boatMovement != null)
        {
            // Speed factor by grabbing tentacle count, with three or more sharing the lowest
            // value. With one grab at defaults the target is 0.8 × 1 × 0.48 = 0.384.
            float grabPenalty = GrabbingTentacleCount switch
            {
                0 => 1.00f,
                1 => 0.48f,
                2 => 0.26f,
                _ => 0.14f
            };

            float boatSpeedMult = GameManager.Instance != null ? GameManager.Instance.BoatSpeedMultiplier : 1f;
            float targetSpeed = baseCruisingSpeedScale * boatSpeedMult * grabPenalty;

            // Lerping by deltaTime × 4 each frame eases drag toward the target over several frames
            // instead of snapping.
            boatMovement.externalDragMultiplier = Mathf.Lerp(
                boatMovement.externalDragMultiplier,
                targetSpeed,
                Time.deltaTime * 4f
            );
        }

        if (oceanFloat != null)
        {
            // Sinking starts only above 0.35 exposure and adds 0.42 per grabbing tentacle:
            // exposure 0.85 with one grab gives 0.5 × 1.15 + 0.42 = 0.995.
            float targetSink = (Mathf.Max(0f, exposure - 0.35f) * 1.15f) + (GrabbingTentacleCount * 0.42f);

            // This eased offset is also the starting point the death sink moves from.
            currentSinkOffset = Mathf.Lerp(currentSinkOffset, targetSink, Time.deltaTime * 2.5f);
            oceanFloat.extraSinkOffset = currentSinkOffset;
        }
    }
}
