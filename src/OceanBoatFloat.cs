/*
 * Each LateUpdate, keeps a boat floating on the ocean and tilted to match it. It reads the wave
 * settings from the ocean material and rebuilds the wave height on the CPU at four hull points. It
 * then moves the boat's height toward their average and turns the boat toward a surface normal
 * built from the front/back and left/right height differences. The wave time comes from the
 * `_WaveClock` that OceanWeather advances when `_UseWaveClock` is set. Otherwise it is Time.time
 * times the wave speed. Both kinds of smoothing are frame-rate independent, and nothing happens
 * until the ocean, its material and all four points are assigned.
 */
using UnityEngine;

/// <summary>
/// Keeps a boat anchored to the ocean surface and tilts it on the wave slope.
/// Attach to the boat root, then assign four points: front, back, left and right.
/// </summary>
public class OceanBoatFloat : MonoBehaviour
{
    public OceanSurface ocean;

    [Tooltip("Assign points at the front, back, left and right of the hull.")]
    public Transform frontPoint, backPoint, leftPoint, rightPoint;

    [Tooltip("Vertical distance from each sample point to the waterline.")]
    public float waterlineOffset;
    /// <summary>
    /// Rate used as 1 - exp(-rate * deltaTime): with 3 at 60 fps, each frame closes about 4.9% of
    /// the gap to the waterline.
    /// </summary>
    [Min(0.01f)] public float heightSmoothing = 3f;
    [Min(0.01f)] public float rotationSmoothing = 2f;
    /// <summary>
    /// Turned into a slope limit with tan: 20° allows a rise of about 0.364 per unit of hull
    /// length.
    /// </summary>
    [Range(0f, 45f)] public float maxTilt = 20f;

    [Header("Wave response")]
    [Tooltip("Extra visual roll when waves hit the side of the boat.")]
    [Range(0f, 3f)] public float sideWaveRoll = 1.5f;

    [Tooltip("External vertical sink offset (e.g. tentacles dragging the hull down).")]
    [HideInInspector] public float extraSinkOffset;

    /// <summary>
    /// World-space horizontal slope (forward * pitch + right * roll), before clamping and without
    /// sideWaveRoll.
    /// </summary>
    public Vector3 WaveSlope { get; private set; }

    void LateUpdate()
    {
        if (!ocean || !ocean.oceanMaterial ||
            !frontPoint || !backPoint || !leftPoint || !rightPoint) return;

        var mat = ocean.oceanMaterial;
        // Values above 0.5 count as a set flag, so a float property can act as a switch.
        float time = mat.GetFloat("_UseWaveClock") > 0.5f
            ? mat.GetFloat("_WaveClock")
            : Time.time * mat.GetFloat("_WaveSpeed");
        // Floored because Sample divides world positions by this length.
        float length = Mathf.Max(mat.GetFloat("_WaveLength"), 0.01f);
        float height = mat.GetFloat("_WaveHeight");
        float irregularity = mat.GetFloat("_Irregularity");
        Vector4 dir4 = mat.GetVector("_Direction");
        Vector2 dir = new Vector2(dir4.x, dir4.y);
        // A zero direction cannot be normalized, so it falls back to +X.
        dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;

        // Sample the animated wave in four directions around the hull.
        float front = Sample(frontPoint.position, dir, length, time, height, irregularity);
        float back = Sample(backPoint.position, dir, length, time, height, irregularity);
        float left = Sample(leftPoint.position, dir, length, time, height, irregularity);
        float right = Sample(rightPoint.position, dir, length, time, height, irregularity);

        float waterline = (front + back + left + right) * 0.25f + waterlineOffset - extraSinkOffset;
        // Average of where the sample points are now; the gap to the target waterline is how far
        // the root must move.
        float currentMid = (frontPoint.position.y + backPoint.position.y + leftPoint.position.y + rightPoint.position.y) * 0.25f;
        Vector3 pos = transform.position;
        // Example: waterline 2, currentMid 1, factor 0.05 gives a rise of 0.05 this frame.
        pos.y += (waterline - currentMid) * (1f - Mathf.Exp(-heightSmoothing * Time.deltaTime));
        transform.position = pos;

        Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
        // Projection is near zero when the boat points straight up or down, so world forward is
        // used.
        if (forward.sqrMagnitude < 0.001f) forward = Vector3.forward;
        Vector3 shipRight = Vector3.Cross(Vector3.up, forward);
        // Slope as rise over run: front 1.0, back 0.2 and points 8 apart give a pitch of 0.1. The
        // distance floor avoids dividing by zero when points coincide.
        float pitch = (front - back) / Mathf.Max(0.01f, Vector3.Distance(frontPoint.position, backPoint.position));
        float roll = (right - left) / Mathf.Max(0.01f, Vector3.Distance(leftPoint.position, rightPoint.position));
        WaveSlope = forward * pitch + shipRight * roll;

        float tilt = Mathf.Tan(maxTilt * Mathf.Deg2Rad);
        float clampedPitch = Mathf.Clamp(pitch, -tilt, tilt);
        // Only roll is amplified: 0.1 * 1.5 = 0.15 stays under the 0.364 limit for 20°.
        float clampedRoll = Mathf.Clamp(roll * sideWaveRoll, -tilt, tilt);
        // Taking the slope components away from up gives the normal of a plane that rises along
        // forward by pitch and along right by roll.
        Vector3 normal = (Vector3.up - forward * clampedPitch - shipRight * clampedRoll).normalized;
        // Projecting forward onto the tilted plane keeps the heading while the up axis follows the
        // normal.
        Quaternion visualTilt = Quaternion.LookRotation(Vector3.ProjectOnPlane(forward, normal), normal);
        transform.rotation = Quaternion.Slerp(transform.rotation, visualTilt,
            1f - Mathf.Exp(-rotationSmoothing * Time.deltaTime));
    }

