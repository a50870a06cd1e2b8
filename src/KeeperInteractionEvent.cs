/*
 * Serializable UnityEvent carrying the acting KeeperInteraction to inspector-wired listeners.
 */
using UnityEngine.Events;

[System.Serializable]
public sealed class KeeperInteractionEvent : UnityEvent<KeeperInteraction> { }
