/*
 * Drives a boat every frame from keyboard and gamepad input. It turns that input into a target
 * speed and turn rate, then moves the transform directly. Wave slope, read from a sibling
 * OceanBoatFloat, scales speed, adds sideways drift and nudges the heading. All of this is eased
 * in with blends that behave the same at any frame rate. After each move, a sphere overlap pushes
 * the boat out of nearby solid colliders on the horizontal plane and cancels velocity heading into
 * them. Motion state carries across frames until ResetMotion clears it, and externalDragMultiplier
 * lets other code scale the target speed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class BoatMovement : MonoBehaviour
{
    [Header("Speed & Inertia")]
    [Min(0f)] public float forwardSpeed = 12f;
    [Min(0f)] public float reverseSpeed = 4f;
    [Min(0f)] public float acceleration = 3.2f;
    [Min(0f)] public float coastDrag = 0.85f;
    [Min(0f)] public float reverseBraking = 4f;
    [Tooltip("How fast lateral drift aligns with the bow (lower = heavier drift).")]
    [Min(0.2f)] public float keelGrip = 2.6f;

    [Header("Steering")]
    [Min(0f)] public float turnSpeed = 20f;
    [Min(0.1f)] public float turnAcceleration = 1.6f;
    [Min(0.1f)] public float turnDamping = 2f;
    [Tooltip("Speed fraction lost while turning hard.")]
    [Range(0f, 0.8f)] public float turnSpeedLoss = 0.25f;
    [Tooltip("Steering strength at very low speed. Set to 0 to require movement.")]
    [Range(0f, 1f)] public float minimumSteering = 0.05f;
    [Tooltip("Local Z offset of the turn pivot relative to the boat origin (e.g. >0 moves pivot forward from stern toward hull center).")]
    public float turnPivotOffset = 0f;   // Move pivot toward hull center

    [Header("Input")]
    public bool useWASD = true;
    public bool useArrows = true;

    [Header("Wave resistance")]
    [Tooltip("How much an uphill wave slows the boat.")]
    [Min(0f)] public float uphillResistance = 2f;
    [Tooltip("How much a downhill wave increases speed.")]
    [Min(0f)] public float downhillBoost = 0.6f;
    [Tooltip("How strongly a side wave pushes the boat sideways.")]
    [Min(0f)] public float sideDriftStrength = 3f;
    [Tooltip("How much a side wave pushes the bow off course.")]
    [Min(0f)] public float waveTurnStrength = 12f;
    [Min(0.01f)] public float waveResponseSmoothing = 2f;

    [Header("Obstacle Collision")]
    [Min(0.5f)] public float hullCollisionRadius = 2.6f;
    public LayerMask obstacleMask = ~0;
    
    [Header("Storm Visuals (Optional)")]
    [Tooltip("Assign Boat_Sails here to hide sails during a storm.")]
    public GameObject sailsObject;
    public bool hideSailsOnStart = false;

    OceanBoatFloat floating;
    float speedMultiplier = 1f;
    float sideDrift;
    float waveTurn;
    float currentTurnRate;
    Vector3 planarVelocity;
    Collider hullCollider;
    /// <summary>
    /// Static, so every instance reuses this buffer inside ResolveObstacleCollisions; it holds 12
    /// results, and any further overlaps in a frame are not reported.
    /// </summary>
    static readonly Collider[] overlapBuffer = new Collider[12];

    /// <summary>Extra speed multiplier from external systems (e.g. grounded friction).</summary>
    [HideInInspector] public float externalDragMultiplier = 1f;

    /// <summary>
    /// If no OceanBoatFloat is present, floating stays null and Update treats the wave slope as
    /// zero. A BoatWaterWake is added when missing, so any boat with this component gets wake
    /// effects.
    /// </summary>
    void Awake()
    {
        floating = GetComponent<OceanBoatFloat>();

        if (hideSailsOnStart && sailsObject != null)
            sailsObject.SetActive(false);

        if (GetComponent<BoatWaterWake>() == null)
            gameObject.AddComponent<BoatWaterWake>();
    }

    public float CurrentSpeed { get; private set; }
    /// <summary>
    /// Absolute speed as a fraction of forwardSpeed, so reversing also counts. Full reverse at 4
    /// with forwardSpeed 12 gives 0.33. Returns 0 when forwardSpeed is near zero, which avoids
    /// dividing by it.
    /// </summary>
    public float Speed01 => forwardSpeed > 0.001f ? Mathf.Clamp01(Mathf.Abs(CurrentSpeed) / forwardSpeed) : 0f;

    public void SetStormSails(bool stormActive)
    {
        if (sailsObject != null)
            sailsObject.SetActive(!stormActive);
    }

    /// <summary>
    /// Clears every carried motion value except speedMultiplier, so the wave speed scaling keeps
    /// its eased value.
    /// </summary>
    public void ResetMotion()
    {
        CurrentSpeed = 0f;
        currentTurnRate = 0f;
        planarVelocity = Vector3.zero;
        sideDrift = 0f;
        waveTurn = 0f;
    }

    void Update()
    {
        float throttle = 0f;
        float steer = 0f;

        Keyboard keyboard = Keyboard.current;
        if (keyboard != null)
        {
            // Each direction adds both key sets, so holding W and Up gives 2; the clamp below
            // limits the result to ±1, and opposite keys cancel.
            float forward = (useWASD && keyboard.wKey.isPressed ? 1f : 0f) + (useArrows && keyboard.upArrowKey.isPressed ? 1f : 0f);
            float backward = (useWASD && keyboard.sKey.isPressed ? 1f : 0f) + (useArrows && keyboard.downArrowKey.isPressed ? 1f : 0f);
            float right = (useWASD && keyboard.dKey.isPressed ? 1f : 0f) + (useArrows && keyboard.rightArrowKey.isPressed ? 1f : 0f);
            float left = (useWASD && keyboard.aKey.isPressed ? 1f : 0f) + (useArrows && keyboard.leftArrowKey.isPressed ? 1f : 0f);
            throttle = Mathf.Clamp(forward - backward, -1f, 1f);
            steer = Mathf.Clamp(right - left, -1f, 1f);
        }

        Gamepad gamepad = Gamepad.current;
        if (gamepad != null)
        {
            Vector2 stick = gamepad.leftStick.ReadValue();
            // The stick replaces a keyboard axis only when it is pushed further, so a resting
            // stick does not erase keyboard input.
            if (Mathf.Abs(stick.y) > Mathf.Abs(throttle)) throttle = stick.y;
            if (Mathf.Abs(stick.x) > Mathf.Abs(steer)) steer = stick.x;
        }

        float dt = Time.deltaTime;
        // Flattened onto the horizontal plane so pitch and roll from floating do not tilt the
        // motion; the cross product with up gives the boat's right side.
        Vector3 boatForward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
        Vector3 boatRight = Vector3.Cross(Vector3.up, boatForward);

        // --- Read wave surface underneath ---
        Vector3 waveSlope = (floating != null && floating.enabled) ? floating.WaveSlope : Vector3.zero;

        // Judges slope in the direction of travel once speed exceeds 0.1, otherwise in the
        // direction the throttle asks for. Mathf.Sign(0) is 1, so a boat at rest with no input
        // counts as forward.
        float motionDir = Mathf.Abs(CurrentSpeed) > 0.1f
            ? Mathf.Sign(CurrentSpeed)
            : Mathf.Sign(throttle);
        float travelSlope = Vector3.Dot(waveSlope, boatForward) * motionDir;
        // A positive travelSlope means climbing. For example, 0.1 with uphillResistance 2 gives
        // 0.8, and -0.2 with downhillBoost 0.6 gives 1.12; the result is kept within 0.55–1.3.
        float speedMultTarget = Mathf.Clamp(
            1f
            - Mathf.Max(0f, travelSlope) * uphillResistance
            + Mathf.Max(0f, -travelSlope) * downhillBoost,
            0.55f, 1.3f);
        // 1 - exp(-k·dt) converges at the same pace regardless of frame rate. With smoothing 2,
        // the value covers about 63% of the gap in 0.5 s.
        float waveBlend = 1f - Mathf.Exp(-waveResponseSmoothing * dt);
        speedMultiplier = Mathf.Lerp(speedMultiplier, speedMultTarget, waveBlend);

        // Side slope → lateral drift & steering offset
        float sideSlope = Vector3.Dot(waveSlope, boatRight);
        // Drift and wave turn both follow the sideways slope component with opposite sign and use
        // the same easing as the speed multiplier.
        sideDrift = Mathf.Lerp(sideDrift, -sideSlope * sideDriftStrength, waveBlend);
        waveTurn  = Mathf.Lerp(waveTurn,  -sideSlope * waveTurnStrength,  waveBlend);

        // --- Speed ---
        float turnRatio = Mathf.Clamp01(Mathf.Abs(currentTurnRate) / Mathf.Max(1f, turnSpeed));
        float throttleSpeed = throttle >= 0f ? throttle * forwardSpeed : throttle * reverseSpeed;
        // The external multiplier is clamped to 0.15–1, so outside systems can slow the boat but
        // never stop it fully or boost it.
        float targetSpeed = throttleSpeed * speedMultiplier * (1f - turnRatio * turnSpeedLoss)
                            * Mathf.Clamp(externalDragMultiplier, 0.15f, 1f);

        bool noInput = Mathf.Abs(throttle) < 0.05f;
        bool reversing = !noInput
                         && Mathf.Sign(targetSpeed) != Mathf.Sign(CurrentSpeed)
                         && Mathf.Abs(CurrentSpeed) > 0.2f;
        // Coasting eases toward zero at coastDrag. Throttle against travel above 0.2 brakes at
        // reverseBraking. Otherwise acceleration applies. Moving at 8 and pressing back, speed
        // drops 4 per second until it crosses zero.
        float speedRate = noInput ? coastDrag : (reversing ? reverseBraking : acceleration);
        // MoveTowards changes speed linearly and never overshoots the target.
        CurrentSpeed = Mathf.MoveTowards(CurrentSpeed, targetSpeed, speedRate * dt);

        // --- Steering ---
        float steerAmount = Mathf.Lerp(minimumSteering, 1f, Speed01);
        // Flips steering input while moving backward, so the same key turns the bow the other way.
        float reverseSteeringSign = CurrentSpeed < -0.05f ? -1f : 1f;
        // waveTurn is added after the speed scaling, so waves turn the boat even with no input and
        // no speed.
        float targetTurnRate = steer * turnSpeed * steerAmount * reverseSteeringSign + waveTurn;
        // Uses turnAcceleration while steering and turnDamping once input is released.
        float turnBlendRate = Mathf.Abs(steer) > 0.05f ? turnAcceleration : turnDamping;
        float turnBlend = 1f - Mathf.Exp(-turnBlendRate * dt);
        currentTurnRate = Mathf.Lerp(currentTurnRate, targetTurnRate, turnBlend);

        // --- Apply rotation ---
        if (Mathf.Abs(turnPivotOffset) > 0.001f)
        {
            // Rotating around a point offset along local Z also shifts the position, so the boat
            // pivots there instead of at its origin.
            Vector3 worldPivot = transform.TransformPoint(0f, 0f, turnPivotOffset);
            transform.RotateAround(worldPivot, Vector3.up, currentTurnRate * dt);
        }
        else
        {
            transform.Rotate(Vector3.up, currentTurnRate * dt, Space.World);
        }

        // --- Boat forward/right after turning ---
        boatForward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
        // Recomputed after rotation so this frame's velocity follows the new heading.
        boatRight   = Vector3.Cross(Vector3.up, boatForward);

        // --- Keel grip: boat mostly slides in its own direction ---
        Vector3 targetVelocity = boatForward * CurrentSpeed + boatRight * sideDrift;
        // planarVelocity lags behind the target, so after a turn the old heading keeps carrying
        // the boat sideways until grip catches up; a lower keelGrip means longer slides.
        float gripBlend = 1f - Mathf.Exp(-keelGrip * dt);
        planarVelocity = Vector3.Lerp(planarVelocity, targetVelocity, gripBlend);

        // Both target directions are horizontal, so this step moves only in X and Z.
        transform.position += planarVelocity * dt;
        // Runs after the move, so the push-out acts on this frame's new position.
        ResolveObstacleCollisions();
    }

    /// <summary>
    /// Returns the cached hull unless it is missing or has become a trigger; otherwise it picks the
    /// first non-trigger collider on this object or its children. Returns null when none exists,
    /// which switches collision handling to the sphere fallback.
    /// </summary>
    Collider GetHullCollider()
    {
        if (hullCollider != null && !hullCollider.isTrigger)
            return hullCollider;

        Collider[] colliders = GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider candidate = colliders[i];
            if (candidate == null || candidate.isTrigger)
                continue;

            hullCollider = candidate;
            break;
        }

        return hullCollider;
    }

    void ResolveObstacleCollisions()
    {
        // The probe sphere is raised 0.8 above the origin; triggers are ignored, and the default
        // mask covers all layers.
        Vector3 probeCenter = transform.position + Vector3.up * 0.8f;
        int count = Physics.OverlapSphereNonAlloc(
            probeCenter,
            hullCollisionRadius,
            overlapBuffer,
            obstacleMask,
            QueryTriggerInteraction.Ignore);
        Collider boatCollider = GetHullCollider();

        for (int i = 0; i < count; i++)
        {
            Collider obstacle = overlapBuffer[i];
            if (obstacle == null)
                continue;
            // IsChildOf is also true for the boat's own transform, so all of its own colliders are
            // skipped.
            if (obstacle.transform.IsChildOf(transform))
                continue;
            if (obstacle.GetComponent<OceanSurface>() != null)
                continue; // never treat ocean as an obstacle

            Vector3 separation = Vector3.zero;
            float penetration = 0f;

            // Uses current poses to get the exact push direction and depth. If a hull exists but
            // does not overlap, both stay zero and the obstacle is skipped; the sphere fallback
            // runs only when no hull collider was found.
            if (boatCollider != null &&
                Physics.ComputePenetration(
                    boatCollider,
                    boatCollider.transform.position,
                    boatCollider.transform.rotation,
                    obstacle,
                    obstacle.transform.position,
                    obstacle.transform.rotation,
                    out Vector3 exactSeparation,
                    out float exactPenetration))
            {
                separation = exactSeparation;
                penetration = exactPenetration;
            }
            else if (boatCollider == null)
            {
                // Fallback: the horizontal distance from the probe center to the obstacle's
                // nearest point. With radius 2.6 and distance 2, the boat is pushed 0.6 away; a
                // distance near zero is skipped.
                Vector3 closestPoint = obstacle.ClosestPoint(probeCenter);
                Vector3 fallback = probeCenter - closestPoint;
                fallback.y = 0f;
                float distance = fallback.magnitude;
                if (distance > 0.001f && distance < hullCollisionRadius)
                {
                    separation = fallback / distance;
                    penetration = hullCollisionRadius - distance;
                }
            }

            // Dropping the vertical part keeps the push from lifting or sinking the boat;
            // near-zero leftovers are skipped before normalizing.
            separation.y = 0f;
            if (penetration <= 0f || separation.sqrMagnitude <= 0.0001f)
                continue;

            separation.Normalize();

            // Push completely out along the intended contact normal on the XZ plane.
            transform.position += separation * penetration;

            // Cancel velocity moving into the obstacle (prevents “slipping” along a face)
            float intoObstacle = Vector3.Dot(planarVelocity, -separation);
            if (intoObstacle > 0f)
            {
                // Adding the inward component back along the normal removes it and leaves only the
                // tangential velocity.
                planarVelocity += separation * intoObstacle;
                // Each contact cuts speed by 55%, and contacts compound: two obstacles in one
                // frame leave about 20% of the speed.
                CurrentSpeed *= 0.45f;
            }
        }
    }
}
