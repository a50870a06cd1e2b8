/*
 * Steers a lighthouse spotlight by keyboard or mouse, narrows or widens its beam, and models lens
 * overheating and a fade as the boat nears the goal. Each Update first fades the light from the
 * boat's route progress, then either tracks a locked target or reads input, integrates yaw and
 * pitch, updates heat and focus, and writes the rotation. ApplyFocus is where the spot angle,
 * overheat state and fade multipliers become light intensity, range, water brightness and camera
 * field of view, so every path that changes them calls it. Awake captures the base light, camera
 * and pivot values that later scaling is relative to.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Rotor light for "Storm Keeper".
/// Includes an inertia system (velocity accumulated with lerp), dynamic beam focus control (SpotLight angle & intensity) and spotlight overheating.
/// </summary>
[DisallowMultipleComponent]
public class StormLighthouseBeam : MonoBehaviour
{
    /// <summary>
    /// Yaw is kept as an offset from baseYaw, which is read from this pivot in Awake, so the world
    /// Y angle is always baseYaw plus the offset.
    /// </summary>
    [Header("Transforms")]
    [Tooltip("Rotates around world Y (left/right). Defaults to this transform.")]
    public Transform yawPivot;

    [Tooltip("Rotates around local X (up/down beam angle). Assign the Spot Light transform.")]
    public Transform pitchPivot;

    [Tooltip("Optional wheel or crank visual rotated when steering.")]
    public Transform wheelVisual;

    [Header("Rotation Speed & Inertia")]
    [Min(1f)] public float yawSpeed = 38f;
    [Min(1f)] public float pitchSpeed = 22f;

    /// <summary>
    /// Exponential blend rate toward the target keyboard turn speed while a key is held; damping is
    /// the rate once the key is released. Neither is used in mouse mode.
    /// </summary>
    [Min(0.5f)] public float acceleration = 6f;

    [Min(0.5f)] public float damping = 5f;

    [Header("Limits")]
    public bool clampYaw = true;
    /// <summary>
    /// With clampYaw set, the offset is limited on both sides of baseYaw, so the default 105 allows
    /// a 210-degree sweep.
    /// </summary>
    [Range(15f, 180f)] public float maxYawOffset = 105f;
    [Range(1f, 40f)] public float minPitch = 2f;
    [Range(15f, 75f)] public float maxPitch = 48f;

    /// <summary>
    /// The spot angle changes by focusSpeed degrees per second of focus input. The camera field of
    /// view maps linearly from the min..max spot angle onto min..max camera field of view.
    /// </summary>
    [Header("Lens Focus & Camera Zoom (LMB / RMB)")]
    [Min(5f)] public float focusSpeed = 24f;
    [Range(6f, 25f)] public float minSpotAngle = 11f;
    [Range(30f, 75f)] public float maxSpotAngle = 44f;
    [Range(0.2f, 1f)] public float innerAngleRatio = 0.5f;
    [Range(0.4f, 1.2f)] public float beamBrightnessScale = 0.8f;
    public bool zoomCameraWithFocus = true;
    [Range(15f, 50f)] public float minCameraFov = 24f;
    [Range(50f, 85f)] public float maxCameraFov = 68f;

    [Header("Lens Overheat Debuff")]
    [Range(14f, 30f)] public float heatThresholdAngle = 22f;
    [Min(0.02f)] public float heatBuildRate = 0.135f;
    [Min(0.05f)] public float heatCoolRate = 0.26f;
    /// <summary>
    /// Length of the forced overheat phase; while it lasts, heat reads as the fraction of this time
    /// still remaining.
    /// </summary>
    [Min(0.5f)] public float overheatCooldownDuration = 2.6f;

    [Header("Keeper Fading (Distance to Goal)")]
    [Tooltip("Включает постепенное угасание света маяка по мере приближения лодки к финишу.")]
    public bool enableKeeperFading = true;
    /// <summary>
    /// Floors reached at the goal: each fade multiplier moves from 1 at progress 0 to its floor at
    /// progress 1.
    /// </summary>
    [Range(0.15f, 1f)] public float minFadeBrightnessMul = 0.36f;
    [Range(0.25f, 1f)] public float minFadeWaterMul = 0.45f;
    [Range(0.4f, 1f)] public float minFadeRangeMul = 0.72f;
    [Range(0.4f, 1f)] public float minFadeBurnMul = 0.72f;

    /// <summary>Множитель поражения плавника (огонь) от остаточной яркости маяка; обновляется в <c>Update</c>.</summary>
    public static float CurrentBurnDamageMultiplier { get; private set; } = 1f;

    /// <summary>
    /// Keyboard schemes add together, so D plus Right sums to 2 before keyboard mode clamps it to
    /// 1. Q/E focus exists only in the WASD scheme.
    /// </summary>
    public bool useWASD;
    public bool useArrows;
    [Header("Input")]
    public bool useMouse = true;
    /// <summary>
    /// Degrees per pixel of mouse delta, further scaled by camera zoom. maxMouseAngularSpeed caps
    /// each frame's turn at that many degrees per second times deltaTime.
    /// </summary>
    [Min(0.01f)] public float mouseSensitivity = 0.045f;
    [Min(10f)] public float maxMouseAngularSpeed = 75f;
    [Min(0.5f)] public float mouseInertia = 16f;
    public bool lockCursorInPlayMode = true;

    /// <summary>
    /// These defaults stay in use only when Awake finds no pitch pivot, light, camera or ocean
    /// light to read from.
    /// </summary>
    private float currentPitch = 16f;
    private float baseSpotAngle = 30f;
    private float baseCameraFov = 60f;
    private float baseRange = 280f;
    private float baseIntensity = 90000f;
    private float baseWaterBrightness = 2.8f;

    private float currentSpotAngle = 30f;
    private float fadeBrightnessMul = 1f;
    private float fadeWaterMul = 1f;
    private float fadeRangeMul = 1f;

    private float baseYaw;
    private float currentYawOffset;
    private float currentYawVel;
    private float currentPitchVel;

    private Light spotLight;
    private Camera lighthouseCamera;
    private OceanLighthouseLight oceanLight;
    /// <summary>
    /// lensHeat is kept in 0..1. overheatTimer counts down from overheatCooldownDuration while the
    /// lens is forced open.
    /// </summary>
    private float lensHeat;
    private float overheatTimer;

    private Transform lockedTarget;
    private BoatMovement cachedBoat;
    private SeaMapGenerator cachedSeaMap;

    public float LensHeat01 => lensHeat;
    public bool IsOverheated => overheatTimer > 0f;

    /// <summary>
    /// A non-null target makes Update skip all input and steer through UpdateLockedOnTarget;
    /// passing null hands control back.
    /// </summary>
    public void LockOnTarget(Transform target)
    {
        lockedTarget = target;
    }

    /// <summary>
    /// Rebases yaw on the pivot's current world Y and zeroes the offset and yaw velocity, so the
    /// yaw clamp is then measured from the new heading.
    /// </summary>
    public void ResetBaseYawFromTransform()
    {
        if (yawPivot == null) yawPivot = transform;
        baseYaw = yawPivot.eulerAngles.y;
        currentYawOffset = 0f;
        currentYawVel = 0f;
        ApplyRotation();
    }

    private void Awake()
    {
        if (yawPivot == null) yawPivot = transform;
        baseYaw = yawPivot.eulerAngles.y;

        if (pitchPivot != null)
        {
            // localEulerAngles reports 0..360, so a tilt of -10 reads as 350 and is mapped back to
            // -10 before clamping.
            float startPitch = pitchPivot.localEulerAngles.x;
            if (startPitch > 180f) startPitch -= 360f;
            currentPitch = Mathf.Clamp(startPitch, minPitch, maxPitch);
            // Lights under the pitch pivot are preferred; the whole hierarchy is searched only if
            // none is found there.
            spotLight = pitchPivot.GetComponentInChildren<Light>();
            oceanLight = pitchPivot.GetComponentInChildren<OceanLighthouseLight>();
        }

        if (spotLight == null)
            spotLight = GetComponentInChildren<Light>();
        if (oceanLight == null)
            oceanLight = GetComponentInChildren<OceanLighthouseLight>();

        lighthouseCamera = GetComponentInChildren<Camera>();
        if (lighthouseCamera != null)
            baseCameraFov = lighthouseCamera.fieldOfView;

        if (spotLight != null)
        {
            // Floors keep the bases usable if the light starts small: a 5-degree spot becomes a
            // 12-degree base, which openness in ApplyFocus is measured against.
            baseSpotAngle = Mathf.Max(spotLight.spotAngle, 12f);
            baseRange = Mathf.Max(spotLight.range, 50f);
            baseIntensity = Mathf.Max(spotLight.intensity, 100f);
            currentSpotAngle = Mathf.Clamp(baseSpotAngle, minSpotAngle, maxSpotAngle);
        }

        if (oceanLight != null)
            baseWaterBrightness = oceanLight.waterBrightness;

        // ApplyFocus then writes the starting angle, intensity, range and field of view from the
        // captured bases.
        ApplyRotation();
        CurrentBurnDamageMultiplier = 1f;
        ApplyFocus();
        if (Application.isPlaying && useMouse && lockCursorInPlayMode)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private void OnDisable()
    {
        // The burn multiplier is static, so it is put back to 1 when this component stops driving
        // it.
        CurrentBurnDamageMultiplier = 1f;
        if (Application.isPlaying && lockCursorInPlayMode)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    private void Update()
    {
        // Zero time scale or any open menu or end screen freezes the beam entirely, fading and
        // heat included.
        if (Time.timeScale <= 0f || JournalMenuUI.IsOpen || StormStartMenuUI.IsOpen || StormSplitHUD.IsEndScreenOpen) return;

        UpdateKeeperFading(Time.deltaTime);

        if (lockedTarget != null)
        {
            UpdateLockedOnTarget(Time.deltaTime);
            return;
        }

        float yawInput = 0f;
        float pitchInput = 0f;
        float focusInput = 0f;

        float dt = Time.deltaTime;
        Keyboard keyboard = Keyboard.current;
        Mouse mouse = Mouse.current;

        // When the cursor is not locked, a left click relocks it; since this runs before the mouse
        // branch, that same click also narrows the focus this frame.
        if (useMouse && lockCursorInPlayMode && Cursor.lockState != CursorLockMode.Locked && mouse != null)
        {
            if (mouse.leftButton.wasPressedThisFrame)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        if (keyboard != null)
        {
            if (useWASD)
            {
                yawInput += (keyboard.dKey.isPressed ? 1f : 0f) - (keyboard.aKey.isPressed ? 1f : 0f);
                // W lowers the pitch angle and S raises it; the arrow keys below follow the same
                // signs.
                pitchInput += (keyboard.sKey.isPressed ? 1f : 0f) - (keyboard.wKey.isPressed ? 1f : 0f);
                focusInput += (keyboard.eKey.isPressed ? 1f : 0f) - (keyboard.qKey.isPressed ? 1f : 0f);
            }
            if (useArrows)
            {
                yawInput += (keyboard.rightArrowKey.isPressed ? 1f : 0f) - (keyboard.leftArrowKey.isPressed ? 1f : 0f);
                pitchInput += (keyboard.downArrowKey.isPressed ? 1f : 0f) - (keyboard.upArrowKey.isPressed ? 1f : 0f);
            }
        }

        // Mouse mode is direct: each delta is applied as an angle at once and keyboard turning is
        // ignored, though Q/E focus still counts. Velocity is derived from the delta and is used
        // by the wheel visual.
        if (useMouse && mouse != null && (!lockCursorInPlayMode || Cursor.lockState == CursorLockMode.Locked))
        {
            Vector2 mouseDelta = mouse.delta.ReadValue();
            // Zooming in shrinks the ratio, e.g. a field of view of 24 over a base of 60 gives
            // 0.4, so the same mouse motion turns the beam less.
            float camZoomRatio = (zoomCameraWithFocus && lighthouseCamera != null && baseCameraFov > 1f)
                ? Mathf.Clamp(lighthouseCamera.fieldOfView / baseCameraFov, 0.3f, 1.2f)
                : 1f;

            float deltaScale = mouseSensitivity * camZoomRatio;
            // At 75 degrees per second and 60 fps, the cap is about 1.25 degrees per frame however
            // fast the mouse moves.
            float maxDeltaPerFrame = maxMouseAngularSpeed * dt;

            float yawDelta = Mathf.Clamp(mouseDelta.x * deltaScale, -maxDeltaPerFrame, maxDeltaPerFrame);
            float pitchDelta = Mathf.Clamp(-mouseDelta.y * deltaScale, -maxDeltaPerFrame, maxDeltaPerFrame);

            currentYawVel = dt > 0.0001f ? yawDelta / dt : 0f;
            currentPitchVel = dt > 0.0001f ? pitchDelta / dt : 0f;

            currentYawOffset += yawDelta;
            if (clampYaw) currentYawOffset = Mathf.Clamp(currentYawOffset, -maxYawOffset, maxYawOffset);
            currentPitch = Mathf.Clamp(currentPitch + pitchDelta, minPitch, maxPitch);

            if (mouse.leftButton.isPressed) focusInput -= 1f;
            if (mouse.rightButton.isPressed) focusInput += 1f;
        }
        else
        {
            yawInput = Mathf.Clamp(yawInput, -1f, 1f);
            pitchInput = Mathf.Clamp(pitchInput, -1f, 1f);

            // Held input blends toward the target speed at the acceleration rate, and released
            // input decays toward zero at the damping rate. 1 - exp(-rate*dt) keeps this
            // frame-rate independent: rate 6 at dt 0.016 gives about 0.092.
            float yawBlend = Mathf.Abs(yawInput) > 0.05f ? acceleration : damping;
            float pitchBlend = Mathf.Abs(pitchInput) > 0.05f ? acceleration : damping;

            currentYawVel = Mathf.Lerp(currentYawVel, yawInput * yawSpeed, 1f - Mathf.Exp(-yawBlend * dt));
            currentPitchVel = Mathf.Lerp(currentPitchVel, pitchInput * pitchSpeed, 1f - Mathf.Exp(-pitchBlend * dt));

            currentYawOffset += currentYawVel * dt;
            if (clampYaw) currentYawOffset = Mathf.Clamp(currentYawOffset, -maxYawOffset, maxYawOffset);
            currentPitch = Mathf.Clamp(currentPitch + currentPitchVel * dt, minPitch, maxPitch);
        }

        // Holding both mouse buttons cancels to zero; mouse and Q/E input together are clamped to
        // ±1.
        focusInput = Mathf.Clamp(focusInput, -1f, 1f);

        // Heat runs only when the GameManager multiplier is positive and either there is no
        // GameManager or one of its two flags is set. Otherwise heat and timer are zeroed and
        // focus is free.
        float overheatRateMul = (GameManager.Instance != null) ? GameManager.Instance.LensOverheatMultiplier : 1f;
        if (overheatRateMul > 0.001f && (GameManager.Instance == null || GameManager.Instance.ShadowDebuffEnabled || GameManager.Instance.IsCustomConfig))
        {
            if (overheatTimer > 0f)
            {
                // During overheat, focus input is ignored and the beam drifts toward 42 degrees.
                // ApplyFocus sees the running timer and cuts brightness to 42 percent.
                overheatTimer -= dt;
                lensHeat = Mathf.Clamp01(overheatTimer / overheatCooldownDuration);
                currentSpotAngle = Mathf.Lerp(currentSpotAngle, 42f, 1f - Mathf.Exp(-4f * dt));
                ApplyFocus();
            }
            else
            {
                if (currentSpotAngle < heatThresholdAngle)
                {
                    // Building heat uses the GameManager multiplier; cooling does not.
                    lensHeat += heatBuildRate * overheatRateMul * dt;
                }
                else
                {
                    lensHeat -= heatCoolRate * dt;
                }

                lensHeat = Mathf.Clamp01(lensHeat);

                // Overheat starts when the clamped heat reaches 1. Focus input still applies in
                // that same frame, and the forced widening begins on the next one.
                if (lensHeat >= 1f)
                {
                    overheatTimer = overheatCooldownDuration;
                }

                if (Mathf.Abs(focusInput) > 0.01f)
                {
                    currentSpotAngle = Mathf.Clamp(currentSpotAngle + focusInput * focusSpeed * dt, minSpotAngle, maxSpotAngle);
                    ApplyFocus();
                }
            }
        }
        else
        {
            lensHeat = 0f;
            overheatTimer = 0f;
            if (Mathf.Abs(focusInput) > 0.01f)
            {
                currentSpotAngle = Mathf.Clamp(currentSpotAngle + focusInput * focusSpeed * dt, minSpotAngle, maxSpotAngle);
                ApplyFocus();
            }
        }

        ApplyRotation();

        // The wheel turns at 2.5 times the yaw rate with the opposite sign, and stays still below
        // 0.1 degrees per second.
        if (wheelVisual != null && Mathf.Abs(currentYawVel) > 0.1f)
            wheelVisual.Rotate(Vector3.forward, -currentYawVel * 2.5f * dt, Space.Self);
    }

    /// <summary>
    /// Replaces only the yaw of the yaw pivot's world angles and the pitch of the pitch pivot's
    /// local angles, keeping the other two axes as read.
    /// </summary>
    private void ApplyRotation()
    {
        if (yawPivot != null)
        {
            Vector3 yawEuler = yawPivot.eulerAngles;
            yawPivot.eulerAngles = new Vector3(yawEuler.x, baseYaw + currentYawOffset, yawEuler.z);
        }

        if (pitchPivot != null)
        {
            Vector3 localEuler = pitchPivot.localEulerAngles;
            pitchPivot.localEulerAngles = new Vector3(currentPitch, localEuler.y, localEuler.z);
        }
    }

    private void ApplyFocus()
    {
        if (spotLight == null) return;

        spotLight.spotAngle = currentSpotAngle;
        spotLight.innerSpotAngle = currentSpotAngle * innerAngleRatio;

        // openness is the base angle over the current one, with the current angle floored at 5.
        // Narrowing from 30 to 15 gives openness 2, brightness factor 2^1.15 ≈ 2.22 and range
        // factor 2^0.45 ≈ 1.37.
        float openness = baseSpotAngle / Mathf.Max(currentSpotAngle, 5f);
        
        float brightnessFactor = Mathf.Clamp(Mathf.Pow(openness, 1.15f), 0.35f, 2.5f);
        float rangeFactor = Mathf.Clamp(Mathf.Pow(openness, 0.45f), 0.6f, 1.45f);

        float overheatMul = (overheatTimer > 0f) ? 0.42f : 1f;

        spotLight.intensity = baseIntensity * brightnessFactor * overheatMul * beamBrightnessScale * fadeBrightnessMul;
        spotLight.range = baseRange * rangeFactor * fadeRangeMul;

        if (oceanLight != null)
        {
            // Water brightness scales by openness directly, clamped to 0.45..1.9, rather than by a
            // power curve.
            oceanLight.waterBrightness = baseWaterBrightness * Mathf.Clamp(openness, 0.45f, 1.9f) * overheatMul * beamBrightnessScale * fadeWaterMul;
        }

        if (zoomCameraWithFocus && lighthouseCamera != null)
        {
            // The field of view follows the spot angle alone, ignoring baseCameraFov: with the
            // defaults, 11 degrees gives minCameraFov and 44 gives maxCameraFov.
            float camT = Mathf.InverseLerp(minSpotAngle, maxSpotAngle, currentSpotAngle);
            lighthouseCamera.fieldOfView = Mathf.Lerp(minCameraFov, maxCameraFov, camT);
        }
    }

    private void UpdateKeeperFading(float dt)
    {
        if (!enableKeeperFading)
        {
            // With fading off, the multipliers snap back to 1, and ApplyFocus runs again only if
            // one of them had changed.
            if (fadeBrightnessMul != 1f || fadeWaterMul != 1f || fadeRangeMul != 1f || CurrentBurnDamageMultiplier != 1f)
            {
                fadeBrightnessMul = 1f;
                fadeWaterMul = 1f;
                fadeRangeMul = 1f;
                CurrentBurnDamageMultiplier = 1f;
                ApplyFocus();
            }
            return;
        }

        // The boat and map are searched for each frame until both are found; until then fading
        // keeps its last values.
        if (cachedBoat == null) cachedBoat = FindFirstObjectByType<BoatMovement>();
        if (cachedSeaMap == null) cachedSeaMap = FindFirstObjectByType<SeaMapGenerator>();

        if (cachedBoat == null || cachedSeaMap == null) return;

        Vector2 startXZ = new Vector2(cachedSeaMap.StartPosition.x, cachedSeaMap.StartPosition.z);
        Vector2 goalXZ = new Vector2(cachedSeaMap.GoalPosition.x, cachedSeaMap.GoalPosition.z);
        Vector2 boatXZ = new Vector2(cachedBoat.transform.position.x, cachedBoat.transform.position.z);

        float totalRoute = Vector2.Distance(startXZ, goalXZ);
        // A start and goal less than 1 unit apart give no usable route, so fading is skipped.
        if (totalRoute < 1f) return;

        float distToGoal = Vector2.Distance(boatXZ, goalXZ);
        // Progress uses straight-line distance to the goal, not distance travelled. Halfway gives
        // 0.5 and a brightness target of lerp(1, 0.36, 0.5) = 0.68. A boat farther away than the
        // route length clamps to 0.
        float progress = Mathf.Clamp01(1f - (distToGoal / totalRoute));

        float targetBrightness = Mathf.Lerp(1f, minFadeBrightnessMul, progress);
        float targetWater = Mathf.Lerp(1f, minFadeWaterMul, progress);
        float targetRange = Mathf.Lerp(1f, minFadeRangeMul, progress);
        float targetBurn = Mathf.Lerp(1f, minFadeBurnMul, progress);

        // A rate of 3 per second eases the multipliers toward their targets, so sudden jumps in
        // position fade in smoothly.
        float blend = 1f - Mathf.Exp(-3f * dt);
        fadeBrightnessMul = Mathf.Lerp(fadeBrightnessMul, targetBrightness, blend);
        fadeWaterMul = Mathf.Lerp(fadeWaterMul, targetWater, blend);
        fadeRangeMul = Mathf.Lerp(fadeRangeMul, targetRange, blend);
        CurrentBurnDamageMultiplier = Mathf.Lerp(CurrentBurnDamageMultiplier, targetBurn, blend);

        // While fading is active, this rewrites the light every frame, even with no input.
        ApplyFocus();
    }

    private void UpdateLockedOnTarget(float dt)
    {
        // Aims from the pitch pivot when there is one. A target within 0.1 units of it leaves the
        // aim unchanged.
        Vector3 emitterPos = pitchPivot != null ? pitchPivot.position : yawPivot.position;
        Vector3 dir = lockedTarget.position - emitterPos;
        if (dir.sqrMagnitude < 0.01f) return;

        Vector3 flatDir = new Vector3(dir.x, 0f, dir.z);
        float targetGlobalYaw = flatDir.sqrMagnitude > 0.001f
            ? Quaternion.LookRotation(flatDir.normalized, Vector3.up).eulerAngles.y
            : baseYaw + currentYawOffset;

        // DeltaAngle gives the shortest signed offset from baseYaw, and LerpAngle eases toward it
        // without going the long way round. The yaw clamp is not applied on this path.
        float targetOffset = Mathf.DeltaAngle(baseYaw, targetGlobalYaw);
        currentYawOffset = Mathf.LerpAngle(currentYawOffset, targetOffset, 1f - Mathf.Exp(-3.5f * dt));

        float horizontalDist = Mathf.Max(0.1f, flatDir.magnitude);
        // Pitch is the downward angle to the target: 10 units below at 100 across gives about 5.7
        // degrees. The upper clamp here is 65, not maxPitch.
        float targetPitch = Mathf.Clamp(Mathf.Atan2(-dir.y, horizontalDist) * Mathf.Rad2Deg, minPitch, 65f);
        currentPitch = Mathf.Lerp(currentPitch, targetPitch, 1f - Mathf.Exp(-3.5f * dt));

        // A locked beam eases toward a 22-degree spot angle, and lens heat is not updated while
        // locked.
        currentSpotAngle = Mathf.Lerp(currentSpotAngle, 22f, 1f - Mathf.Exp(-3f * dt));
        ApplyFocus();
        ApplyRotation();
    }
}
