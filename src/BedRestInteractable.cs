using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The keeper's bed: E lies down, E again gets up. While the keeper rests his input is locked and
/// the task note is hidden (KeeperTasksManager reads IsResting).
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Interactable))]
public sealed class BedRestInteractable : MonoBehaviour
{
    private Interactable interactable;
    private KeeperController restingKeeper;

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
    }

    private void GetUp()
    {
        if (restingKeeper != null)
        {
            restingKeeper.SetInputLocked(false);
        }

        restingKeeper = null;
        IsResting = false;
    }
}
