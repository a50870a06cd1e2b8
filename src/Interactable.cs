using UnityEngine;

/// <summary>
/// Предмет, с которым смотритель может что-то сделать: E — использовать, F — подобрать.
/// Сам ничего не решает: KeeperInteraction читает эти поля, а поведение подключается
/// через onActivate (печь, дверь, лампа) или соседними скриптами (чайник, кровать, стул).
/// </summary>
[DisallowMultipleComponent]
public sealed class Interactable : MonoBehaviour
{
    [Header("Что можно сделать")]
    [InspectorName("Можно использовать [E]")]
    public bool allowActivate = true;

    [InspectorName("Можно подобрать [F]")]
    [Tooltip("Для подбора нужен Rigidbody на этом же объекте.")]
    public bool allowPickup;

    [InspectorName("Название в подсказке")]
    [Tooltip("Пустое название — подсказка не показывается.")]
    public string displayName = "Предмет";

    [InspectorName("Тег предмета")]
    [Tooltip("Например, Firewood — печь принимает только поленья с этим тегом.")]
    public string itemTag = "";

    [Header("Затемнение при использовании")]
    [InspectorName("Затемнять экран")]
    public bool useFadeOnActivate;

    [InspectorName("Затемнение (сек)")]
    [Min(0f)]
    public float fadeOutDuration = 0.35f;

    [InspectorName("Пауза в темноте (сек)")]
    [Min(0f)]
    public float holdBlackDuration = 0.15f;

    [InspectorName("Проявление (сек)")]
    [Min(0f)]
    public float fadeInDuration = 0.35f;

    [Header("Удержание в руках")]
    [InspectorName("Дистанция удержания (0 — по умолчанию)")]
    [Tooltip("Заменяет только глубину перед камерой.")]
    [Min(0f)]
    public float customHoldDistance;

    [InspectorName("Смещение в руках")]
    public Vector3 holdPositionOffset = Vector3.zero;

    [Header("Звуки (необязательно)")]
    [InspectorName("Звук использования")]
    public AudioClip activateSound;

    [InspectorName("Звук подбора")]
    public AudioClip pickupSound;

    [InspectorName("Звук броска")]
    public AudioClip dropSound;

    [InspectorName("Громкость")]
    [Range(0f, 1f)]
    public float soundVolume = 0.85f;

    [Header("События")]
    // Created here, not left null, because other scripts add listeners in their Awake.
    public KeeperInteractionEvent onActivate = new KeeperInteractionEvent();
    public KeeperInteractionEvent onPickedUp = new KeeperInteractionEvent();
    public KeeperInteractionEvent onDropped = new KeeperInteractionEvent();

    private Rigidbody body;
    private KeeperInteraction holder;
    private Collider[] ignoredPlayerColliders;

    /// <summary>
    /// Looked up on first use rather than in Awake, so a body added after this component is still
    /// found.
    /// </summary>
    public Rigidbody Body
    {
        get
        {
            if (body == null)
            {
                body = GetComponent<Rigidbody>();
            }
            return body;
        }
    }

    /// <summary>
    /// Who carries the item; set by KeeperInteraction. Clearing it means the item was dropped, so
    /// collisions with the player come back.
    /// </summary>
    public KeeperInteraction Holder
    {
        get { return holder; }
        set
        {
            holder = value;
            if (value == null && ignoredPlayerColliders != null)
            {
                SetPlayerCollisionsIgnored(false);
                ignoredPlayerColliders = null;
            }
        }
    }

    public void InvokeActivateImmediate(KeeperInteraction actor)
    {
        onActivate.Invoke(actor);
    }

    /// <summary>
    /// A carried item sits against the player's capsule and would shove the keeper around, so the
    /// pairs are ignored until the item is dropped.
    /// </summary>
    public void IgnorePlayerCollisions(Collider[] playerColliders)
    {
        ignoredPlayerColliders = playerColliders;
        SetPlayerCollisionsIgnored(true);
    }

    private void SetPlayerCollisionsIgnored(bool ignore)
    {
        // Inactive children included, so a collider switched on while carried is also covered.
        Collider[] own = GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < own.Length; i++)
        {
            for (int j = 0; j < ignoredPlayerColliders.Length; j++)
            {
                if (own[i] != null && ignoredPlayerColliders[j] != null)
                {
                    Physics.IgnoreCollision(own[i], ignoredPlayerColliders[j], ignore);
                }
            }
        }
    }
}
