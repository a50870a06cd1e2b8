/*
 * Builds three child particle emitters at startup: two mirrored bow spray cones and one stern foam
 * cone. All three share one runtime material and a generated texture. Each frame,
 * BoatMovement.Speed01 sets their emission rates and start speeds, and a global shader float
 * darkens the shared material. Emitter placement comes from OceanBoatFloat's front and back points
 * when present, otherwise from fixed offsets. The material and texture are created here and
 * destroyed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Procedural bow spray + stern wake using runtime foam billboard particles.
/// Driven by BoatMovement.Speed01.
/// </summary>
public class BoatWaterWake : MonoBehaviour
{
    private BoatMovement movement;
    private OceanBoatFloat boatFloat;
    private ParticleSystem bowLeftPs;
    private ParticleSystem bowRightPs;
    private ParticleSystem sternWakePs;
    private Material foamMat;
    private Texture2D foamTex;
    /// <summary>
    /// A global shader value read each frame; property IDs are cached once.
    /// </summary>
    private static readonly int OceanDarknessId = Shader.PropertyToID("_OceanSceneDarkness");
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId = Shader.PropertyToID("_Color");

    [Header("Emission Tuning")]
    [SerializeField] private float bowMaxRate = 28f;
    [SerializeField] private float sternMaxRate = 22f;
    [SerializeField] private float bowSpraySpeed = 4.2f;

    private void Awake()
    {
        // Either component may be missing. A null movement gives zero emission, and boatFloat only
        // affects placement.
        movement = GetComponent<BoatMovement>();
        boatFloat = GetComponent<OceanBoatFloat>();
        BuildParticles();
    }

    private void Update()
    {
        float speed01 = movement != null ? movement.Speed01 : 0f;
        // Below 0.04 there is no emission; above it, activity starts at 0.15. At speed01 0.5,
        // activity is 0.575, giving 16.1 bow and 12.65 stern particles per second.
        float activity = speed01 > 0.04f ? Mathf.Lerp(0.15f, 1f, speed01) : 0f;

        float bowRate = bowMaxRate * activity;
        float sternRate = sternMaxRate * activity;

        // Spray start speed ranges from 0.45 to 1.15 times bowSpraySpeed, reaching 4.83 at full
        // speed.
        UpdateEmitter(bowLeftPs, bowRate, bowSpraySpeed * Mathf.Lerp(0.45f, 1.15f, speed01));
        UpdateEmitter(bowRightPs, bowRate, bowSpraySpeed * Mathf.Lerp(0.45f, 1.15f, speed01));
        // Stern foam start speed ranges from 0.44 to 1.1.
        UpdateEmitter(sternWakePs, sternRate, 1.1f * Mathf.Lerp(0.4f, 1f, speed01));

        if (foamMat != null)
        {
            float dark = Mathf.Clamp01(Shader.GetGlobalFloat(OceanDarknessId));
            // At full darkness the foam fades toward a blue-grey with 0.65 alpha. Because all
            // three renderers share this material, one change tints every emitter.
            Color foamColor = Color.Lerp(Color.white, new Color(0.20f, 0.27f, 0.34f, 0.65f), dark);
            if (foamMat.HasProperty(BaseColorId)) foamMat.SetColor(BaseColorId, foamColor);
            if (foamMat.HasProperty(ColorId)) foamMat.SetColor(ColorId, foamColor);
        }
    }

    /// <summary>
    /// Unity's module structs refer back to the particle system, so assigning through these local
    /// copies changes it. A null emitter is ignored.
    /// </summary>
    private static void UpdateEmitter(ParticleSystem ps, float rate, float speed)
    {
        if (ps == null) return;
        var em = ps.emission;
        em.rateOverTime = rate;
        var main = ps.main;
        main.startSpeed = speed;
    }

    private void BuildParticles()
    {
        // The texture is built first because the material takes it.
        foamTex = CreateFoamTexture();
        foamMat = CreateFoamMaterial(foamTex);

        // Fallback offsets used when there is no float component or no front or back point.
        Vector3 bowLocal = new Vector3(0f, -0.15f, 3.6f);
        Vector3 sternLocal = new Vector3(0f, -0.25f, -3.4f);

        if (boatFloat != null)
        {
            if (boatFloat.frontPoint != null)
                bowLocal = transform.InverseTransformPoint(boatFloat.frontPoint.position) + new Vector3(0f, -0.1f, -0.15f);
            if (boatFloat.backPoint != null)
                sternLocal = transform.InverseTransformPoint(boatFloat.backPoint.position) + new Vector3(0f, -0.12f, 0.1f);
        }

        // Mirrored at ±0.35 on X; a yaw of ±138 aims the cones backward and outward, and a pitch
        // of -16 tilts them upward.
        bowLeftPs = CreateBowSprayEmitter(
            "BowSpray_Left",
            bowLocal + new Vector3(-0.35f, 0f, -0.25f),
            new Vector3(-16f, -138f, 0f));

        bowRightPs = CreateBowSprayEmitter(
            "BowSpray_Right",
            bowLocal + new Vector3(0.35f, 0f, -0.25f),
            new Vector3(-16f, 138f, 0f));

        sternWakePs = CreateSternWakeEmitter(
            "SternWake_Foam",
            sternLocal);
    }

    /// <summary>
    /// Simulating in world space leaves particles behind as the boat moves. Emission starts at zero
    /// until Update sets it.
    /// </summary>
    private ParticleSystem CreateBowSprayEmitter(string objName, Vector3 localPos, Vector3 localEuler)
    {
        GameObject go = new GameObject(objName);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.Euler(localEuler);

        var ps = go.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.55f, 0.95f);
        main.startSpeed = bowSpraySpeed;
        main.startSize = new ParticleSystem.MinMaxCurve(0.45f, 0.95f);
        // Random start rotation over a full circle in radians, so the billboards don't all look
        // alike.
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        main.startColor = new Color(0.84f, 0.91f, 0.94f, 0.52f);
        main.gravityModifier = 0.45f;
        main.maxParticles = 180;

        var emission = ps.emission;
        emission.rateOverTime = 0f;

        var shape = ps.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 22f;
        shape.radius = 0.25f;

        var size = ps.sizeOverLifetime;
        size.enabled = true;
        // Particles grow from 0.45 to 1.55 times their start size over their lifetime.
        size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 0.45f), new Keyframe(0.35f, 1f), new Keyframe(1f, 1.55f)));

        var col = ps.colorOverLifetime;
        col.enabled = true;
        Gradient grad = new Gradient();
        // Alpha rises to 0.58 at 15% of lifetime, then fades to zero, so particles neither pop in
        // nor out.
        grad.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(0.75f, 0.88f, 0.92f), 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.58f, 0.15f), new GradientAlphaKey(0f, 1f) });
        col.color = grad;

        var renderer = go.GetComponent<ParticleSystemRenderer>();
        // A shared material keeps all emitters on the single instance that Update tints.
        renderer.sharedMaterial = foamMat;
        renderer.renderMode = ParticleSystemRenderMode.Billboard;

        return ps;
    }

    /// <summary>
    /// Faces backward with a 180 yaw, uses no gravity, and gives larger, longer-lived particles
    /// that lie flat on the water as horizontal billboards.
    /// </summary>
    private ParticleSystem CreateSternWakeEmitter(string objName, Vector3 localPos)
    {
        GameObject go = new GameObject(objName);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

        var ps = go.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.startLifetime = new ParticleSystem.MinMaxCurve(1.8f, 2.7f);
        main.startSpeed = 1f;
        main.startSize = new ParticleSystem.MinMaxCurve(1.2f, 1.8f);
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        main.startColor = new Color(0.76f, 0.87f, 0.91f, 0.36f);
        main.gravityModifier = 0f;
        main.maxParticles = 200;

        var emission = ps.emission;
        emission.rateOverTime = 0f;

        var shape = ps.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 18f;
        shape.radius = 0.65f;

        var size = ps.sizeOverLifetime;
        size.enabled = true;
        size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 0.6f), new Keyframe(0.5f, 1.45f), new Keyframe(1f, 2.3f)));

        var col = ps.colorOverLifetime;
        col.enabled = true;
        Gradient grad = new Gradient();
        grad.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(0.65f, 0.82f, 0.88f), 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.45f, 0.12f), new GradientAlphaKey(0f, 1f) });
        col.color = grad;

        var renderer = go.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = foamMat;
        renderer.renderMode = ParticleSystemRenderMode.HorizontalBillboard;

        return ps;
    }

    /// <summary>
    /// Fills a white 64×64 texture whose alpha falls off as (1 − distance)² from the center, scaled
    /// by Perlin noise between 0.55 and 1.25 and clamped. Pixels beyond radius 1 are fully
    /// transparent; Apply uploads the pixels.
    /// </summary>
    private static Texture2D CreateFoamTexture()
    {
        const int size = 64;
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        // The center is 31.5, so dx and dy run from -1 to 1 across the texture.
        float center = (size - 1) * 0.5f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = (x - center) / center;
                float dy = (y - center) / center;
                float dist = Mathf.Sqrt(dx * dx + dy * dy);
                float edge = Mathf.Clamp01(1f - dist);
                float soft = edge * edge;
                float n = Mathf.PerlinNoise(x * 0.14f + 3.1f, y * 0.14f + 7.4f);
                float alpha = Mathf.Clamp01(soft * Mathf.Lerp(0.55f, 1.25f, n));
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }
        tex.Apply();
        return tex;
    }

    private static Material CreateFoamMaterial(Texture2D tex)
    {
        // Tries the URP particle unlit shader, then the built-in one, then URP unlit.
        Shader shader = Shader.Find("Universal Render Pipeline/Particles/Unlit")
                        ?? Shader.Find("Particles/Standard Unlit")
                        ?? Shader.Find("Universal Render Pipeline/Unlit");
        var mat = new Material(shader);
        mat.name = "BoatWaterFoam_Runtime";
        if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex);
        if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", tex);
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", Color.white);
        if (mat.HasProperty("_Color")) mat.SetColor("_Color", Color.white);
        // Only properties the chosen shader has are set; the transparent keyword, tag and queue
        // are applied either way.
        if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
        if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", 0f);
        if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
        mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        mat.SetOverrideTag("RenderType", "Transparent");
        mat.renderQueue = (int)RenderQueue.Transparent;
        return mat;
    }

    /// <summary>
    /// The material and texture are created at runtime, so they are destroyed here; the emitter
    /// objects are children and go with this object.
    /// </summary>
    private void OnDestroy()
    {
        if (foamMat != null) Destroy(foamMat);
        if (foamTex != null) Destroy(foamTex);
    }
}
