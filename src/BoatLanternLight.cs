/*
 * Drives a point light as the boat's lantern and picks its range and brightness from the current
 * game difficulty. Each frame it also publishes the light's position, colour and water-lighting
 * parameters as global shader values. ExecuteAlways makes it run in the editor as well, where
 * flicker is off and the light stays steady. Disabling the component writes a zero parameters
 * vector.
 */
using UnityEngine;

[ExecuteAlways]
public class BoatLanternLight : MonoBehaviour
{
    /// <summary>
    /// Property IDs are resolved once and reused, so no string lookup happens each frame.
    /// </summary>
    private static readonly int PositionId = Shader.PropertyToID("_OceanBoatLampPosition");
    private static readonly int ColorId = Shader.PropertyToID("_OceanBoatLampColor");
    private static readonly int ParamsId = Shader.PropertyToID("_OceanBoatLampParams");

    [Header("Lantern Light")]
    public Light pointLight;
    
    public Color warmColor = new Color(1f, 0.72f, 0.36f);
    
    [Range(0f, 0.25f)]
    public float flickerAmount = 0.06f;
    
    [Min(0.5f)]
    public float flickerSpeed = 4.5f;

    [Header("Easy (Bright around boat)")]
    public float easyRange = 19f;
    public float easyIntensity = 36f;
    public float easyWaterRange = 18f;
    public float easyWaterBrightness = 1.45f;

    [Header("Medium (Same as Easy)")]
    public float mediumRange = 19f;
    public float mediumIntensity = 36f;
    public float mediumWaterRange = 18f;
    public float mediumWaterBrightness = 1.45f;

    [Header("Hard (Moderate glow around hull)")]
    public float hardRange = 13f;
    public float hardIntensity = 22f;
    public float hardWaterRange = 12f;
    public float hardWaterBrightness = 1.05f;

    private void OnEnable()
    {
        // Falls back to a Light on this object, then to one on its children; with none found,
        // ApplyLighting returns without doing anything.
        if (pointLight == null) pointLight = GetComponent<Light>();
        if (pointLight == null) pointLight = GetComponentInChildren<Light>();
        ApplyLighting();
    }

    private void LateUpdate()
    {
        ApplyLighting();
    }

    private void ApplyLighting()
    {
        if (pointLight == null) return;

        // With no GameManager instance the Medium values are used; the default branch also covers
        // any difficulty not listed.
        GameDifficulty difficulty = GameManager.Instance != null ? GameManager.Instance.Difficulty : GameDifficulty.Medium;
        float targetRange, targetIntensity, targetWaterRange, targetWaterBrightness;

        switch (difficulty)
        {
            case GameDifficulty.Easy:
                targetRange = easyRange;
                targetIntensity = easyIntensity;
                targetWaterRange = easyWaterRange;
                targetWaterBrightness = easyWaterBrightness;
                break;
            case GameDifficulty.Hard:
                targetRange = hardRange;
                targetIntensity = hardIntensity;
                targetWaterRange = hardWaterRange;
                targetWaterBrightness = hardWaterBrightness;
                break;
            default:
                targetRange = mediumRange;
                targetIntensity = mediumIntensity;
                targetWaterRange = mediumWaterRange;
                targetWaterBrightness = mediumWaterBrightness;
                break;
        }

        float flickerScale = 1f;
        if (Application.isPlaying && flickerAmount > 0f)
        {
            // Perlin noise is sampled along a row that scrolls with time at a fixed second
            // coordinate, then centred near zero. For example, with flickerAmount 0.06 and noise
            // 0.25, the scale is 1 + 0.25*2*0.06 = 1.03.
            float noise = Mathf.PerlinNoise(Time.time * flickerSpeed, 13.7f) - 0.5f;
            flickerScale = 1f + noise * 2f * flickerAmount;
        }

        // Type, colour and range are overwritten every frame, so edits made directly on the Light
        // do not last.
        pointLight.type = LightType.Point;
        pointLight.color = warmColor;
        pointLight.range = targetRange;
        pointLight.intensity = targetIntensity * flickerScale;

        // Water-lighting parameters are published only while the light is enabled and has positive
        // intensity; otherwise a zero vector is sent.
        bool isLightActive = pointLight.isActiveAndEnabled && pointLight.intensity > 0f;

        Shader.SetGlobalVector(PositionId, pointLight.transform.position);
        // The colour is sent converted to linear space. In the parameters vector, x is the water
        // range and y is the water brightness with the same flicker applied; z and w are 0.
        Shader.SetGlobalColor(ColorId, warmColor.linear);
        Shader.SetGlobalVector(ParamsId, isLightActive
            ? new Vector4(targetWaterRange, targetWaterBrightness * flickerScale, 0f, 0f)
            : Vector4.zero);
    }

    private void OnDisable()
    {
        Shader.SetGlobalVector(ParamsId, Vector4.zero);
    }
}
