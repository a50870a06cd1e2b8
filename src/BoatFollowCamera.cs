/*
 * Keeps a camera behind and above a target on the horizontal plane. Each LateUpdate it builds an
 * ideal position and look point from a smoothed heading, then eases toward them with exponential
 * smoothing that does not depend on frame rate. Holding Q or E swings the framing around the
 * target by up to peekAngle, and that swing is eased too. The first frame after enabling snaps
 * straight to the ideal pose. Execution order 200 runs it after scripts with lower order, so it
 * reads the target's pose after they have moved it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[DefaultExecutionOrder(200)]
public class BoatFollowCamera : MonoBehaviour
{
    [Header("Framing")]
    public Transform target;
    [Min(0.1f)]
    public float distance = 13f;
    public float height = 8f;
    public float lookAhead = 2f;
    public float lookHeight = 1f;

    [Header("Smoothing")]
    [Min(0.01f)]
    public float positionSmoothing = 3f;
    [Min(0.01f)]
    public float directionSmoothing = 2f;
    [Min(0.01f)]
    public float lookSmoothing = 4f;

    [Tooltip("0 keeps the horizon level; higher values gently follow the boat's roll.")]
    [Range(0f, 0.5f)]
    public float waveRollInfluence = 0.08f;

    [Header("Side Peek (Q / E)")]
    public bool allowSidePeek = true;
    [Range(15f, 135f)]
    public float peekAngle = 90f;
    [Min(1f)]
    public float peekSmoothing = 7f;

    /// <summary>
    /// Smoothed horizontal heading of the target, kept at unit length; it lags the real heading so
    /// a sharp turn swings the camera gradually.
    /// </summary>
    private Vector3 followDirection;
    private Vector3 lookPosition;
    private float currentPeekYaw;
    private bool initialized;

    private void OnEnable()
    {
        // Clearing the flag makes the next LateUpdate snap to the ideal pose instead of easing in
        // from a stale position.
        initialized = false;
        currentPeekYaw = 0f;
    }

    private void LateUpdate()
    {
        if (!target)
        {
            return;
        }

        // Projecting onto the horizontal plane drops pitch, so the camera ignores the bow rising
        // and falling. If the target points almost straight up, the projection is near zero and
        // world forward is used instead.
        Vector3 targetForward = Vector3.ProjectOnPlane(target.forward, Vector3.up).normalized;
        if (targetForward.sqrMagnitude < 0.001f)
        {
            targetForward = Vector3.forward;
        }

        float delta = Time.deltaTime;

        // По умолчанию за кормой; Q и E разворачивают камеру в стороны.
        float targetPeekYaw = 0f;
        if (allowSidePeek && Keyboard.current != null)
        {
            bool peekLeft = Keyboard.current.qKey.isPressed;
            bool peekRight = Keyboard.current.eKey.isPressed;
            // Q alone gives -peekAngle and E alone gives +peekAngle; both or neither give 0. For
            // example, with peekAngle 90 and E held, the offset turns a quarter turn.
            targetPeekYaw = ((peekRight ? 1f : 0f) - (peekLeft ? 1f : 0f)) * peekAngle;
        }
        // 1 - exp(-k*dt) converges equally at any frame rate: with peekSmoothing 7 and dt 1/60,
        // the yaw closes about 11% of the remaining gap each frame.
        currentPeekYaw = Mathf.Lerp(
            currentPeekYaw,
            targetPeekYaw,
            1f - Mathf.Exp(-peekSmoothing * delta));

        if (!initialized)
        {
            followDirection = targetForward;
            Vector3 peekDirection = Quaternion.AngleAxis(currentPeekYaw, Vector3.up) * followDirection;
            lookPosition = target.position
                + peekDirection * lookAhead
                + Vector3.up * lookHeight;
            transform.position = target.position - peekDirection * distance + Vector3.up * height;
            initialized = true;
        }

        followDirection = Vector3.Slerp(
            followDirection,
            targetForward,
            1f - Mathf.Exp(-directionSmoothing * delta)).normalized;

        Vector3 peekFollowDirection = Quaternion.AngleAxis(currentPeekYaw, Vector3.up) * followDirection;

        Vector3 idealLookPosition = target.position
            + peekFollowDirection * lookAhead
            + Vector3.up * lookHeight;

        // The camera sits distance back along the peeked heading and height above the target
        // pivot; with the defaults that is 13 units behind and 8 up.
        Vector3 idealCameraPosition = target.position
            - peekFollowDirection * distance
            + Vector3.up * height;

        transform.position = Vector3.Lerp(
            transform.position,
            idealCameraPosition,
            1f - Mathf.Exp(-positionSmoothing * delta));

        lookPosition = Vector3.Lerp(
            lookPosition,
            idealLookPosition,
            1f - Mathf.Exp(-lookSmoothing * delta));

        Vector3 viewDirection = lookPosition - transform.position;
        Vector3 cameraUp = Vector3.Slerp(Vector3.up, target.up, waveRollInfluence).normalized;

        // LookRotation needs a non-zero direction, so when the look point and the camera coincide
        // the previous rotation is kept.
        if (viewDirection.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(viewDirection, cameraUp);
        }
    }
}
