/*
 * Runs the hearth's fire cycle. Logs with the accepted tag are taken from the player's hands up to
 * maxLogs, and holding interact empty-handed at full load lights the fire, which ramps up and
 * flickers until burnDuration runs out and then chars the logs. ProcessHoldIgnite adds hold time
 * across calls and ResetHoldIgnite clears it, so the hold must be reported every frame and reset
 * on release. Update drives burning from IsBurning. ExtinguishToCharred leaves LoadedLogs as it
 * is, so no more wood is accepted while another hold can relight the fire.
 */
using UnityEngine;

public sealed class HearthFurnace : MonoBehaviour
{
    [Header("Поленья в печи (до 3 штук)")]
    [InspectorName("Слоты полен внутри печи")]
    [Tooltip("Заранее расставленные поленья/группы полен (включаются по очереди 1..3).")]
    public GameObject[] placedLogSlots;
    [InspectorName("Тег полена в руках")]
    public string acceptedTag = "Firewood";
    [InspectorName("Максимум полен")]
    [Min(1)]
    public int maxLogs = 3;

    [Header("Розжиг и плавное разгорание")]
    [InspectorName("Время зажатия E для розжига (сек)")]
    [Min(0.1f)]
    public float igniteHoldSeconds = 1.4f;
    [InspectorName("Плавное разгорание огня (сек)")]
    [Min(0.1f)]
    public float fireRampUpSeconds = 2f;
    [InspectorName("Время горения (сек)")]
    [Min(1f)]
    public float burnDuration = 180f;

    [Header("Эффект огня и материалы")]
    [InspectorName("Объект огня (HearthFire)")]
    public GameObject fireVisual;
    [InspectorName("Свет очага")]
    public Light fireLight;
    [InspectorName("Базовая яркость света")]
    public float baseIntensity = 4f;
    [InspectorName("Материал сгоревших полен")]
    public Material charredWoodMaterial;

    [Header("Звуки (необязательно)")]
    [InspectorName("Звук укладки полена")]
    public AudioClip addWoodClip;
    [InspectorName("Звук розжига")]
    public AudioClip igniteClip;
    [InspectorName("Звук горения (AudioSource)")]
    public AudioSource loopFireAudio;

    private float holdTimer;
    private float burnTimer;
    /// <summary>
    /// Captured in Start from the fire object's authored scale; the ramp scales from it.
    /// </summary>
    private Vector3 fireBaseScale = Vector3.one;
    private float rampProgress;
    /// <summary>
    /// Collected with inactive children included, because the fire object is deactivated right
    /// after.
    /// </summary>
    private ParticleSystem[] fireParticles;

    public int LoadedLogs { get; private set; }
    public bool IsBurning { get; private set; }

    /// <summary>
    /// Example: 0.7 s held with a 1.4 s requirement gives 0.5.
    /// </summary>
    public float HoldProgress => Mathf.Clamp01(holdTimer / Mathf.Max(0.1f, igniteHoldSeconds));

    void Start()
    {
        LoadedLogs = 0;
        IsBurning = false;
        rampProgress = 0f;
        if (placedLogSlots != null)
        {
            for (int i = 0; i < placedLogSlots.Length; i++)
            {
                if (placedLogSlots[i] != null) placedLogSlots[i].SetActive(false);
            }
        }
        if (fireVisual != null)
        {
            fireBaseScale = fireVisual.transform.localScale;
            fireParticles = fireVisual.GetComponentsInChildren<ParticleSystem>(true);
            fireVisual.SetActive(false);
        }
        if (fireLight != null)
        {
            fireLight.intensity = 0f;
            fireLight.enabled = false;
        }
    }

    void Update()
    {
        if (!IsBurning)
        {
            return;
        }

        if (rampProgress < 1f)
        {
            rampProgress = Mathf.Clamp01(rampProgress + Time.deltaTime / Mathf.Max(0.1f, fireRampUpSeconds));
            if (fireVisual != null)
            {
                // Grows from 15% to full size, matching the 0.15 scale set in StartFire.
                float easedScale = Mathf.SmoothStep(0.15f, 1f, rampProgress);
                fireVisual.transform.localScale = fireBaseScale * easedScale;
            }
        }

        if (fireLight != null && fireLight.enabled)
        {
            float flicker = 0.88f + Mathf.PerlinNoise(Time.time * 5.5f, 0.3f) * 0.24f;
            // Multiplying by the eased ramp makes the light rise with the fire. Example: noise 0.5
            // gives flicker 1.0, so full ramp yields baseIntensity.
            fireLight.intensity = baseIntensity * Mathf.SmoothStep(0f, 1f, rampProgress) * flicker;
        }

        burnTimer -= Time.deltaTime;
        if (burnTimer <= 0f)
        {
            ExtinguishToCharred();
        }
    }

