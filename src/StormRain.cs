/*
 * Keeps one world-space streak rain particle emitter for each active Game camera, adding emitters
 * for newly found cameras and destroying those whose camera is gone. Awake builds the shared
 * texture and material before the first sync, because every emitter is handed that one material
 * when it is created. Each LateUpdate re-syncs the list, moves each emitter to a point ahead of
 * and above its camera, and recolours the shared material from the lightning flash strength. Just
 * before a camera renders, renderer visibility is switched so that camera draws only its own
 * emitter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Generic, self-contained storm rain for any Unity 3D scenario.
/// - One emitter per active game camera, kept in front of and above that camera
/// - Native ParticleSystem streak rain (no post-processing, no RawImage overlay)
/// - Lightning flash integration (optional StormLightning in the scene)
/// </summary>
public class StormRain : MonoBehaviour
{
    /// <summary>
    /// Bundles a camera with the objects spawned for it; a null camera means it was destroyed and
    /// the entry is pruned on the next sync.
    /// </summary>
    private class CameraEmitter
    {
        public Camera camera;
        public GameObject root;
        public ParticleSystem ps;
        public ParticleSystemRenderer renderer;
    }

    // Shader property IDs
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    /// <summary>
    /// Both IDs are tried because the shader fallback chain may pick a shader that exposes either
    /// property.
    /// </summary>
    private static readonly int ColorId = Shader.PropertyToID("_Color");

    /// <summary>
    /// Offsets are read every frame, so edits take effect live; areaSize and the wind, density and
    /// drop settings below are copied into particle modules only when an emitter is created.
    /// </summary>
    [Header("Volume Placement (Per Camera)")]
    [Min(0f)] public float forwardOffset = 18f;
    public float heightOffset = 12f;
    public Vector3 areaSize = new Vector3(48f, 2f, 48f);

    [Header("Storm Wind & Density")]
    public Vector3 windVelocity = new Vector3(7.5f, -34f, 3.5f);
    [Min(5f)] public float emissionRate = 65f;
    [Min(20)] public int maxParticlesPerCamera = 180;

    /// <summary>
    /// x is the minimum and y the maximum of a random range.
    /// </summary>
    public Vector2 dropWidthRange = new Vector2(0.14f, 0.22f);
    public Vector2 dropLifetimeRange = new Vector2(0.65f, 0.9f);

    [Min(0.5f)] public float streakLengthScale = 3.2f;

    [Header("Lighting")]
    public Color baseRainColor = new Color(0.32f, 0.42f, 0.54f, 0.28f);
    public Color flashRainColor = new Color(0.84f, 0.91f, 1f, 0.78f);

    private readonly List<CameraEmitter> emitters = new List<CameraEmitter>();
    private Material rainMaterial;
    private Texture2D streakTexture;
    private StormLightning lightning;
    /// <summary>
    /// Starts at -1 so it differs from the 0 used when no lightning exists, forcing the first
    /// LateUpdate to apply a colour.
    /// </summary>
    private float lastFlash = -1f;

    private void OnEnable()
    {
        // This event is raised by scriptable render pipelines; subscribing only while enabled
        // keeps the handler from running on a disabled component.
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
    }

    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
    }

    private void Awake()
    {
        // Lightning is optional; LateUpdate retries the lookup while it is missing.
        lightning = FindFirstObjectByType<StormLightning>();

        streakTexture = CreateStreakTexture();
        rainMaterial = CreateRainMaterial(streakTexture);
        SyncCameraEmitters();
        ApplyRainColor(0f);
    }

    private void LateUpdate()
    {
        // Syncing every frame picks up cameras created or destroyed at runtime.
        SyncCameraEmitters();

        for (int i = 0; i < emitters.Count; i++)
        {
            CameraEmitter em = emitters[i];
            // The root can be destroyed externally even while its camera still exists.
            if (em.camera == null || em.root == null) continue;
            em.root.transform.position = GetEmitterPosition(em.camera);
        }

        if (lightning == null)
            lightning = FindFirstObjectByType<StormLightning>();

        float flash = lightning != null ? lightning.FlashStrength : 0f;
        // The material is touched only when the flash value changes.
        if (!Mathf.Approximately(flash, lastFlash))
        {
            ApplyRainColor(flash);
            lastFlash = flash;
        }
    }

    private void OnBeginCameraRendering(ScriptableRenderContext context, Camera cam)
    {
        bool isSceneView = cam.cameraType == CameraType.SceneView;
        for (int i = 0; i < emitters.Count; i++)
        {
            CameraEmitter em = emitters[i];
            if (em.renderer == null) continue;

            // With cameras A and B, rendering B enables B's emitter and disables A's; the Scene
            // view gets the first emitter, if any.
            if (isSceneView)
                em.renderer.enabled = i == 0; // mirror first emitter into Scene view
            else
                em.renderer.enabled = em.camera == cam;
        }
    }

    private void SyncCameraEmitters()
    {
        // Iterating backwards lets RemoveAt run without skipping the next entry.
        for (int i = emitters.Count - 1; i >= 0; i--)
        {
            if (emitters[i].camera == null)
            {
                if (emitters[i].root != null)
                    Destroy(emitters[i].root);
                emitters.RemoveAt(i);
            }
        }

        Camera[] cams = FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < cams.Length; i++)
        {
            Camera cam = cams[i];
            // Excludes Scene view, preview and other non-game cameras.
            if (cam.cameraType != CameraType.Game) continue;
            if (HasEmitterFor(cam)) continue;
            emitters.Add(CreateEmitterFor(cam));
        }
    }

    private bool HasEmitterFor(Camera cam)
    {
        for (int i = 0; i < emitters.Count; i++)
            if (emitters[i].camera == cam) return true;
        return false;
    }

    private Vector3 GetEmitterPosition(Camera cam)
    {
        // Flattening forward keeps the emitter level when the camera pitches; looking straight
        // down projects to nearly zero, so raw forward is used, placing the emitter 18 down and 12
        // up, 6 units below the camera with the defaults.
        Vector3 fwd = Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up);
        if (fwd.sqrMagnitude < 0.001f)
            fwd = cam.transform.forward;
        fwd.Normalize();
        // A camera at the origin facing +Z gives (0, 12, 18) with the defaults.
        return cam.transform.position + fwd * forwardOffset + Vector3.up * heightOffset;
    }

    /// <summary>
    /// Creates one native ParticleSystem streak emitter for the given game camera.
    /// </summary>
    private CameraEmitter CreateEmitterFor(Camera cam)
    {
        GameObject root = new GameObject("RainEmitter_" + cam.name);
        // Parenting under this object means emitters are destroyed along with it.
        root.transform.SetParent(transform, false);
        root.transform.position = GetEmitterPosition(cam);

        ParticleSystem ps = root.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.loop = true;
        // Prewarm makes the rain fully populated from the first frame.
        main.prewarm = true;
        // World simulation leaves falling drops behind as the camera moves instead of dragging
        // them along.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.startSpeed = 0f; // velocity comes from module only
        main.startSize = new ParticleSystem.MinMaxCurve(dropWidthRange.x, dropWidthRange.y);
        main.startLifetime = new ParticleSystem.MinMaxCurve(dropLifetimeRange.x, dropLifetimeRange.y);
        main.startColor = Color.white;
        // Steady state is roughly rate times mean lifetime, 65 × 0.775 ≈ 50 drops, well under the
        // default cap of 180.
        main.maxParticles = maxParticlesPerCamera;
        main.playOnAwake = true;

        var emission = ps.emission;
        emission.enabled = true;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(emissionRate);

        var shape = ps.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Box;
        shape.scale = areaSize;

        var vel = ps.velocityOverLifetime;
        vel.enabled = true;
        vel.space = ParticleSystemSimulationSpace.World;
        vel.x = new ParticleSystem.MinMaxCurve(windVelocity.x);
        vel.y = new ParticleSystem.MinMaxCurve(windVelocity.y);
        vel.z = new ParticleSystem.MinMaxCurve(windVelocity.z);

        var psr = ps.GetComponent<ParticleSystemRenderer>();
        // Stretch mode lengthens each quad by speed; the default wind is about 35 units per
        // second, adding about 2.8 units at velocityScale 0.08, while camera motion adds nothing.
        psr.renderMode = ParticleSystemRenderMode.Stretch;
        psr.lengthScale = streakLengthScale;
        psr.velocityScale = 0.08f;
        psr.cameraVelocityScale = 0f;
        // A shared material lets one ApplyRainColor call recolour every emitter.
        psr.sharedMaterial = rainMaterial;
        psr.shadowCastingMode = ShadowCastingMode.Off;
        psr.receiveShadows = false;

        if (!ps.isPlaying) ps.Play();

        return new CameraEmitter { camera = cam, root = root, ps = ps, renderer = psr };
    }

    private void ApplyRainColor(float flash)
    {
        if (rainMaterial == null) return;
        // Flash is clamped to 0..1, so 0.5 yields the midpoint of the two colours.
        Color c = Color.Lerp(baseRainColor, flashRainColor, Mathf.Clamp01(flash));
        if (rainMaterial.HasProperty(BaseColorId)) rainMaterial.SetColor(BaseColorId, c);
        if (rainMaterial.HasProperty(ColorId)) rainMaterial.SetColor(ColorId, c);
    }

    private static Texture2D CreateStreakTexture()
    {
        const int w = 4;
        const int h = 16;
        Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.name = "StormRainStreakTex";
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;

        // Alpha follows a sine along the length, 0 at rows 0 and 15 and near 1 in the middle rows.
        for (int y = 0; y < h; y++)
        {
            // Longitudinal falloff: hot middle, fading tips
            float lon = Mathf.Sin((y / (float)(h - 1)) * Mathf.PI);
            for (int x = 0; x < w; x++)
            {
                // Narrow in X: peak only in center column pair, thin at edges
                float columnWeight = (x == 1 || x == 2) ? 1f : 0.55f;
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, lon * columnWeight));
            }
        }

        // No mipmaps, and the CPU copy is released, so the pixels cannot be edited afterwards.
        tex.Apply(false, true);
        return tex;
    }

    private static Material CreateRainMaterial(Texture2D tex)
    {
        // Fallback chain so a shader is found across different render pipelines.
        Shader shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        if (shader == null)
            shader = Shader.Find("Particles/Standard Unlit");
        if (shader == null)
            shader = Shader.Find("Sprites/Default");

        Material m = new Material(shader);
        m.name = "StormRainMat";
        if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
        if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);

        // URP-style shaders are switched to transparent surface mode; the next branch sets
        // blending for shaders exposing _Mode.
        if (m.HasProperty("_Surface"))
        {
            m.SetFloat("_Surface", 1f);
            m.SetFloat("_Blend", 0f);
            m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        }
        if (m.HasProperty("_Mode"))
        {
            m.SetFloat("_Mode", 2f);
            m.EnableKeyword("_ALPHABLEND_ON");
        }

        if (m.HasProperty("_SrcBlend")) m.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
        if (m.HasProperty("_DstBlend")) m.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
        // Turning depth writes off stops translucent drops from hiding each other.
        if (m.HasProperty("_ZWrite")) m.SetInt("_ZWrite", 0);

        // Transparent queue draws the rain after opaque geometry.
        m.renderQueue = (int)RenderQueue.Transparent;
        return m;
    }

    private void OnDestroy()
    {
        // Runtime-created material and texture are destroyed here; emitter objects go with their
        // parent.
        if (rainMaterial != null) Destroy(rainMaterial);
        if (streakTexture != null) Destroy(streakTexture);
    }
}
