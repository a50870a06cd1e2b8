/*
 * Runs the ocean's weather at runtime. OceanWeatherPreset holds wave and colour values that can be
 * blended, and OceanWeather writes them into a cloned copy of the ocean material. Awake makes the
 * clone, puts it on the OceanSurface and switches the shader to a wave clock. Update then advances
 * that clock and, during a transition, applies a smoothstepped blend from the values read off the
 * material toward a copy of the target preset. The direct blend methods apply at once and cancel
 * any running transition. OnDestroy puts the original material back and destroys the clone.
 */
using System;
using UnityEngine;

[Serializable]
public class OceanWeatherPreset
{
    [Min(0f)] public float waveHeight;
    /// <summary>
    /// Min and Range only limit inspector input; the constructor and Lerp don't clamp.
    /// </summary>
    [Min(2f)] public float waveLength;
    [Min(0f)] public float waveSpeed;
    [Range(0f, 2f)] public float irregularity;
    [Range(0.3f, 1f)] public float crestThreshold;
    public Color deepColor;
    public Color waveColor;
    public Color crestColor;

    public OceanWeatherPreset(float height, float length, float speed, float irregularity, float crest,
                              Color deep, Color wave, Color foam)
    {
        waveHeight = height; waveLength = length; waveSpeed = speed;
        this.irregularity = irregularity; crestThreshold = crest;
        deepColor = deep; waveColor = wave; crestColor = foam;
    }

    /// <summary>
    /// Returns a new preset; Mathf.Lerp and Color.Lerp clamp t to [0, 1].
    /// </summary>
    public static OceanWeatherPreset Lerp(OceanWeatherPreset a, OceanWeatherPreset b, float t)
    {
        return new OceanWeatherPreset(
            Mathf.Lerp(a.waveHeight, b.waveHeight, t),
            Mathf.Lerp(a.waveLength, b.waveLength, t),
            Mathf.Lerp(a.waveSpeed, b.waveSpeed, t),
            Mathf.Lerp(a.irregularity, b.irregularity, t),
            Mathf.Lerp(a.crestThreshold, b.crestThreshold, t),
            Color.Lerp(a.deepColor, b.deepColor, t),
            Color.Lerp(a.waveColor, b.waveColor, t),
            Color.Lerp(a.crestColor, b.crestColor, t));
    }
}

/// <summary>
/// Smoothly blends between calm and stormy ocean presets at runtime.
/// A runtime material instance protects the authored material asset.
/// </summary>
public class OceanWeather : MonoBehaviour
{
    public OceanSurface ocean;
    [Min(0f)] public float transitionSeconds = 30f;
    public bool startCalm = true;
    public bool startSuperStorm;

    public OceanWeatherPreset calm = new OceanWeatherPreset(
        0.62f, 24f, 0.48f, 0.65f, 0.84f,
        new Color(0.035f, 0.16f, 0.20f),
        new Color(0.12f, 0.37f, 0.38f),
        new Color(0.55f, 0.72f, 0.68f));

    public OceanWeatherPreset rough = new OceanWeatherPreset(
        1.2f, 24f, 0.8f, 1.1f, 0.78f,
        new Color(0.025f, 0.10f, 0.15f),
        new Color(0.10f, 0.30f, 0.34f),
        new Color(0.48f, 0.67f, 0.63f));

    public OceanWeatherPreset storm = new OceanWeatherPreset(
        3.0f, 35.0f, 1.4f, 1.6f, 0.70f,
        new Color(0.015f, 0.045f, 0.07f),
        new Color(0.06f, 0.16f, 0.19f),
        new Color(0.48f, 0.57f, 0.55f));

    // Most apocalyptic preset: much taller, faster and less regular.
    public OceanWeatherPreset superStorm = new OceanWeatherPreset(
        4.0f, 20f, 2.8f, 2f, 0.57f,
        new Color(0.008f, 0.025f, 0.045f),
        new Color(0.045f, 0.12f, 0.15f),
        new Color(0.70f, 0.78f, 0.75f));

    Material originalMaterial, runtimeMaterial;
    OceanWeatherPreset from, target;
    /// <summary>
    /// elapsed and duration time the current transition. waveClock is the wave phase accumulated
    /// from speed × deltaTime.
    /// </summary>
    float elapsed, duration, waveClock;

    void Awake()
    {
        if (!ocean) ocean = GetComponent<OceanSurface>();
        // Disabling stops Update, and runtimeMaterial stays null, which every public method checks
        // before doing anything.
        if (!ocean || !ocean.oceanMaterial)
        {
            Debug.LogWarning("OceanWeather: assign an ocean and its material.", this);
            enabled = false;
            return;
        }

        originalMaterial = ocean.oceanMaterial;
        // Changes go to this clone so the shared material asset is left untouched.
        runtimeMaterial = new Material(originalMaterial) { name = originalMaterial.name + " (Weather)" };
        ocean.oceanMaterial = runtimeMaterial;
        // A running clock keeps the wave phase continuous when the wave speed
        // changes, instead of jumping with Time.time * speed.
        waveClock = Time.time * runtimeMaterial.GetFloat("_WaveSpeed");
        runtimeMaterial.SetFloat("_UseWaveClock", 1f);
        runtimeMaterial.SetFloat("_WaveClock", waveClock);

        // startSuperStorm wins over startCalm; with neither set, the material keeps its own
        // values.
        if (startSuperStorm) Apply(superStorm);
        else if (startCalm) Apply(calm);
    }