    /// <summary>
    /// Refuses while burning, at full load, with empty hands or with an item of another tag.
    /// </summary>
    public void TryAddHeldFirewood(KeeperInteraction actor)
    {
        if (IsBurning)
        {
            return;
        }

        if (LoadedLogs >= maxLogs)
        {
            return;
        }

        if (actor == null || actor.HeldItem == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(acceptedTag) && actor.HeldItem.itemTag != acceptedTag)
        {
            return;
        }

        // The slot index is the count before the increment, so the first log shows slot 0.
        actor.ConsumeHeldItem();
        if (placedLogSlots != null && LoadedLogs < placedLogSlots.Length && placedLogSlots[LoadedLogs] != null)
        {
            placedLogSlots[LoadedLogs].SetActive(true);
        }
        LoadedLogs += 1;

        if (addWoodClip != null)
        {
            actor.PlayClip(addWoodClip, 0.85f);
        }
    }

    public void ProcessHoldIgnite(KeeperInteraction actor, float deltaTime)
    {
        if (IsBurning)
        {
            return;
        }

        if (LoadedLogs < maxLogs)
        {
            return;
        }

        // Requires empty hands; a null actor passes this check.
        if (actor != null && actor.HeldItem != null)
        {
            return;
        }

        holdTimer += deltaTime;
        // Reaching the threshold resets the timer and lights the fire. Example: at 60 fps, 1.4 s
        // takes about 84 frames.
        if (holdTimer >= igniteHoldSeconds)
        {
            holdTimer = 0f;
            StartFire(actor);
        }
    }

    public void ResetHoldIgnite()
    {
        holdTimer = 0f;
    }

    /// <summary>
    /// Uses the same conditions as the guards in ProcessHoldIgnite.
    /// </summary>
    public bool CanHoldIgnite(KeeperInteraction actor)
    {
        if (IsBurning) return false;
        if (LoadedLogs < maxLogs) return false;
        if (actor != null && actor.HeldItem != null) return false;
        return true;
    }

    /// <summary>
    /// Checks run in priority order: burning, ready to ignite, holding accepted wood, then the
    /// plain wood count.
    /// </summary>
    public string GetPromptLabel(KeeperInteraction actor)
    {
        if (IsBurning)
        {
            return "Печь (горит)";
        }
        if (CanHoldIgnite(actor))
        {
            return "Печь — зажмите [E], чтобы разжечь";
        }
        if (actor != null && actor.HeldItem != null)
        {
            if (string.IsNullOrEmpty(acceptedTag) || actor.HeldItem.itemTag == acceptedTag)
            {
                return $"Печь — положить полено [E] ({LoadedLogs}/{maxLogs})";
            }
        }
        return $"Печь — нужны дрова ({LoadedLogs}/{maxLogs})";
    }

    /// <summary>
    /// Unlike HoldProgress, this has no 0.1 floor and returns 0 for a non-positive hold time.
    /// </summary>
    public float IgniteProgress
    {
        get
        {
            if (igniteHoldSeconds <= 0f) return 0f;
            return Mathf.Clamp01(holdTimer / igniteHoldSeconds);
        }
    }

    private void StartFire(KeeperInteraction actor)
    {
        IsBurning = true;
        burnTimer = burnDuration;
        rampProgress = 0f;

        if (fireVisual != null)
        {
            fireVisual.transform.localScale = fireBaseScale * 0.15f;
            fireVisual.SetActive(true);
            if (fireParticles != null)
            {
                for (int i = 0; i < fireParticles.Length; i++)
                {
                    if (fireParticles[i] != null) fireParticles[i].Play();
                }
            }
        }

        if (fireLight != null)
        {
            fireLight.intensity = 0f;
            fireLight.enabled = true;
        }

        // The loop audio starts only if it is not already playing.
        if (loopFireAudio != null && !loopFireAudio.isPlaying)
        {
            loopFireAudio.Play();
        }

        if (actor != null && igniteClip != null)
        {
            actor.PlayClip(igniteClip, 0.85f);
        }
    }

    private void ExtinguishToCharred()
    {
        IsBurning = false;
        rampProgress = 0f;

        if (fireVisual != null)
        {
            fireVisual.SetActive(false);
        }
        if (fireLight != null)
        {
            fireLight.intensity = 0f;
            fireLight.enabled = false;
        }
        if (loopFireAudio != null && loopFireAudio.isPlaying)
        {
            loopFireAudio.Stop();
        }

        // Every material slot of each active renderer under a slot becomes the charred material.
        // Slots never filled stay inactive and are skipped.
        if (charredWoodMaterial != null && placedLogSlots != null)
        {
            for (int i = 0; i < placedLogSlots.Length; i++)
            {
                if (placedLogSlots[i] == null) continue;
                Renderer[] renderers = placedLogSlots[i].GetComponentsInChildren<Renderer>();
                for (int r = 0; r < renderers.Length; r++)
                {
                    Material[] mats = renderers[r].sharedMaterials;
                    for (int m = 0; m < mats.Length; m++)
                    {
                        mats[m] = charredWoodMaterial;
                    }
                    renderers[r].sharedMaterials = mats;
                }
            }
        }

    }
}
