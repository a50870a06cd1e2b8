using UnityEngine;

/// <summary>
/// Publishes the assigned Spot Light's real beam data for the shader.
/// Add this to the lighthouse's Spot Light; the water then brightens where
/// the cone actually reaches, with the light's own range, angle and falloff.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(Light))]
public class OceanLighthouseLight : MonoBehaviour
{
    [Tooltip("Artistic brightness of the beam on water at the reference light intensity.")]
    [Min(0f)] public float waterBrightness = 2f;

    [Tooltip("The Spot Light intensity at which Water Brightness is used as-is. " +
             "Match this to the light intensity used in your scene.")]
    [Min(0.001f)] public float referenceLightIntensity = 12000f;

    static readonly int PositionId = Shader.PropertyToID("_OceanBeamPosition");
    static readonly int DirectionId = Shader.PropertyToID("_OceanBeamDirection");
    static readonly int ColorId = Shader.PropertyToID("_OceanBeamColor");
    static readonly int ParamsId = Shader.PropertyToID("_OceanBeamParams");

    /// <summary>
    /// Shared by all instances. The most recently enabled one wins.
    /// </summary>
    static OceanLighthouseLight activeInstance;

    Light beam;

    void OnEnable()
    {
        // One global beam is all, regardless of how many objects carry this script.
        activeInstance = this;
        // Fetched here rather than in Awake, because ExecuteAlways also runs this in edit mode.
        beam = GetComponent<Light>();
        UpdateBeam();
    }

    // Only the active instance publishes, so the shader and the queries below see the same beam.
    void LateUpdate()
    {
        if (activeInstance == this) UpdateBeam();
    }

    /// <summary>Spot angle of the active beam, in degrees (30° if none is active).</summary>
    public static float CurrentSpotAngle =>
        activeInstance != null && activeInstance.beam != null
            ? activeInstance.beam.spotAngle
            : 30f;

    /// <summary>
    /// True when the active Spot Light can reach a light-receiving surface at
    /// this point. Matches the cone the shader draws, so a script can use the
    /// same result. Give the point a little normal offset before asking —
    /// measuring exactly at the water would exclude its near-level.
    /// </summary>
    public static bool IsPointIlluminated(Vector3 worldPos, float extraHalfAngleDeg = 2.5f)
        => GetIlluminationStrength(worldPos, extraHalfAngleDeg) >= 0.2f;

    /// <summary>
    /// How strong the beam is at this point, accounting for real distance and
    /// Spot Light range — nearby water is brighter, light fades with range.
    /// </summary>
    public static float GetIlluminationStrength(Vector3 worldPos, float extraHalfAngleDeg = 2.5f)
    {
        if (activeInstance == null || activeInstance.beam == null) return 0f;

        Light beam = activeInstance.beam;
        if (beam.type != LightType.Spot || !beam.isActiveAndEnabled || beam.intensity <= 0f) return 0f;

        Vector3 toPoint = worldPos - beam.transform.position;
        float distance = toPoint.magnitude;
        // Points beyond range, or almost at the light itself, get nothing. The second check also
        // avoids dividing by a near-zero distance.
        if (distance > beam.range || distance < 0.01f) return 0f;

        // extraHalfAngleDeg widens the cone. A 30° spot tests against 15 + 2.5 = 17.5°.
        float minCos = Mathf.Cos((beam.spotAngle * 0.5f + extraHalfAngleDeg) * Mathf.Deg2Rad);
        if (Vector3.Dot(beam.transform.forward, toPoint / distance) < minCos) return 0f;

        // Artistic response only: wider beams spread usable energy around the
        // cone, narrow beams keep intense hotspots, and distance follows range.
        float angleBoost = Mathf.Clamp(30f / Mathf.Max(beam.spotAngle, 6f), 0.35f, 2.2f);
        // Fades linearly from 1 at the light to 0.35 at the light's range.
        float distanceFade = 1f - Mathf.Clamp01(distance / Mathf.Max(beam.range, 1f)) * 0.65f;
        return angleBoost * distanceFade;
    }

    void UpdateBeam()
    {
        if (!beam) return;

        bool active = beam.type == LightType.Spot && beam.isActiveAndEnabled && beam.intensity > 0f;
        float outerCos = Mathf.Cos(beam.spotAngle * 0.5f * Mathf.Deg2Rad);
        // The inner angle is capped at the outer one, so innerCos is never below outerCos.
        float innerCos = Mathf.Cos(Mathf.Min(beam.innerSpotAngle, beam.spotAngle) * 0.5f * Mathf.Deg2Rad);

        Shader.SetGlobalVector(PositionId, beam.transform.position);
        Shader.SetGlobalVector(DirectionId, beam.transform.forward);
        Shader.SetGlobalColor(ColorId, beam.color.linear);
        Shader.SetGlobalVector(ParamsId, new Vector4(
            beam.range,
            outerCos,
            innerCos,
            active ? waterBrightness * (beam.intensity / Mathf.Max(referenceLightIntensity, 0.001f)) : 0f));
    }

    void OnDisable()
    {
        // Another instance that became active later keeps its slot and its published beam.
        if (activeInstance != this) return;
        activeInstance = null;
        // Disabling the beam also disables its water response.
        Shader.SetGlobalVector(ParamsId, Vector4.zero);
    }
}