    void Update()
    {
        if (!runtimeMaterial) return;
        if (target != null)
        {
            elapsed += Time.deltaTime;
            // Zero duration finishes at once. With 30 s and 7.5 s elapsed, raw is 0.25, and
            // SmoothStep gives a blend of 0.15625.
            float raw = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            Apply(OceanWeatherPreset.Lerp(from, target, Mathf.SmoothStep(0f, 1f, raw)));
            // Cleared after the final frame has applied the target exactly.
            if (raw >= 1f) target = null;
        }
        // Advanced after Apply at the current speed, so a speed change alters the rate of the
        // phase but doesn't make it jump.
        waveClock += Time.deltaTime * runtimeMaterial.GetFloat("_WaveSpeed");
        runtimeMaterial.SetFloat("_WaveClock", waveClock);
    }

    [ContextMenu("Weather/Calm")] public void SetCalm() => TransitionTo(calm, transitionSeconds);
    [ContextMenu("Weather/Rough")] public void SetRough() => TransitionTo(rough, transitionSeconds);
    [ContextMenu("Weather/Storm")] public void SetStorm() => TransitionTo(storm, transitionSeconds);
    [ContextMenu("Weather/Super Storm")] public void SetSuperStorm() => TransitionTo(superStorm, transitionSeconds);

    public void TransitionTo(OceanWeatherPreset preset, float seconds)
    {
        if (!runtimeMaterial || preset == null) return;
        // Read from the material, so a new transition starts from wherever the water is, even
        // mid-blend.
        from = ReadCurrent();
        // Lerping a preset with itself makes a copy, so inspector edits to the preset don't change
        // a transition in progress.
        target = OceanWeatherPreset.Lerp(preset, preset, 0f);
        elapsed = 0f;
        duration = Mathf.Max(0f, seconds);
        // A zero-second transition is applied here and never reaches Update.
        if (duration == 0f) { Apply(target); target = null; }
    }

    /// <summary>0 = calm, 0.5 = rough, 1 = storm. Useful in Timeline/Animator.</summary>
    public void SetStormBlend(float t)
    {
        if (!runtimeMaterial) return;
        // Clearing the target stops a running transition from overwriting this blend next frame.
        target = null;
        t = Mathf.Clamp01(t);
        // t 0.25 is halfway from calm to rough, 0.5 is rough exactly and 0.75 is halfway from
        // rough to storm.
        OceanWeatherPreset p = t < 0.5f ? OceanWeatherPreset.Lerp(calm, rough, t * 2f)
                                     : OceanWeatherPreset.Lerp(rough, storm, (t - 0.5f) * 2f);
        Apply(p);
    }

    /// <summary>Direct rough->storm blend.</summary>
    public void SetRoughToStormBlend(float t)
    {
        if (!runtimeMaterial) return;
        target = null;
        Apply(OceanWeatherPreset.Lerp(rough, storm, Mathf.Clamp01(t)));
    }

    /// <summary>
    /// Same property names as Apply: waveColor maps to `_LightColor` and crestThreshold to
    /// `_FoamThreshold`, so the two methods must change together.
    /// </summary>
    OceanWeatherPreset ReadCurrent() => new OceanWeatherPreset(
        runtimeMaterial.GetFloat("_WaveHeight"),
        runtimeMaterial.GetFloat("_WaveLength"),
        runtimeMaterial.GetFloat("_WaveSpeed"),
        runtimeMaterial.GetFloat("_Irregularity"),
        runtimeMaterial.GetFloat("_FoamThreshold"),
        runtimeMaterial.GetColor("_DeepColor"),
        runtimeMaterial.GetColor("_LightColor"),
        runtimeMaterial.GetColor("_FoamColor"));

    void Apply(OceanWeatherPreset p)
    {
        runtimeMaterial.SetFloat("_WaveHeight", p.waveHeight);
        runtimeMaterial.SetFloat("_WaveLength", p.waveLength);
        runtimeMaterial.SetFloat("_WaveSpeed", p.waveSpeed);
        runtimeMaterial.SetFloat("_Irregularity", p.irregularity);
        runtimeMaterial.SetFloat("_FoamThreshold", p.crestThreshold);
        runtimeMaterial.SetColor("_DeepColor", p.deepColor);
        runtimeMaterial.SetColor("_LightColor", p.waveColor);
        runtimeMaterial.SetColor("_FoamColor", p.crestColor);
    }

    void OnDestroy()
    {
        // Restores the original only if nothing has replaced the clone since.
        if (ocean && ocean.oceanMaterial == runtimeMaterial) ocean.oceanMaterial = originalMaterial;
        if (runtimeMaterial) Destroy(runtimeMaterial);
    }
}
