/*
 * Drives a first-person body from keyboard and mouse. While the cursor is locked, Update reads
 * WASD or arrow keys and Shift, turns the whole object left and right, and tilts only the camera
 * up and down. It then moves the CharacterController with eased horizontal velocity plus gravity.
 * UpdateCamera runs last in each moving frame and adds step bob or idle breathing to the camera's
 * rest position, which is captured in Awake. The cursor is locked on enable, on Start or on a left
 * click, and released on focus loss or disable. SetInputLocked lets other components freeze all of
 * this.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Лёгкий FPS-контроллер смотрителя.
///
/// Камеру нужно сделать дочерним объектом игрока и разместить приблизительно
/// на уровне глаз. Головное покачивание применяется к локальной позиции
/// камеры, поэтому CharacterController управляет телом, а не эффектом шага.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(CharacterController))]
public sealed class KeeperController : MonoBehaviour
{
    [Header("Camera")]
    [Tooltip("A camera directly under the player, positioned at eye height.")]
    public Camera playerCamera;

    /// <summary>
    /// Scales the raw mouse delta into degrees: a 10-unit delta at 0.1 gives 1 degree of turn.
    /// </summary>
    [Range(0.02f, 0.5f)]
    public float mouseSensitivity = 0.1f;

    /// <summary>
    /// Pitch is clamped to plus or minus this value, and the range stays below 90 degrees, so the
    /// camera never points straight up or down.
    /// </summary>
    [Range(30f, 89f)]
    public float lookLimit = 85f;

    [Header("Movement")]
    [Min(0.1f)]
    public float walkSpeed = 2.5f;

    [Min(0.1f)]
    public float sprintSpeed = 3.8f;

    /// <summary>
    /// Change in speed per second, applied through MoveTowards while there is movement input: at 10
    /// and 0.02 s frames, speed rises 0.2 m/s per frame and reaches walk speed 2.5 in about 0.25 s.
    /// </summary>
    [Min(0.1f)]
    public float acceleration = 10f;

    /// <summary>
    /// Same rate as acceleration, but used when there is no movement input, so stopping can be
    /// quicker than starting.
    /// </summary>
    [Min(0.1f)]
    public float braking = 14f;

    [Tooltip("Earth gravity in metres per second squared, applied only to this character.")]
    [Min(0.1f)]
    public float gravity = 9.81f;

    [Header("Head bob")]
    public bool headBob = true;

    [Range(0f, 0.08f)]
    public float verticalBob = 0.025f;

    [Range(0f, 0.06f)]
    public float horizontalBob = 0.015f;

    /// <summary>
    /// Full vertical bob cycles per second at walk speed; the sideways sway runs at half this rate.
    /// </summary>
    [Range(0.3f, 3f)]
    public float stepFrequency = 1.3f;

    [Range(1f, 2f)]
    public float sprintBobMultiplier = 1.2f;

    /// <summary>
    /// Exponential rate at which the camera offset chases its target; higher means snappier.
    /// </summary>
    [Min(0.1f)]
    public float bobSmoothing = 7f;

    [Header("Idle breathing")]
    public bool idleBreathing = true;

    [Range(0f, 0.03f)]
    public float idleVerticalAmplitude = 0.004f;

    [Range(0f, 0.02f)]
    public float idleHorizontalAmplitude = 0.002f;

    /// <summary>
    /// Breaths per second: 0.22 gives one breath about every 4.5 s.
    /// </summary>
    [Range(0.1f, 0.6f)]
    public float breathingFrequency = 0.22f;

    private CharacterController controller;
    /// <summary>
    /// Captured once in Awake. Every bob offset is added to it, and OnDisable puts the camera back
    /// here.
    /// </summary>
    private Vector3 cameraRestPosition;
    private Vector3 horizontalVelocity;
    private Vector3 bobOffset;
    private float verticalVelocity;
    /// <summary>
    /// Camera tilt in degrees, kept within plus or minus lookLimit. Turning left and right is
    /// stored on the body transform instead.
    /// </summary>
    private float pitch;
    /// <summary>
    /// Radians, wrapped at 4π so the half-rate sideways sine also completes whole cycles.
    /// </summary>
    private float bobPhase;
    private float breathingPhase;
    private bool sprinting;
    private bool inputLocked;

    /// <summary>
    /// Locking zeroes horizontal velocity and sprint, so movement starts from rest when input is
    /// unlocked.
    /// </summary>
    public void SetInputLocked(bool locked)
    {
        inputLocked = locked;
        if (locked)
        {
            horizontalVelocity = Vector3.zero;
            sprinting = false;
        }
    }

    public bool IsInputLocked => inputLocked;

    private void Awake()
    {
        controller = GetComponent<CharacterController>();
        if (!playerCamera)
        {
            playerCamera = GetComponentInChildren<Camera>();
        }
        if (!playerCamera)
        {
            Debug.LogError("KeeperController: assign a child camera in Player Camera.", this);
            // The component disables itself, so Update never runs without a camera.
            enabled = false;
            return;
        }

        cameraRestPosition = playerCamera.transform.localPosition;
        // DeltaAngle maps the 0–360 Euler angle to -180..180, so an authored 350 becomes -10 and
        // the starting tilt survives the clamp.
        pitch = Mathf.Clamp(Mathf.DeltaAngle(0f, playerCamera.transform.localEulerAngles.x), -lookLimit, lookLimit);
    }

    private void OnEnable()
    {
        if (Application.isPlaying && Application.isFocused && playerCamera)
        {
            CaptureCursor();
        }
    }

    private void Start()
    {
        // Some host pages restore focus after the scene finishes loading.
        if (Application.isFocused)
        {
            CaptureCursor();
        }
    }

    private void Update()
    {
        // This early return also skips UpdateCamera, so the bob offset stays where it was while
        // paused, in the journal or locked.
        if (Time.timeScale <= 0f ||
            JournalMenuUI.IsOpen ||
            inputLocked)
        {
            return;
        }

        var keyboard = Keyboard.current;
        var mouse = Mouse.current;

        // A click takes the cursor back after focus loss. KeeperInteraction skips its first
        // captured frame, so this same click does not also throw a held item.
        if (mouse != null &&
            mouse.leftButton.wasPressedThisFrame &&
            Application.isFocused &&
            Cursor.lockState != CursorLockMode.Locked)
        {
            CaptureCursor();
        }

        bool captured = !inputLocked &&
                        Application.isFocused &&
                        Cursor.lockState == CursorLockMode.Locked;

        Vector2 move = Vector2.zero;
        // Reset every frame: sprinting is true only while Shift is held with nonzero movement.
        sprinting = false;

        if (captured && keyboard != null)
        {
            move.x = (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed ? 1f : 0f) -
                     (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed ? 1f : 0f);
            move.y = (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed ? 1f : 0f) -
                     (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed ? 1f : 0f);
            // Diagonal input (1,1) has length 1.414 and is scaled to about 0.707 per axis, so
            // diagonal movement is no faster.
            move = Vector2.ClampMagnitude(move, 1f);

            sprinting = (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed) &&
                        move.sqrMagnitude > 0f;
        }

        if (captured && mouse != null)
        {
            Vector2 delta = mouse.delta.ReadValue() * mouseSensitivity;
            // Turning rotates the body, while tilt stays on the camera, so movement directions
            // remain horizontal.
            transform.Rotate(Vector3.up, delta.x, Space.Self);
            // Moving the mouse up gives a positive delta.y; subtracting it makes pitch negative,
            // which tilts the view up.
            pitch = Mathf.Clamp(pitch - delta.y, -lookLimit, lookLimit);
        }

        // Without a usable CharacterController, looking around still works, but movement and bob
        // are skipped.
        if (!controller || !controller.enabled || !controller.gameObject.activeInHierarchy)
        {
            playerCamera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            return;
        }

        Vector3 targetVelocity = (transform.right * move.x + transform.forward * move.y) *
                                 (sprinting ? sprintSpeed : walkSpeed);
        horizontalVelocity = Vector3.MoveTowards(
            horizontalVelocity,
            targetVelocity,
            (move.sqrMagnitude > 0f ? acceleration : braking) * Time.deltaTime);

        // While grounded, a small fixed downward speed keeps the controller pressed to the floor
        // so isGrounded stays true; otherwise gravity builds up.
        if (controller.isGrounded && verticalVelocity < 0f)
        {
            verticalVelocity = -2f;
        }
        else
        {
            // Airborne, speed grows by 9.81 × 0.02 ≈ 0.2 m/s per 50 Hz frame.
            verticalVelocity -= gravity * Time.deltaTime;
        }

        controller.Move((horizontalVelocity + Vector3.up * verticalVelocity) * Time.deltaTime);

        UpdateCamera(move);
    }

    private void UpdateCamera(Vector2 move)
    {
        Vector3 targetOffset = Vector3.zero;

        // Uses the velocity the controller actually achieved, so walking into a wall stops the bob
        // even while keys are held.
        Vector3 horizontalMotion = controller.velocity;
        horizontalMotion.y = 0f;
        float speed = horizontalMotion.magnitude;

        if (headBob && controller.isGrounded && move.sqrMagnitude > 0.01f && speed > 0.15f)
        {
            // Speed relative to walk speed, capped at 1.6: sprinting at 3.8 with walk 2.5 gives
            // 1.52, so steps come faster.
            float speedFactor = Mathf.Clamp(speed / Mathf.Max(0.1f, walkSpeed), 0f, 1.6f);
            // Wrapping at 4π rather than 2π keeps the half-phase sideways sine continuous across
            // the wrap.
            bobPhase = Mathf.Repeat(bobPhase + Time.deltaTime * stepFrequency * speedFactor * Mathf.PI * 2f,
                                    Mathf.PI * 4f);
            // Amplitude never exceeds 1× from speed alone; sprint multiplies it, for example
            // Clamp01(1.52) × 1.2 = 1.2.
            float sprintFactor = Mathf.Clamp01(speedFactor) * (sprinting ? sprintBobMultiplier : 1f);
            targetOffset = new Vector3(
                Mathf.Sin(bobPhase * 0.5f) * horizontalBob,
                Mathf.Sin(bobPhase) * verticalBob,
                0f) * sprintFactor;
        }
        else if (headBob && idleBreathing && controller.isGrounded &&
                 speed < 0.15f && move.sqrMagnitude < 0.01f &&
                 Application.isFocused && Cursor.lockState == CursorLockMode.Locked)
        {
            // Breathing runs only when the player is grounded, standing still and the cursor is
            // locked; in any other case the target stays zero and the offset eases back to rest.
            breathingPhase = Mathf.Repeat(
                breathingPhase + Time.deltaTime * breathingFrequency * Mathf.PI * 2f,
                Mathf.PI * 4f);
            targetOffset = new Vector3(
                Mathf.Sin(breathingPhase * 0.5f) * idleHorizontalAmplitude,
                Mathf.Sin(breathingPhase) * idleVerticalAmplitude,
                0f);
        }

        // The 1 − exp(−k·dt) factor keeps easing independent of frame rate: at 7 and 0.016 s, each
        // frame closes about 10.6% of the gap.
        bobOffset = Vector3.Lerp(bobOffset, targetOffset,
                                 1f - Mathf.Exp(-bobSmoothing * Time.deltaTime));
        playerCamera.transform.localPosition = cameraRestPosition + bobOffset;
        playerCamera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }

    /// <summary>
    /// Losing focus frees the cursor; getting it back needs a click, or Start or OnEnable running
    /// again.
    /// </summary>
    private void OnApplicationFocus(bool focused)
    {
        if (!focused)
        {
            ReleaseCursor();
        }
    }

    /// <summary>
    /// Returns the camera to rest and clears both velocities, so re-enabling starts still and
    /// without any bob offset.
    /// </summary>
    private void OnDisable()
    {
        ReleaseCursor();
        if (playerCamera)
        {
            playerCamera.transform.localPosition = cameraRestPosition;
        }
        horizontalVelocity = Vector3.zero;
        verticalVelocity = 0f;
    }

    private static void CaptureCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private static void ReleaseCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