    // Broad directional waves evaluated on the CPU, so the boat follows the
    // longer swells.
    float Sample(Vector3 world, Vector2 dir, float length, float time, float height, float irregularity)
    {
        // Dividing by length makes one unit of xz one wavelength, so the 2π factor below gives the
        // main wave a period of exactly one length.
        Vector2 xz = new Vector2(world.x, world.z) / length;
        // Horizontal perpendicular to the wave direction, used to skew the secondary waves.
        Vector2 side = new Vector2(-dir.y, dir.x);

        // Slowly changing frequency/phase: enough to break the metronome feel
        // without the boat jittering on small detail.
        Vector2 slow = xz * 1.1f + new Vector2(time * 0.035f, -time * 0.025f);
        // Noise is in [0, 1), so modulation stays within ±1.5 × irregularity. With irregularity 0,
        // the three sines keep a fixed phase.
        float modulation = (Noise(slow) - 0.5f) * irregularity * 3f;
        float mainWaves = Mathf.Sin(Vector2.Dot(xz, dir) * Mathf.PI * 2f + time + modulation);
        float crossSwell = Mathf.Sin(Vector2.Dot(xz, (dir + side * 0.65f).normalized) * 10.30f
            + time * 1.31f - modulation * 0.8f);
        float counterChop = Mathf.Sin(Vector2.Dot(xz, (-dir * 0.35f + side).normalized) * 15.7f
            - time * 0.83f + modulation * 1.2f);

        float randomMotion = (Noise(xz * 0.7f + new Vector2(-time * 0.025f, time * 0.04f)) - 0.5f) * 2f;
        // Weights sum to 1 and each term is within ±1, so the surface stays within ±height of the
        // ocean's y.
        float wave = mainWaves * 0.48f + crossSwell * 0.25f + counterChop * 0.12f
                     + randomMotion * 0.15f;

        return ocean.transform.position.y + wave * height;
    }

    /// <summary>
    /// Fractional part of a scaled sine, so the result is in [0, 1) and the same for the same
    /// input.
    /// </summary>
    static float Hash(Vector2 p)
    {
        float s = Mathf.Sin(Vector2.Dot(p, new Vector2(127.1f, 311.7f))) * 43758.5453f;
        return s - Mathf.Floor(s);
    }

    /// <summary>
    /// Value noise: it hashes the four integer corners around p and blends them, so the result is
    /// continuous and lies between the corner values.
    /// </summary>
    static float Noise(Vector2 p)
    {
        float x = Mathf.Floor(p.x), y = Mathf.Floor(p.y);
        float fx = p.x - x, fy = p.y - y;
        // The smoothstep curve 3f² − 2f³ gives zero slope at cell edges, which hides the grid
        // lines.
        fx = fx * fx * (3f - 2f * fx);
        fy = fy * fy * (3f - 2f * fy);
        return Mathf.Lerp(Mathf.Lerp(Hash(new Vector2(x, y)), Hash(new Vector2(x + 1f, y)), fx),
                          Mathf.Lerp(Hash(new Vector2(x, y + 1f)), Hash(new Vector2(x + 1f, y + 1f)), fx), fy);
    }
}
