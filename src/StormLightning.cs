/*
 * Plays periodic lightning: after a random wait, a coroutine fires two or three quick flashes,
 * each a peak followed by a fade, then may schedule a delayed thunder clip. Each flash blends the
 * directional light, fog colour, solid-colour camera backgrounds and a global ocean darkness
 * shader value from their captured base values toward flash values. The bases are captured again
 * just before every strike, so changes made between strikes become the new resting look. OnEnable
 * starts the loop, and OnDisable restores the resting look and stops all coroutines.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Storm atmosphere: random lightning flashes that briefly light the ocean and scene.
/// </summary>
public class StormLightning : MonoBehaviour
{
    [Header("Timing (seconds)")]
    [Min(2f)] public float minInterval = 7f;
    [Min(3f)] public float maxInterval = 15f;

    [Header("Flash Appearance")]
    public Light directionalLight;
    public Color flashLightColor = new Color(0.75f, 0.86f, 1f);
    [Min(0.2f)] public float peakLightIntensity = 2.4f;
    public Color flashSkyColor = new Color(0.14f, 0.19f, 0.28f, 1f);
    /// <summary>
    /// Amount taken off the ocean darkness value at full flash, never taking it below zero.
    /// </summary>
    [Range(0f, 1f)] public float oceanFlashDarknessReduction = 0.65f;

    [Header("Thunder Audio (Optional)")]
    public AudioSource thunderSource;
    public AudioClip[] thunderClips;
    [Range(0f, 1f)] public float thunderVolume = 0.85f;
    /// <summary>
    /// Thunder comes this many seconds after the last pulse, drawn between x and y.
    /// </summary>
    public Vector2 thunderDelayRange = new Vector2(0.4f, 1.4f);

    private Camera[] sceneCameras;

    private Color baseLightColor;
    private float baseLightIntensity;
    private bool baseLightEnabled;
    private Color baseFogColor;
    private Color[] baseCameraColors;
    private float baseOceanDarkness;
    private bool hasCapturedBase;

    private static readonly int DarknessId = Shader.PropertyToID("_OceanSceneDarkness");
    private float flashStrength;

    /// <summary>0..1 flash strength for atmosphere effects.</summary>
    public float FlashStrength => flashStrength;

    void Start()
    {
        // Without an assigned light, the first directional light found is used, inactive ones
        // included; with sorting off, which one comes first is not defined.
        if (directionalLight == null)
        {
            foreach (Light light in FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (light.type == LightType.Directional)
                {
                    directionalLight = light;
                    break;
                }
            }
        }

        sceneCameras = FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        CaptureBaseState();
    }

    // Started on every enable, so the strikes resume after the object or the component is
    // switched back on; OnDisable stops them.
    void OnEnable()
    {
        StartCoroutine(LightningLoop());
    }

    private void CaptureBaseState()
    {
        if (directionalLight != null)
        {
            baseLightColor = directionalLight.color;
            baseLightIntensity = directionalLight.intensity;
            baseLightEnabled = directionalLight.enabled;
        }

        baseFogColor = RenderSettings.fogColor;
        // The array matches sceneCameras index for index, so ApplyFocus-style lookups in
        // ApplyFlash can use the same i.
        baseCameraColors = new Color[sceneCameras.Length];
        for (int i = 0; i < sceneCameras.Length; i++)
        {
            if (sceneCameras[i] != null) baseCameraColors[i] = sceneCameras[i].backgroundColor;
        }
        baseOceanDarkness = Shader.GetGlobalFloat(DarknessId);
        hasCapturedBase = true;
    }

    private IEnumerator LightningLoop()
    {
        while (true)
        {
            // Max keeps the range valid when maxInterval is below minInterval.
            float wait = Random.Range(minInterval, Mathf.Max(minInterval, maxInterval));
            yield return new WaitForSeconds(wait);
            // Captured here rather than once, so the strike fades back to the scene as it is now.
            CaptureBaseState();

            // Two pulses 65 percent of the time, otherwise three. The first pulse is at full
            // strength and later ones at 0.5..0.9.
            int pulses = Random.value < 0.65f ? 2 : 3;
            for (int p = 0; p < pulses; p++)
            {
                float peak = p == 0 ? 1f : Random.Range(0.5f, 0.9f);
                ApplyFlash(peak);
                yield return new WaitForSeconds(Random.Range(0.04f, 0.09f));

                // The last pulse fades slower. Squaring t makes the drop quick: halfway through, a
                // peak of 1 is already down to 0.25.
                float fadeDur = p == pulses - 1 ? Random.Range(0.22f, 0.38f) : Random.Range(0.05f, 0.11f);
                float elapsed = 0f;
                while (elapsed < fadeDur)
                {
                    elapsed += Time.deltaTime;
                    float t = 1f - Mathf.Clamp01(elapsed / fadeDur);
                    ApplyFlash(peak * t * t);
                    yield return null;
                }
                // The fade loop can end with a small leftover strength, so zero is set explicitly.
                ApplyFlash(0f);

                if (p < pulses - 1)
                    yield return new WaitForSeconds(Random.Range(0.04f, 0.12f));
            }

            // Thunder runs as its own coroutine, so its delay does not push back the next strike's
            // wait.
            if (thunderSource != null && thunderClips != null && thunderClips.Length > 0)
                StartCoroutine(PlayDelayedThunder());
        }
    }

    private IEnumerator PlayDelayedThunder()
    {
        yield return new WaitForSeconds(Random.Range(thunderDelayRange.x, thunderDelayRange.y));
        AudioClip clip = thunderClips[Random.Range(0, thunderClips.Length)];
        if (clip != null)
            thunderSource.PlayOneShot(clip, thunderVolume);
    }

    private void ApplyFlash(float amount)
    {
        flashStrength = Mathf.Clamp01(amount);

        // Before the first capture only the strength is recorded, since there are no base values
        // to blend from yet.
        if (!hasCapturedBase)
            return;

        if (directionalLight != null)
        {
            // The light is forced on during a flash and returned to its captured enabled state at
            // zero.
            if (flashStrength > 0.001f)
            {
                directionalLight.enabled = true;
                directionalLight.color = Color.Lerp(baseLightColor, flashLightColor, flashStrength);
                directionalLight.intensity = Mathf.Lerp(baseLightIntensity, peakLightIntensity, flashStrength);
            }
            else
            {
                directionalLight.color = baseLightColor;
                directionalLight.intensity = baseLightIntensity;
                directionalLight.enabled = baseLightEnabled;
            }
        }

        RenderSettings.fogColor = Color.Lerp(baseFogColor, flashSkyColor, flashStrength);

        if (sceneCameras != null)
        {
            for (int i = 0; i < sceneCameras.Length; i++)
            {
                // Only solid-colour cameras are tinted; cameras using a skybox or other clear mode
                // keep their background.
                if (sceneCameras[i] != null && sceneCameras[i].clearFlags == CameraClearFlags.SolidColor)
                    sceneCameras[i].backgroundColor = Color.Lerp(baseCameraColors[i], flashSkyColor, flashStrength);
            }
        }

        Shader.SetGlobalFloat(DarknessId,
            Mathf.Lerp(baseOceanDarkness, Mathf.Max(0f, baseOceanDarkness - oceanFlashDarknessReduction), flashStrength));
    }

    private void OnDisable()
    {
        // Restores the resting look if the object is switched off mid-flash; otherwise the scene
        // would stay lit.
        if (hasCapturedBase && flashStrength > 0f)
            ApplyFlash(0f);
        StopAllCoroutines();
    }
}
