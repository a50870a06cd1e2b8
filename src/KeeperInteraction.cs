/*
 * Casts a ray from the view camera each frame to pick the nearest usable Interactable, then turns
 * key presses into actions on it. E activates or picks up; holding E feeds hold progress to a
 * furnace or storm door; F or the right mouse button toggles holding; the left mouse button
 * throws. While an item is held, FixedUpdate pulls its Rigidbody toward a point in front of the
 * camera with a spring-damper force and restores its saved physics settings on drop. Fade-based
 * activation runs as a coroutine that locks KeeperController's input until the screen fades back
 * in. All input is ignored unless the controller is active, unlocked and the cursor is captured.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Луч из камеры с подсказкой, Е — включить/подобрать.
/// F или ПКМ — подобрать/бросить, столкновение удерживаемого предмета
/// с игроком отключается на время удержания.
/// ЛКМ при удерживании — бросить предмет с силой.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(KeeperController))]
[DefaultExecutionOrder(50)]
public sealed class KeeperInteraction : MonoBehaviour
{
    [Header("Взаимодействие")]
    [InspectorName("Камера")]
    public Camera viewCamera;

    [InspectorName("Дальность действия (м)")]
    [Min(0.5f)]
    public float reach = 3f;

    [InspectorName("Слои взаимодействия")]
    public LayerMask interactionLayers = ~0;

    [Header("Удержание предмета (Физика)")]
    [InspectorName("Позиция перед камерой")]
    public Vector3 holdOffset = new Vector3(0.22f, -0.22f, 1.25f);

    /// <summary>
    /// Spring gain: a 0.5 m gap asks for 30 m/s² before damping and the cap.
    /// </summary>
    [InspectorName("Сила удержания")]
    [Min(1f)]
    public float holdStrength = 60f;

    [InspectorName("Гашение колебаний")]
    [Min(1f)]
    public float holdDamping = 14f;

    [InspectorName("Макс. ускорение удержания")]
    [Min(1f)]
    public float maxHoldAcceleration = 80f;

    /// <summary>
    /// If the item ends up farther than this from its hold point, with a floor of 1 m, it is
    /// dropped.
    /// </summary>
    [InspectorName("Дистанция потери захвата")]
    [Min(1f)]
    public float breakDistance = 3.5f;

    [InspectorName("Скорость броска (ЛКМ)")]
    [Min(0f)]
    public float throwSpeed = 5f;

    [Header("Ссылки (необязательно)")]
    [InspectorName("UI взаимодействия")]
    public KeeperInteractionUI interactionUI;

    [InspectorName("AudioSource (если пусто — создастся сам)")]
    public AudioSource audioSource;

    /// <summary>
    /// Reused buffer for RaycastNonAlloc; hits past 24 are ignored, and the order is not relied on
    /// because UpdateFocus searches for the smallest distance.
    /// </summary>
    private readonly RaycastHit[] hits = new RaycastHit[24];
    private KeeperController keeperController;
    private CharacterController characterController;
    /// <summary>
    /// Every collider on the player and its children, including the CharacterController itself.
    /// Used to skip self-hits and to stop the held item colliding with the player.
    /// </summary>
    private Collider[] playerColliders;
    /// <summary>
    /// False whenever input is gated, so the first allowed frame only updates focus.
    /// </summary>
    private bool wasLocked;

    // Для удержания E у печи и двери
    private HearthFurnace activeHoldFurnace;
    private StormDoorInteractable activeHoldDoor;

    /// <summary>
    /// A single snapshot of the held body's settings; this works because only one item can be held
    /// at a time.
    /// </summary>
    private bool prevUseGravity;
    private float prevDamping;
    private float prevAngularDamping;
    private RigidbodyInterpolation prevInterpolation;
    private CollisionDetectionMode prevCollisionMode;

    /// <summary>Текущий удерживаемый предмет (только один).</summary>
    public Interactable HeldItem { get; private set; }

    /// <summary>Предмет в центре экрана.</summary>
    public Interactable FocusedItem { get; private set; }

    /// <summary>True while a fade-based activation keeps input locked.</summary>
    public bool IsTransitioning { get; private set; }

    /// <summary>Прогресс удержания E: HearthFurnace или StormDoorInteractable. 0 если ничего не удерживается.</summary>
    public float HoldProgress
    {
        // The furnace takes priority if both are somehow active.
        get
        {
            if (activeHoldFurnace != null) return activeHoldFurnace.HoldProgress;
            if (activeHoldDoor != null) return activeHoldDoor.HoldProgress;
            return 0f;
        }
    }

    private void Awake()
    {
        keeperController = GetComponent<KeeperController>();
        characterController = GetComponent<CharacterController>();
        playerColliders = GetComponentsInChildren<Collider>();

        // Falls back first to the controller's camera, then to any child camera.
        if (viewCamera == null)
        {
            viewCamera = keeperController.playerCamera;
        }
        if (viewCamera == null)
        {
            viewCamera = GetComponentInChildren<Camera>();
        }
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        if (audioSource == null)
        {
            // Added sources play 2D (spatialBlend 0), so feedback sounds the same wherever the
            // player stands.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;
        }
        if (interactionUI == null)
        {
            interactionUI = FindFirstObjectByType<KeeperInteractionUI>();
        }
        if (interactionUI == null)
        {
            // A UI object is found in the scene or created, so the fade path normally has a
            // target.
            interactionUI = new GameObject("KeeperInteractionUI").AddComponent<KeeperInteractionUI>();
        }
    }

    private void Update()
    {
        // These checks match KeeperController's own gating, plus the transition flag, so
        // interaction never acts while movement is frozen.
        if (!keeperController.isActiveAndEnabled ||
            keeperController.IsInputLocked ||
            IsTransitioning ||
            viewCamera == null ||
            !Application.isFocused ||
            Cursor.lockState != CursorLockMode.Locked ||
            Time.timeScale <= 0f)
        {
            wasLocked = false;
            FocusedItem = null;
            // Сбросить удержание при потере фокуса
            if (activeHoldFurnace != null) { activeHoldFurnace.ResetHoldIgnite(); activeHoldFurnace = null; }
            // Any hold in progress is reset rather than paused, so progress restarts after a menu
            // or focus loss.
            if (activeHoldDoor != null) { activeHoldDoor.ResetHoldActivate(); activeHoldDoor = null; }
            return;
        }

        UpdateFocus();

        // Первый кадр после захвата сначала только выравнивает состояние.
        if (!wasLocked)
        {
            wasLocked = true;
            return;
        }

        var keyboard = Keyboard.current;
        var mouse = Mouse.current;

        // E: короткое нажатие = активация, удержание = прогресс.
        // Только предмет в фокусе реагирует на короткое нажатие E.
        if (keyboard != null && keyboard.eKey.wasPressedThisFrame && FocusedItem != null)
        {
            // Не активировать StormDoorInteractable — он обрабатывается через hold-path
            var stormDoor = FocusedItem.GetComponent<StormDoorInteractable>();
            // Storm doors are skipped here and only respond to the hold path below. Activation
            // wins over pickup when an item allows both.
            if (stormDoor == null)
            {
                if (FocusedItem.allowActivate)
                {
                    ActivateItem(FocusedItem);
                }
                else if (FocusedItem.allowPickup && HeldItem == null)
                {
                    TryPickup(FocusedItem);
                }
            }
        }

        // Runs on the press frame too, right after the branch above. Each target is tracked
        // separately and reset as soon as focus leaves it or it refuses the hold.
        if (keyboard != null && keyboard.eKey.isPressed && FocusedItem != null)
        {
            var furnace = FocusedItem.GetComponent<HearthFurnace>();
            var stormDoor = FocusedItem.GetComponent<StormDoorInteractable>();

            // Печь — удержание E
            if (furnace != null && furnace.CanHoldIgnite(this))
            {
                activeHoldFurnace = furnace;
                furnace.ProcessHoldIgnite(this, Time.deltaTime);
            }
            else if (activeHoldFurnace != null)
            {
                activeHoldFurnace.ResetHoldIgnite();
                activeHoldFurnace = null;
            }

            // StormDoor — удержание E
            if (stormDoor != null && stormDoor.CanHoldActivate())
            {
                activeHoldDoor = stormDoor;
                stormDoor.ProcessHoldActivate(this, Time.deltaTime);
            }
            else if (activeHoldDoor != null)
            {
                activeHoldDoor.ResetHoldActivate();
                activeHoldDoor = null;
            }
        }
        else
        {
            // Отпустили E — сброс удержания печки и уведомление StormDoor
            if (activeHoldFurnace != null) { activeHoldFurnace.ResetHoldIgnite(); activeHoldFurnace = null; }
            if (activeHoldDoor != null) { activeHoldDoor.ResetHoldActivate(); activeHoldDoor = null; }
        }

        // One toggle: it drops whatever is held; otherwise it picks up the focused item.
        bool physicsPressed =
            (keyboard != null && keyboard.fKey.wasPressedThisFrame) ||
            (mouse != null && mouse.rightButton.wasPressedThisFrame);

        if (physicsPressed)
        {
            if (HeldItem != null)
            {
                DropItem(false);
            }
            else if (FocusedItem != null && FocusedItem.allowPickup)
            {
                TryPickup(FocusedItem);
            }
        }

        // Checked after the toggle, so a left click can throw an item picked up earlier but not
        // one picked up by the same frame's F, which this frame already dropped or took.
        if (mouse != null && mouse.leftButton.wasPressedThisFrame && HeldItem != null)
        {
            DropItem(true);
        }
    }

    private void UpdateFocus()
    {
        FocusedItem = null;
        // Trigger colliders are ignored, and reach never drops below 0.5 m.
        int count = Physics.RaycastNonAlloc(
            viewCamera.transform.position,
            viewCamera.transform.forward,
            hits,
            Mathf.Max(0.5f, reach),
            interactionLayers,
            QueryTriggerInteraction.Ignore);

        float closest = float.PositiveInfinity;
        for (int i = 0; i < count; i++)
        {
            RaycastHit hit = hits[i];
            if (hit.collider == null || IsPlayerCollider(hit.collider))
            {
                continue;
            }
            // Hits on the carried item are skipped, so the player can aim at what is behind it.
            if (HeldItem != null && hit.collider.attachedRigidbody == HeldItem.Body)
            {
                continue;
            }
            if (hit.distance >= closest)
            {
                continue;
            }

            // Searching the parents lets a child collider resolve to the Interactable on its root.
            Interactable candidate = hit.collider.GetComponentInParent<Interactable>();
            if (candidate == null || !candidate.isActiveAndEnabled)
            {
                continue;
            }

            // Пропускаем предметы, которые нельзя ни активировать, ни подобрать.
            if (!candidate.allowActivate && !candidate.allowPickup)
            {
                continue;
            }

            // Only candidates that pass every filter can lower the closest distance, so a
            // blocked-out nearer collider does not hide a valid item behind it.
            closest = hit.distance;
            FocusedItem = candidate;
        }
    }

    private bool IsPlayerCollider(Collider col)
    {
        if (col == characterController)
        {
            return true;
        }
        if (playerColliders == null)
        {
            return false;
        }
        for (int i = 0; i < playerColliders.Length; i++)
        {
            if (playerColliders[i] == col)
            {
                return true;
            }
        }
        return false;
    }

    private void FixedUpdate()
    {
        if (HeldItem == null || viewCamera == null)
        {
            return;
        }

        Rigidbody body = HeldItem.Body;
        if (body == null || body.isKinematic)
        {
            // A body that disappeared or became kinematic can no longer be steered, so the item is
            // released.
            DropItem(false);
            return;
        }

        // Позиция захвата задаётся holdOffset; глубину перед камерой можно
        // переопределить customHoldDistance, затем добавляется смещение предмета.
        Vector3 localTarget = holdOffset;
        if (HeldItem.customHoldDistance > 0f)
        {
            localTarget.z = HeldItem.customHoldDistance;
        }
        localTarget += HeldItem.holdPositionOffset;
        // Recomputed every physics step from the live camera, so the item follows turning and
        // tilt.
        Vector3 target = viewCamera.transform.TransformPoint(localTarget);

        // Catches items stuck behind walls: with the defaults, a gap over 3.5 m ends the hold.
        if (Vector3.Distance(body.position, target) > Mathf.Max(1f, breakDistance))
        {
            DropItem(false);
            return;
        }

        Vector3 playerVelocity = characterController != null ? characterController.velocity : Vector3.zero;
        // A spring-damper: the damping uses velocity relative to the player, so a walking player
        // is not slowed by their own item. Example: a 0.2 m gap with 1 m/s relative velocity gives
        // 12 − 14 = −2 m/s².
        Vector3 force = (target - body.position) * holdStrength -
                        (body.linearVelocity - playerVelocity) * holdDamping;
        // Acceleration mode ignores mass, and the cap of 80 m/s² limits how hard heavy snags can
        // fling the item.
        body.AddForce(Vector3.ClampMagnitude(force, maxHoldAcceleration), ForceMode.Acceleration);

        // Плавно поворачиваем предмет вслед за камерой.
        Quaternion desiredRot = viewCamera.transform.rotation;
        // About 18% of the remaining rotation per 0.02 s step, independent of the physics rate.
        Quaternion nextRot = Quaternion.Slerp(body.rotation, desiredRot,
                                              1f - Mathf.Exp(-10f * Time.fixedDeltaTime));
        body.MoveRotation(nextRot);
    }

    public void ActivateItem(Interactable item)
    {
        if (item == null || !item.allowActivate || !item.isActiveAndEnabled || IsTransitioning)
        {
            return;
        }

        // Fade activation hands off to the coroutine and returns at once; the sound and the action
        // happen there.
        if (item.useFadeOnActivate)
        {
            StartCoroutine(FadeActivateRoutine(item));
            return;
        }

        PlayClip(item.activateSound, item.soundVolume);
        item.InvokeActivateImmediate(this);
    }

    private IEnumerator FadeActivateRoutine(Interactable item)
    {
        IsTransitioning = true;
        keeperController.SetInputLocked(true);
        PlayClip(item.activateSound, item.soundVolume);

        if (interactionUI != null)
        {
            // Waits for the fade to black before the item acts, so the change happens off-screen.
            yield return interactionUI.FadeTo(1f, item.fadeOutDuration);
        }
        else
        {
            yield return new WaitForSeconds(item.fadeOutDuration);
        }

        // The item may be destroyed during the wait; Unity's null check covers that, and the
        // remaining steps still run so input is always unlocked.
        if (item != null)
        {
            item.InvokeActivateImmediate(this);
        }

        if (item != null && item.holdBlackDuration > 0f)
        {
            yield return new WaitForSeconds(item.holdBlackDuration);
        }

        if (interactionUI != null)
        {
            // Fades back in with the item's duration, or 0.35 s if the item is gone.
            yield return interactionUI.FadeTo(0f, item != null ? item.fadeInDuration : 0.35f);
        }

        keeperController.SetInputLocked(false);
        IsTransitioning = false;
    }

    public bool TryPickup(Interactable item)
    {
        if (HeldItem != null || item == null || !item.isActiveAndEnabled ||
            !item.allowPickup || item.Holder != null)
        {
            return false;
        }

        Rigidbody body = item.Body;
        if (body == null)
        {
            Debug.LogWarning($"Interactable '{item.name}' has allowPickup=true but no Rigidbody.", item);
            return false;
        }

        // Kinematic bodies are made dynamic before the snapshot, so isKinematic is not restored on
        // drop.
        if (body.isKinematic)
        {
            body.isKinematic = false;
        }

        // Сохраняем только те значения Rigidbody, которые затрагивает удержание.
        prevUseGravity = body.useGravity;
        prevDamping = body.linearDamping;
        prevAngularDamping = body.angularDamping;
        prevInterpolation = body.interpolation;
        prevCollisionMode = body.collisionDetectionMode;

        body.useGravity = false;
        // Heavy damping while held calms the motion the spring-damper leaves over.
        body.linearDamping = 6f;
        body.angularDamping = 6f;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        // Player collisions are turned off while held, so the item cannot push the body around.
        item.IgnorePlayerCollisions(playerColliders);
        item.Holder = this;
        HeldItem = item;

        PlayClip(item.pickupSound, item.soundVolume);
        item.onPickedUp.Invoke(this);
        return true;
    }

    public void DropItem(bool throwForward = false)
    {
        if (HeldItem == null)
        {
            return;
        }

        Interactable item = HeldItem;
        // Cleared before restoring and invoking, so a handler that calls DropItem again returns
        // early.
        HeldItem = null;
        item.Holder = null;

        Rigidbody body = item.Body;
        if (body != null)
        {
            body.useGravity = prevUseGravity;
            body.linearDamping = prevDamping;
            body.angularDamping = prevAngularDamping;
            body.interpolation = prevInterpolation;
            body.collisionDetectionMode = prevCollisionMode;

            if (throwForward && viewCamera != null && !body.isKinematic)
            {
                Vector3 playerVelocity = characterController != null ? characterController.velocity : Vector3.zero;
                // Player momentum is capped at 1.5 m/s before the throw speed is added: walking at
                // 2.5 m/s and throwing at 5 gives at most 6.5 m/s.
                body.linearVelocity = Vector3.ClampMagnitude(playerVelocity, 1.5f) +
                                      viewCamera.transform.forward * throwSpeed;
            }
        }

        PlayClip(item.dropSound, item.soundVolume);
        item.onDropped.Invoke(this);
    }

    public Interactable ConsumeHeldItem()
    {
        if (HeldItem == null)
        {
            return null;
        }
        Interactable item = HeldItem;
        // Dropping first restores the body's settings and fires onDropped before the object is
        // deactivated and handed to the caller.
        DropItem(false);
        item.gameObject.SetActive(false);
        return item;
    }

    public void TeleportPlayer(Vector3 worldPosition, Quaternion worldRotation)
    {
        bool restoreController = characterController != null && characterController.enabled;
        if (characterController != null)
        {
            // An enabled CharacterController can overwrite direct transform moves, so it is
            // switched off for the jump and then restored to its earlier state.
            characterController.enabled = false;
        }

        transform.SetPositionAndRotation(worldPosition, worldRotation);

        if (characterController != null)
        {
            characterController.enabled = restoreController;
        }
    }

    public void PlayClip(AudioClip clip, float volume = 0.85f)
    {
        if (clip != null && audioSource != null)
        {
            // Volume is clamped to 0..1; a missing clip or source plays nothing.
            audioSource.PlayOneShot(clip, Mathf.Clamp01(volume));
        }
    }
}
