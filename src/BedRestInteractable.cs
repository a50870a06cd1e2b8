using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Кровать смотрителя: E — прилечь, E ещё раз — встать. Пока смотритель лежит, его ввод
/// заблокирован, а записка с делами скрыта (KeeperTasksManager читает IsResting).
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Interactable))]
public sealed class BedRestInteractable : MonoBehaviour
{
    [InspectorName("Точка взгляда лёжа (необяз.)")]
    [Tooltip("Куда ставится камера, пока смотритель лежит. Пусто — камера остаётся на месте.")]
    public Transform restViewPoint;

    private Interactable interactable;
    private KeeperController restingKeeper;
    private Transform cameraTransform;
    private Vector3 cameraLocalPosition;
    private Quaternion cameraLocalRotation;

    public bool IsResting { get; private set; }

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.allowActivate = true;
        // A fade-based activation unlocks input when its fade ends, which would undo lying down.
        interactable.useFadeOnActivate = false;
        interactable.displayName = "Прилечь на кровать";
        interactable.onActivate.AddListener(HandleActivated);
    }

    private void OnDestroy()
    {
        if (interactable != null)
        {
            interactable.onActivate.RemoveListener(HandleActivated);
        }
    }

    /// <summary>
    /// KeeperInteraction reads no keys while input is locked, so getting up is read here. With the
    /// default order this runs before KeeperInteraction (50), so the press that laid the keeper down
    /// has already gone past this check in that frame.
    /// </summary>
    private void Update()
    {
        if (!IsResting || Time.timeScale <= 0f || JournalMenuUI.IsOpen)
        {
            return;
        }

        Keyboard keyboard = Keyboard.current;
        if (keyboard != null && keyboard.eKey.wasPressedThisFrame)
        {
            GetUp();
        }
    }

    private void HandleActivated(KeeperInteraction actor)
    {
        if (IsResting || actor == null)
        {
            return;
        }

        KeeperController keeper = actor.GetComponent<KeeperController>();
        if (keeper == null)
        {
            return;
        }

        restingKeeper = keeper;
        restingKeeper.SetInputLocked(true);
        IsResting = true;

        cameraTransform = actor.viewCamera != null ? actor.viewCamera.transform : null;
        if (restViewPoint != null && cameraTransform != null)
        {
            // Local values are kept, because the camera is a child of the keeper and returns to
            // its place under him.
            cameraLocalPosition = cameraTransform.localPosition;
            cameraLocalRotation = cameraTransform.localRotation;
            cameraTransform.SetPositionAndRotation(restViewPoint.position, restViewPoint.rotation);
        }
    }

    private void GetUp()
    {
        if (restViewPoint != null && cameraTransform != null)
        {
            cameraTransform.localPosition = cameraLocalPosition;
            cameraTransform.localRotation = cameraLocalRotation;
        }

        if (restingKeeper != null)
        {
            restingKeeper.SetInputLocked(false);
        }

        restingKeeper = null;
        cameraTransform = null;
        IsResting = false;
    }
}
