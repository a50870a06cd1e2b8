/*
 * Builds an enemy out of primitives that grows up out of the water and counts down to a shot.
 * During the last part of the countdown its spore sacs flicker, and it then launches an ink shell
 * at the spot where the boat is at that moment. The shell flies a fixed-time arc and, on landing,
 * adds ink-veil seconds through the boat's exposure component if the boat is within the splash
 * radius. The mortar loses HP only while the lighthouse beam lights a point above it strongly
 * enough and the beam's spot angle is narrow enough. At zero HP it raises OnDestroyed and then
 * shrinks away.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Абиссальный миномёт: поднимается из воды, после накачки бросает чернильный снаряд по дуге в позицию лодки,
/// и попадание замутняет свет лодки. Имеет HP и сгорает под достаточно узким лучом маяка.
/// </summary>
public class AbyssalMortar : MonoBehaviour
{
    [Header("Artillery")]
    [Min(2f)] public float fireInterval = 6.2f;
    /// <summary>
    /// The spore sacs flicker while the remaining countdown is at or below this value.
    /// </summary>
    [Min(0.5f)] public float windupDuration = 1.3f;
    /// <summary>
    /// Passed to the shell, which raises it to at least 0.4 s.
    /// </summary>
    [Min(0.5f)] public float projectileFlightTime = 2.8f;
    /// <summary>
    /// Extra height at mid-flight, because the shell's arc is sin(t·π) times this value.
    /// </summary>
    [Min(4f)] public float projectileArcHeight = 26f;
    /// <summary>
    /// Checked horizontally at landing, against the boat's position at that moment.
    /// </summary>
    [Min(3f)] public float splashRadius = 10.5f;
    [Min(1f)] public float inkVeilSecondsPerHit = 5.5f;

    [Header("Lighthouse Burn")]
    [Min(10f)] public float maxHp = 100f;
    /// <summary>
    /// Scaled by the clamped exposure value. For example, exposure 1.0 with the default 100 HP
    /// burns the mortar out in about 2.3 s.
    /// </summary>
    [Min(5f)] public float burnDamagePerSecond = 44f;
    /// <summary>Сжигается только если луч достаточно узок.</summary>
    [Range(10f, 35f)] public float maxBurnSpotAngle = 21f;
    /// <summary>Небольшой запас по конусу луча вокруг миномёта.</summary>
    [Min(0f)] public float extraBeamAngle = 3.5f;

    [Header("Visuals")]
    public Color baseColor = new Color(0.18f, 0.09f, 0.26f, 1f);
    public Color burnColor = new Color(1f, 0.72f, 0.32f, 1f);
    public Color sporeColor = new Color(0.72f, 0.25f, 0.88f, 1f);

    /// <summary>
    /// Raised once, on the frame HP reaches zero and before the shrink starts. It is not raised
    /// when the tentacles flag removes the mortar.
    /// </summary>
    public event System.Action OnDestroyed;

    /// <summary>
    /// Both IDs are written because URP shaders read _BaseColor, while the legacy Standard and
    /// Unlit/Color shaders read _Color.
    /// </summary>
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId = Shader.PropertyToID("_Color");

    private Transform boat;
    private BoatShadowExposure boatExposure;
    private Material bodyMat;
    private Material sporeMat;
    private float currentHp;
    private float fireTimer;
    private float hitFlash;
    /// <summary>
    /// Grows from 0 to 1 at 1.4 per second, so full height takes about 0.71 s. Firing waits for it
    /// to reach 1.
    /// </summary>
    private float emergeProgress;
    private bool isDying;
    private float deathTimer;
    /// <summary>
    /// Captured in Awake. Both the emerge stretch and the death shrink scale from it.
    /// </summary>
    private Vector3 baseScale;

    /// <summary>
    /// The mortar cannot fire until a boat transform is supplied here. The exposure component may
    /// be null, but then shells never apply ink.
    /// </summary>
    public void Initialize(Transform targetBoat, BoatShadowExposure exposure)
    {
        boat = targetBoat;
        boatExposure = exposure;
    }

    /// <summary>
    /// Scales the current field values, so repeated calls compound. For example, hpMul 1.5 gives
    /// 150 HP, and fireRateMul 2 gives 3.1 s between shots. A multiplier below 0.25 is treated as
    /// 0.25, and the interval never drops below 1.5 s.
    /// </summary>
    public void ApplyConfig(float hpMul, float fireRateMul)
    {
        maxHp = Mathf.Max(10f, maxHp * hpMul);
        currentHp = maxHp;
        fireInterval = Mathf.Max(1.5f, fireInterval / Mathf.Max(0.25f, fireRateMul));
    }

    private void Awake()
    {
        currentHp = maxHp;
        baseScale = transform.localScale;
        // The first shot gets a random delay of 2.5–4 s, so mortars spawned together are
        // staggered. This countdown only runs once emergence has finished.
        fireTimer = Random.Range(2.5f, 4f);
        BuildVisuals();
    }

    private void BuildVisuals()
    {
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null)
        {
            shader = Shader.Find("Standard");
        }

        bodyMat = new Material(shader) { name = "AbyssalMortarBodyMat" };
        SetMatColor(bodyMat, baseColor);

        Shader unlitShader = Shader.Find("Universal Render Pipeline/Unlit");
        if (unlitShader == null)
        {
            unlitShader = Shader.Find("Unlit/Color");
        }

        sporeMat = new Material(unlitShader) { name = "AbyssalMortarSporeMat" };
        SetMatColor(sporeMat, sporeColor);

        GameObject basePart = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        basePart.name = "MortarBase";
        basePart.transform.SetParent(transform, false);
        basePart.transform.localPosition = new Vector3(0f, 1.4f, 0f);
        basePart.transform.localScale = new Vector3(3.4f, 1.8f, 3.4f);
        // The primitive colliders are removed, so the burn check is purely geometric, based on a
        // point above the mortar.
        Destroy(basePart.GetComponent<Collider>());
        basePart.GetComponent<Renderer>().sharedMaterial = bodyMat;

        GameObject dome = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        dome.name = "MortarDome";
        dome.transform.SetParent(transform, false);
        dome.transform.localPosition = new Vector3(0f, 3f, 0f);
        dome.transform.localScale = new Vector3(2.8f, 2.2f, 2.8f);
        Destroy(dome.GetComponent<Collider>());
        dome.GetComponent<Renderer>().sharedMaterial = bodyMat;

        // Places three sacs 120° apart on a 0.85 radius ring near the top of the dome.
        for (int i = 0; i < 3; i++)
        {
            float angle = (i / 3f) * Mathf.PI * 2f;
            GameObject spore = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            spore.name = $"SporeSac_{i}";
            spore.transform.SetParent(transform, false);
            spore.transform.localPosition = new Vector3(Mathf.Cos(angle) * 0.85f, 4.1f, Mathf.Sin(angle) * 0.85f);
            spore.transform.localScale = Vector3.one * 0.72f;
            Destroy(spore.GetComponent<Collider>());
            Renderer sporeRenderer = spore.GetComponent<Renderer>();
            sporeRenderer.sharedMaterial = sporeMat;
            sporeRenderer.shadowCastingMode = ShadowCastingMode.Off;
        }
    }

    private void Update()
    {
        // When the game manager reports tentacles disabled, the mortar removes itself at once
        // without raising OnDestroyed.
        if (GameManager.Instance != null && !GameManager.Instance.TentaclesEnabled)
        {
            Destroy(gameObject);
            return;
        }

        if (isDying)
        {
            // The death shrink runs at 2.5 per second, so the object is destroyed about 0.4 s
            // after HP ran out.
            deathTimer += Time.deltaTime * 2.5f;
            float shrink = Mathf.Clamp01(1f - deathTimer);
            transform.localScale = baseScale * shrink;
            if (deathTimer >= 1f)
            {
                Destroy(gameObject);
            }

            return;
        }

        emergeProgress = Mathf.MoveTowards(emergeProgress, 1f, Time.deltaTime * 1.4f);
        transform.localScale = new Vector3(baseScale.x, baseScale.y * emergeProgress, baseScale.z);

        // Освещённость точки над миномётом лучом маяка.
        Vector3 aimPoint = transform.position + Vector3.up * 2.8f;
        float exposure = OceanLighthouseLight.GetIlluminationStrength(aimPoint, extraBeamAngle);
        // Both conditions must hold: illumination of at least 0.6 and a spot angle no wider than
        // maxBurnSpotAngle. A wide beam never burns, however bright it is.
        if (exposure >= 0.6f && OceanLighthouseLight.CurrentSpotAngle <= maxBurnSpotAngle)
        {
            // Exposure is capped at 2, so damage is at most double the base rate.
            currentHp -= burnDamagePerSecond * Mathf.Clamp(exposure, 0.45f, 2f) * Time.deltaTime;
            hitFlash = Mathf.MoveTowards(hitFlash, 1f, Time.deltaTime * 4f);
            if (currentHp <= 0f)
            {
                isDying = true;
                OnDestroyed?.Invoke();
                return;
            }
        }
        else
        {
            hitFlash = Mathf.MoveTowards(hitFlash, 0f, Time.deltaTime * 2.2f);
        }

        // Permanent scorch tint grows with damage taken. At 50 HP the ratio is 0.5, giving a 0.325
        // blend toward burnColor, unless the hit flash is higher.
        float burntRatio = 1f - Mathf.Clamp01(currentHp / maxHp);
        SetMatColor(bodyMat, Color.Lerp(baseColor, burnColor, Mathf.Max(hitFlash, burntRatio * 0.65f)));

        // The countdown is frozen until the mortar has fully emerged, has a boat, and the boat has
        // not been consumed. The same applies after victory.
        if (emergeProgress < 1f || boat == null || (boatExposure != null && boatExposure.IsConsumed))
        {
            return;
        }

        if (GameManager.Instance != null && GameManager.Instance.IsVictory)
        {
            return;
        }

        fireTimer -= Time.deltaTime;
        if (fireTimer <= windupDuration)
        {
            float flicker = 0.5f + 0.5f * Mathf.Sin(Time.time * 16f);
            SetMatColor(sporeMat, Color.Lerp(sporeColor, Color.white, flicker * 0.6f));
        }
        else
        {
            SetMatColor(sporeMat, sporeColor);
        }

        // Because the timer resets to fireInterval, the next flicker starts fireInterval −
        // windupDuration seconds later. With the defaults that is 4.9 s.
        if (fireTimer <= 0f)
        {
            FireProjectile();
            fireTimer = fireInterval;
        }
    }

    private void FireProjectile()
    {
        if (boat == null)
        {
            return;
        }

        GameObject shellGo = new GameObject("AbyssalInkShell");
        // The target is a snapshot of the boat's position. The shell does not follow the boat
        // after launch.
        Vector3 launchPos = transform.position + Vector3.up * 4.4f;
        shellGo.transform.position = launchPos;
        AbyssalInkShell shell = shellGo.AddComponent<AbyssalInkShell>();
        shell.Launch(launchPos, boat.position, boat, boatExposure, projectileFlightTime, projectileArcHeight, splashRadius, inkVeilSecondsPerHit);
    }

    /// <summary>
    /// A null material is ignored, and each colour property is written only if the shader has it.
    /// </summary>
    private static void SetMatColor(Material mat, Color color)
    {
        if (mat == null)
        {
            return;
        }

        if (mat.HasProperty(BaseColorId))
        {
            mat.SetColor(BaseColorId, color);
        }
        if (mat.HasProperty(ColorId))
        {
            mat.SetColor(ColorId, color);
        }
    }

    /// <summary>
    /// Both materials were created in BuildVisuals and are owned by this component, so they are
    /// destroyed with it.
    /// </summary>
    private void OnDestroy()
    {
        if (bodyMat != null) Destroy(bodyMat);
        if (sporeMat != null) Destroy(sporeMat);
    }
}

/// <summary>Снаряд, летящий по дуге к намеченной точке. Не наносит урона напрямую: при падении рядом с лодкой
/// накладывает на неё чернильную пелену через BoatShadowExposure.</summary>
public class AbyssalInkShell : MonoBehaviour
{
    private Vector3 startPos;
    private Vector3 targetPos;
    private Transform boat;
    private BoatShadowExposure boatExposure;
    private float flightTime;
    private float arcHeight;
    private float splashRadius;
    private float inkSeconds;
    private float elapsed;
    private Material mat;

    /// <summary>
    /// The flight time is raised to at least 0.4 s, which keeps elapsed/flightTime finite.
    /// </summary>
    public void Launch(Vector3 start, Vector3 target, Transform targetBoat, BoatShadowExposure exposure, float duration, float arc, float radius, float veilSeconds)
    {
        startPos = start;
        targetPos = target;
        boat = targetBoat;
        boatExposure = exposure;
        flightTime = Mathf.Max(0.4f, duration);
        arcHeight = arc;
        splashRadius = radius;
        inkSeconds = veilSeconds;

        // Visual-only sphere with its collider removed. It gets a material only if an unlit shader
        // is found.
        GameObject core = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        core.transform.SetParent(transform, false);
        core.transform.localScale = Vector3.one * 1.15f;
        Destroy(core.GetComponent<Collider>());
        Shader shader = Shader.Find("Universal Render Pipeline/Unlit");
        if (shader == null)
        {
            shader = Shader.Find("Unlit/Color");
        }

        if (shader != null)
        {
            mat = new Material(shader) { name = "InkShellMat" };
            Color c = new Color(0.76f, 0.25f, 0.95f, 1f);
            if (mat.HasProperty("_BaseColor"))
            {
                mat.SetColor("_BaseColor", c);
            }
            if (mat.HasProperty("_Color"))
            {
                mat.SetColor("_Color", c);
            }

            core.GetComponent<Renderer>().sharedMaterial = mat;
        }
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        // t runs from 0 to 1 over flightTime. The sine term peaks at t = 0.5 at arcHeight above
        // the straight start-to-target line, and returns to zero on landing.
        float t = Mathf.Clamp01(elapsed / flightTime);
        Vector3 pos = Vector3.Lerp(startPos, targetPos, t);
        pos.y += Mathf.Sin(t * Mathf.PI) * arcHeight;
        transform.position = pos;

        if (t >= 1f)
        {
            if (boat != null && boatExposure != null)
            {
                // Ignores height and uses the boat's current position. With a 10.5 radius, a boat
                // 8 m from the landing point is hit, but one 11 m away is not.
                Vector3 delta = boat.position - targetPos;
                delta.y = 0f;
                if (delta.sqrMagnitude <= splashRadius * splashRadius)
                {
                    boatExposure.AddInkVeil(inkSeconds);
                }
            }

            // The shell is removed on landing whether or not it hit.
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (mat != null) Destroy(mat);
    }
}
