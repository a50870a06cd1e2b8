/*
 * Moves the acting player to the destination's position through TeleportPlayer, with the
 * destination's rotation or the player's own; a null actor or destination does nothing.
 */
using UnityEngine;

public sealed class DoorTeleport : MonoBehaviour
{
    [InspectorName("Точка назначения")]
    public Transform destination;
    [InspectorName("Поворачивать игрока по точке")]
    public bool matchRotation = true;

    public void Teleport(KeeperInteraction actor)
    {
        if (actor == null || destination == null)
        {
            return;
        }

        Quaternion targetRot = matchRotation ? destination.rotation : actor.transform.rotation;
        actor.TeleportPlayer(destination.position, targetRot);
    }
}
