using UnityEngine;

/// <summary>
/// Pass-through zone on the sea map. The zone stays visible with a gizmo and collider to mark the entry/exit point.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class SeaPhase2TeleportTrigger : MonoBehaviour
{
    private BoxCollider box;

    private void Reset()
    {
        EnsureTriggerCollider();
    }

    private void OnValidate()
    {
        EnsureTriggerCollider();
    }

    private void Awake()
    {
        EnsureTriggerCollider();
    }

    /// <summary>
    /// Reset, OnValidate and Awake all force isTrigger, so the box never blocks physics, whether it
    /// was just added, edited in the Inspector or loaded.
    /// </summary>
    private void EnsureTriggerCollider()
    {
        if (box == null)
            box = GetComponent<BoxCollider>();
        if (box != null)
            box.isTrigger = true;
    }

    /// <summary>Whether the boat's hull (a point with radius <paramref name="hullRadius"/>) touches the zone's box.</summary>
    public bool ContainsBoat(Vector3 boatPosition, float hullRadius = 2f)
    {
        if (!isActiveAndEnabled)
            return false;
        EnsureTriggerCollider();
        if (box == null || !box.enabled)
            return false;
        // ClosestPoint returns the boat position itself when it is inside the box, so a boat
        // inside always counts. Squared values avoid a square root: radius 2 accepts up to 4.
        Vector3 closest = box.ClosestPoint(boatPosition);
        return (closest - boatPosition).sqrMagnitude <= hullRadius * hullRadius;
    }

    private void OnDrawGizmos()
    {
        EnsureTriggerCollider();
        if (box == null)
            return;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = new Color(1f, 0.72f, 0.2f, 0.22f);
        Gizmos.DrawCube(box.center, box.size);
        Gizmos.color = new Color(1f, 0.78f, 0.25f, 0.85f);
        Gizmos.DrawWireCube(box.center, box.size);
    }
}
