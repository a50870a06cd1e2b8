using UnityEngine;

/// <summary>
/// Event carrying the acting KeeperInteraction. Serializable so listeners can be assigned in the
/// inspector.
/// </summary>
[System.Serializable]
public sealed class KeeperInteractionEvent : UnityEngine.Events.UnityEvent<KeeperInteraction> { }
