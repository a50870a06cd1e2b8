using UnityEngine;

/// <summary>
/// Чайник на печи. Греется и закипает по команде KeeperTasksManager (он считает время от розжига),
/// а смотритель, когда чайник вскипел, пьёт чай клавишей E. До этого E ничего не делает.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Interactable))]
public sealed class KettleInteractable : MonoBehaviour
{
    private Interactable interactable;
    private bool isHeating;

    public bool IsBoiled { get; private set; }

    /// <summary>
    /// Never cleared: the tea stays drunk even if the fire later goes out.
    /// </summary>
    public bool IsTeaDrunk { get; private set; }

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        // Drinking goes through E, so activation must stay on in every state; a cold kettle just
        // ignores it.
        interactable.allowActivate = true;
        interactable.onActivate.AddListener(HandleActivated);
        RefreshPrompt();
    }

    private void OnDestroy()
    {
        if (interactable != null)
        {
            interactable.onActivate.RemoveListener(HandleActivated);
        }
    }

    /// <summary>
    /// Called every frame by KeeperTasksManager; heating and boiled both drop back to false when the
    /// fire goes out.
    /// </summary>
    public void SetBoilingProgress(bool heating, bool boiled)
    {
        isHeating = heating;
        IsBoiled = boiled;
        RefreshPrompt();
    }

    private void HandleActivated(KeeperInteraction actor)
    {
        if (!IsBoiled || IsTeaDrunk)
        {
            return;
        }

        IsTeaDrunk = true;
        RefreshPrompt();
    }

    private void RefreshPrompt()
    {
        if (IsTeaDrunk)
        {
            interactable.displayName = "Чайник (чай выпит)";
        }
        else if (IsBoiled)
        {
            interactable.displayName = "Чайник вскипел — выпить чаю";
        }
        else if (isHeating)
        {
            interactable.displayName = "Чайник (греется...)";
        }
        else
        {
            interactable.displayName = "Чайник (холодный)";
        }
    }
}
