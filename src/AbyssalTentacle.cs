/*
 * Builds a segmented tentacle from primitives and runs it through a state machine, and spawns
 * tentacles and mortars around the boat. A tentacle goes from Emerging to Active, and may then
 * drop once through Submerging and HiddenAmbush before it emerges again. Banishing ends in
 * Destroy. In Active it creeps toward the boat, latches on within grabDistance, and loses HP while
 * the lighthouse beam is narrow and bright on it. It reports nearness and grabbing to
 * BoatShadowExposure each frame. The spawner adds each component after setting its position, so
 * Awake reads the spawn height; it then calls Initialize before ApplyConfig or SetDeathGripMode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Massive tentacle monster: coils from the fog, lunges toward the boat, and must be banished with focused lighthouse light.
/// Enters a hidden ambush cycle near defeat — submerges, hides, reappears around the boat.
/// Procedurally animated segments (dark violet body, orange impact glow).
/// </summary>
public class AbyssalTentacle : MonoBehaviour
{
    /// <summary>
    /// A tentacle starts in Emerging with emergeProgress at 0, becomes Active at full height, and
    /// leaves Active only by banishing or by its single ambush.
    /// </summary>
    private enum State
    {
        Active,
        Submerging,
        HiddenAmbush,
        Emerging,
        Banishing
    }

    [Header("Movement & Threat")]
    [Min(0f)] public float creepSpeed = 3.2f;
    [Min(3f)] public float grabDistance = 8.5f;
    /// <summary>
    /// Within this horizontal radius the tentacle calls RegisterNearbyTentacle every frame while
    /// Emerging or Active.
    /// </summary>
    [Min(1f)] public float threatRadius = 38f;

    [Header("HP & Ambush")]
    [Min(10f)] public float maxHp = 100f;
    [Min(5f)] public float burnDamagePerSecond = 45f;
    /// <summary>
    /// Burning needs the lighthouse's CurrentSpotAngle to be at most this value, so a wide beam
    /// does no damage however bright it is.
    /// </summary>
    [Range(10f, 35f)] public float maxBurnSpotAngle = 21f;
    /// <summary>
    /// Compared with absolute HP, not a fraction. If ApplyConfig raises maxHp to 200, the ambush
    /// still triggers at 30 HP.
    /// </summary>
    [Range(0f, 80f)] public float ambushHpThreshold = 30f;
    /// <summary>
    /// For both ranges, x is the lower and y the upper bound passed to Random.Range.
    /// </summary>
    public Vector2 ambushWaitRange = new Vector2(2.5f, 4f);
    public Vector2 ambushDistRange = new Vector2(8f, 12f);
    [Min(0f)] public float extraBeamAngle = 3.5f;

    [Header("Visuals")]
    [Range(4, 12)] public int segmentCount = 7;
    [Min(2f)] public float totalHeight = 12f;
    public Color baseColor = new Color(0.24f, 0.11f, 0.34f, 1f);
    public Color burnColor = new Color(1f, 0.72f, 0.32f, 1f);
    public Color eyeGlowColor = new Color(0.55f, 0.95f, 0.9f, 1f);

    private Transform boat;
    private BoatShadowExposure boatExposure;
    /// <summary>
    /// Awake does not shrink the scale, so the first Emerging frame sets the height from full down
    /// to baseScale.y times the tiny first step.
    /// </summary>
    private State state = State.Emerging;
    private Transform[] segments;
    private Renderer[] allRenderers;
    private Material bodyMat;
    private Material eyeMat;
    private float swayPhase;
    private float emergeProgress;
    private float currentHp;
    /// <summary>
    /// Set when the ambush starts, so each tentacle submerges at most once.
    /// </summary>
    private bool hasAmbushed;
    private bool isGrabbing;
    /// <summary>
    /// A death-grip tentacle skips the illumination check in UpdateActive, so it takes no damage
    /// and stays Active.
    /// </summary>
    private bool isDeathGrip;
    private Vector3 grabOffset;
    /// <summary>
    /// Reused: counts down the hidden wait in HiddenAmbush and counts up from 0 to 1 in Banishing.
    /// </summary>
    private float stateTimer;
    private float hitFlash;
    private Vector3 baseScale;
    /// <summary>
    /// Captured in Awake from the spawn position; grabbing and ambush repositioning keep the
    /// tentacle at this height.
    /// </summary>
    private float seaLevelY;

    /// <summary>
    /// SetMatColor writes both IDs, so the tint works with URP (_BaseColor) and built-in (_Color)
    /// shaders.
    /// </summary>
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId = Shader.PropertyToID("_Color");

    /// <summary>Fires when this tentacle dies under the lighthouse beam.</summary>
    public event Action OnBanished;

    /// <summary>
    /// Without a boat the tentacle neither moves nor faces anything, and it registers no threat.
    /// </summary>
    public void Initialize(Transform targetBoat, BoatShadowExposure exposure)
    {
        boat = targetBoat;
        boatExposure = exposure;
    }

    /// <summary>
    /// Multiplies the current values, so each call compounds. Example: hpMul 1.5 on 100 gives 150.
    /// currentHp is reset because Awake already filled it with the unscaled maxHp.
    /// </summary>
    public void ApplyConfig(float hpMul, float speedMul)
    {
        maxHp = Mathf.Max(10f, maxHp * hpMul);
        currentHp = maxHp;
        creepSpeed = Mathf.Max(0.2f, creepSpeed * speedMul);
    }

    /// <summary>
    /// Reads boat, so Initialize must come first; the offset keeps the current horizontal spacing
    /// to the boat.
    /// </summary>
    public void SetDeathGripMode()
    {
        isDeathGrip = true;
        isGrabbing = true;
        if (boat != null)
        {
            grabOffset = transform.position - boat.position;
            grabOffset.y = 0f;
        }
    }

    private void Awake()
    {
        // A random phase keeps several tentacles from swaying in step.
        swayPhase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
        baseScale = transform.localScale;
        seaLevelY = transform.position.y;
        currentHp = maxHp;
        BuildVisuals();
    }

    private void BuildVisuals()
    {
        // Falls back to the built-in Standard shader when the URP Lit shader is not found.
        Shader litShader = Shader.Find("Universal Render Pipeline/Lit");
        if (litShader == null) litShader = Shader.Find("Standard");

        bodyMat = new Material(litShader) { name = "AbyssalTentacleMat" };
        SetMatColor(bodyMat, baseColor);
        if (bodyMat.HasProperty("_EmissionColor"))
        {
            bodyMat.EnableKeyword("_EMISSION");
            bodyMat.SetColor("_EmissionColor", new Color(0.05f, 0.015f, 0.08f));
        }

        Shader unlitShader = Shader.Find("Universal Render Pipeline/Unlit");
        if (unlitShader == null) unlitShader = Shader.Find("Unlit/Color");
        eyeMat = new Material(unlitShader) { name = "AbyssalEyeMat" };
        SetMatColor(eyeMat, eyeGlowColor);

        // Each pivot is parented to the previous one, so rotating a lower segment carries every
        // segment above it.
        segments = new Transform[segmentCount];
        List<Renderer> renderList = new List<Renderer>();
        float segLength = totalHeight / segmentCount;
        Transform parent = transform;

        for (int i = 0; i < segmentCount; i++)
        {
            // t runs from 0 at the base to 1 at the tip. With 7 segments, i=3 gives t=0.5 and a
            // radius of about 0.685.
            float t = (float)i / (segmentCount - 1);
            float radius = Mathf.Lerp(1.15f, 0.22f, t);

            GameObject pivot = new GameObject($"SegPivot_{i}");
            pivot.transform.SetParent(parent, false);
            // Each later pivot sits one segment length above its parent pivot, at the top of the
            // previous segment.
            pivot.transform.localPosition = i == 0 ? Vector3.zero : new Vector3(0f, segLength, 0f);

            // The last segment is a sphere that caps the tip; the others are cylinders.
            GameObject mesh = GameObject.CreatePrimitive(i == segmentCount - 1 ? PrimitiveType.Sphere : PrimitiveType.Cylinder);
            mesh.name = $"SegMesh_{i}";
            mesh.transform.SetParent(pivot.transform, false);
            // Unity's cylinder primitive is 2 units tall, so a y scale of 0.58 gives about 1.16
            // segment lengths, and neighbouring segments overlap.
            mesh.transform.localPosition = new Vector3(0f, segLength * 0.5f, 0f);
            mesh.transform.localScale = i == segmentCount - 1
                ? new Vector3(radius * 1.4f, segLength * 0.9f, radius * 1.4f)
                : new Vector3(radius * 2f, segLength * 0.58f, radius * 2f);

            Collider col = mesh.GetComponent<Collider>();
            // Destroy is deferred to the end of the frame, so the primitive colliders are only
            // removed after this frame.
            if (col != null) Destroy(col);

            Renderer renderer = mesh.GetComponent<Renderer>();
            renderer.sharedMaterial = bodyMat;
            renderList.Add(renderer);

            // Eyes go on the third segment from the tip, which is index 4 with 7 segments.
            if (i == segmentCount - 3)
            {
                renderList.Add(CreateEyeNode(pivot.transform, new Vector3(radius * 0.85f, segLength * 0.45f, 0.15f), 0.24f));
                renderList.Add(CreateEyeNode(pivot.transform, new Vector3(-radius * 0.85f, segLength * 0.55f, -0.15f), 0.2f));
            }

            segments[i] = pivot.transform;
            parent = pivot.transform;
        }

        // Kept so the ambush can hide and show the body and eyes together.
        allRenderers = renderList.ToArray();
    }

    private Renderer CreateEyeNode(Transform parent, Vector3 localPos, float size)
    {
        GameObject node = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        node.name = "AbyssalNode";
        node.transform.SetParent(parent, false);
        node.transform.localPosition = localPos;
        node.transform.localScale = Vector3.one * size;
        Collider col = node.GetComponent<Collider>();
        if (col != null) Destroy(col);
        Renderer r = node.GetComponent<Renderer>();
        r.sharedMaterial = eyeMat;
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        return r;
    }

    private void SetRenderersVisible(bool visible)
    {
        if (allRenderers == null) return;
        for (int i = 0; i < allRenderers.Length; i++)
        {
            if (allRenderers[i] != null) allRenderers[i].enabled = visible;
        }
    }

    private void Update()
    {
        // Turning tentacles off in GameManager destroys every live tentacle on its next Update.
        if (GameManager.Instance != null && !GameManager.Instance.TentaclesEnabled)
        {
            Destroy(gameObject);
            return;
        }

        switch (state)
        {
            case State.Emerging:
                // At a rate of 1.6 per second, full emergence from 0 takes about 0.63 s.
                emergeProgress = Mathf.MoveTowards(emergeProgress, 1f, Time.deltaTime * 1.6f);
                transform.localScale = new Vector3(baseScale.x, baseScale.y * emergeProgress, baseScale.z);
                AnimateSway(3.2f, 12f);
                RegisterThreatIfNear();
                if (emergeProgress >= 1f) state = State.Active;
                break;

            case State.Active:
                UpdateActive();
                break;

            case State.Submerging:
                // Sinks at 2.8 per second, about 0.36 s from full height, with faster sway.
                emergeProgress = Mathf.MoveTowards(emergeProgress, 0f, Time.deltaTime * 2.8f);
                transform.localScale = new Vector3(baseScale.x, baseScale.y * emergeProgress, baseScale.z);
                AnimateSway(11f, 18f);
                if (emergeProgress <= 0f)
                {
                    // While hidden, only the timer runs: no movement, no burn and no threat
                    // registration.
                    SetRenderersVisible(false);
                    state = State.HiddenAmbush;
                    stateTimer = UnityEngine.Random.Range(ambushWaitRange.x, ambushWaitRange.y);
                }
                break;

            case State.HiddenAmbush:
                stateTimer -= Time.deltaTime;
                if (stateTimer <= 0f)
                {
                    RepositionNearBoatForAmbush();
                    SetRenderersVisible(true);
                    // Starting at 0.05 makes the tentacle visible at once after it reappears near
                    // the boat.
                    emergeProgress = 0.05f;
                    state = State.Emerging;
                }
                break;

            case State.Banishing:
                // The timer reaches 1 after about 0.38 s, shrinking the scale uniformly to zero
                // before Destroy.
                stateTimer += Time.deltaTime * 2.6f;
                float scaleMul = Mathf.Clamp01(1f - stateTimer);
                transform.localScale = new Vector3(baseScale.x * scaleMul, baseScale.y * scaleMul, baseScale.z * scaleMul);
                AnimateSway(10f, 18f);
                if (stateTimer >= 1f) Destroy(gameObject);
                break;
        }
    }

    private void UpdateActive()
    {
        // Death grip pins the tentacle to boat plus offset every frame, with no smoothing and no
        // damage.
        if (isDeathGrip)
        {
            if (boat != null)
            {
                Vector3 target = boat.position + grabOffset;
                target.y = seaLevelY;
                transform.position = target;
                FaceBoat(36f);
            }
            AnimateSway(4.5f, 14f, 22f);
            return;
        }

        // Samples the light at 45% of totalHeight above the root, in world units, ignoring the
        // current scale.
        float illum = OceanLighthouseLight.GetIlluminationStrength(transform.position + Vector3.up * (totalHeight * 0.45f), extraBeamAngle);
        bool inBurn = (illum >= 0.6f) && (OceanLighthouseLight.CurrentSpotAngle <= maxBurnSpotAngle);

        if (inBurn)
        {
            isGrabbing = false;
            // Because inBurn needs illum of at least 0.6, the factor lies between 0.6 and 2.
            // Example: illum 1 and a multiplier of 1 take 100 HP in about 2.2 s.
            float damage = burnDamagePerSecond * Mathf.Clamp(illum, 0.45f, 2f) * StormLighthouseBeam.CurrentBurnDamageMultiplier * Time.deltaTime;
            currentHp -= damage;
            hitFlash = Mathf.MoveTowards(hitFlash, 1f, Time.deltaTime * 4f);

            // Death is checked before the ambush, so a lethal frame banishes and never submerges.
            if (currentHp <= 0f)
            {
                currentHp = 0f;
                state = State.Banishing;
                stateTimer = 0f;
                OnBanished?.Invoke();
                return;
            }

            bool ambushEnabled = GameManager.Instance == null || GameManager.Instance.TentacleAmbushEnabled;
            // With the default threshold of 30 the tentacle submerges once at 30 HP or below. It
            // keeps that HP and burns again after it reemerges.
            if (ambushEnabled && !hasAmbushed && currentHp <= ambushHpThreshold)
            {
                hasAmbushed = true;
                state = State.Submerging;
                return;
            }
        }
        else
        {
            hitFlash = Mathf.MoveTowards(hitFlash, 0f, Time.deltaTime * 2.2f);

            if (boat != null)
            {
                // Flattened to the horizontal plane, so sea height differences do not affect the
                // grab range.
                Vector3 toBoat = boat.position - transform.position;
                toBoat.y = 0f;
                float dist = toBoat.magnitude;

                if (isGrabbing)
                {
                    Vector3 target = boat.position + grabOffset;
                    target.y = seaLevelY;
                    // Follows the moving boat with a smoothed Lerp at rate 6 rather than snapping
                    // to it.
                    transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 6f);
                    FaceBoat(28f);

                    if (boatExposure != null) boatExposure.RegisterGrabbingTentacle();
                }
                else if (dist <= grabDistance)
                {
                    isGrabbing = true;
                    grabOffset = transform.position - boat.position;
                    grabOffset.y = 0f;
                    // 16 is 4 squared: offsets under 4 units are pushed out to 5.5. A zero offset
                    // stays zero, because its normalized vector is zero.
                    if (grabOffset.sqrMagnitude < 16f) grabOffset = grabOffset.normalized * 5.5f;

                    if (boatExposure != null) boatExposure.RegisterGrabbingTentacle();
                }
                else
                {
                    // Reached only when dist exceeds grabDistance, so the division has a nonzero
                    // divisor.
                    Vector3 dir = toBoat / dist;
                    transform.position += dir * (creepSpeed * Time.deltaTime);
                    FaceBoat(6f);
                }
            }
        }

        RegisterThreatIfNear();

        // Example: 40 of 100 HP gives a burnRatio of 0.6 and a tint of 0.39, unless hitFlash is
        // higher.
        float burnRatio = 1f - Mathf.Clamp01(currentHp / maxHp);
        SetMatColor(bodyMat, Color.Lerp(baseColor, burnColor, Mathf.Max(hitFlash, burnRatio * 0.65f)));

        // Burning gives the fastest, widest sway; grabbing adds a forward lean on every segment
        // above the base.
        float swaySpeed = inBurn ? 9.5f : (isGrabbing ? 3.8f : 2.4f);
        float swayAmp = inBurn ? 16f : (isGrabbing ? 13f : 11f);
        float lean = isGrabbing ? 14f : 0f;
        AnimateSway(swaySpeed, swayAmp, lean);
    }

    private void FaceBoat(float leanAngle)
    {
        if (boat == null) return;

        Vector3 toBoat = boat.position - transform.position;
        toBoat.y = 0f;
        // Skips LookRotation when the boat is almost directly overhead, since a near-zero vector
        // has no usable direction.
        if (toBoat.sqrMagnitude > 0.01f)
        {
            Quaternion targetRot = Quaternion.LookRotation(toBoat.normalized, Vector3.up);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * 5f);
        }

        if (segments != null && segments.Length > 0 && segments[0] != null)
        {
            // AnimateSway leaves segment 0 alone whenever a lean above 0.1 is passed, so this base
            // lean is not overwritten.
            segments[0].localRotation = Quaternion.Slerp(segments[0].localRotation, Quaternion.Euler(leanAngle, 0f, 0f), Time.deltaTime * 4f);
        }
    }

    private void RegisterThreatIfNear()
    {
        if (boat == null || boatExposure == null) return;
        Vector3 diff = boat.position - transform.position;
        diff.y = 0f;
        if (diff.sqrMagnitude <= threatRadius * threatRadius)
        {
            boatExposure.RegisterNearbyTentacle();
        }
    }

    private void RepositionNearBoatForAmbush()
    {
        if (boat == null) return;

        // Picks a random point on a ring 8 to 12 units from the boat by default, with no coast or
        // collider check.
        float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
        float dist = UnityEngine.Random.Range(ambushDistRange.x, ambushDistRange.y);
        Vector3 newPos = boat.position + new Vector3(Mathf.Cos(angle) * dist, 0f, Mathf.Sin(angle) * dist);
        newPos.y = seaLevelY;
        transform.position = newPos;
    }

    private void AnimateSway(float speed, float ampDeg, float forwardLeanPerSeg = 0f)
    {
        if (segments == null) return;

        float time = Time.time * speed + swayPhase;
        // Starts at segment 1 when leaning, so FaceBoat owns the base segment's rotation.
        for (int i = (forwardLeanPerSeg > 0.1f) ? 1 : 0; i < segments.Length; i++)
        {
            if (segments[i] == null) continue;
            // Upper segments sway more. With 7 segments, influence runs from 0.45 at the base to
            // about 1.31 at the tip.
            float influence = 0.45f + (float)i / segments.Length;
            // The per-segment phase offset makes the wave travel up the body instead of bending it
            // as one piece.
            float pitchSway = Mathf.Sin(time - i * 0.55f) * ampDeg * influence + forwardLeanPerSeg * 0.45f;
            float rollSway = Mathf.Cos(time * 0.85f - i * 0.45f) * ampDeg * 0.7f * influence;
            segments[i].localRotation = Quaternion.Euler(pitchSway, 0f, rollSway);
        }
    }

    private static void SetMatColor(Material mat, Color color)
    {
        if (mat == null) return;
        if (mat.HasProperty(BaseColorId)) mat.SetColor(BaseColorId, color);
        if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, color);
    }

    private void OnDestroy()
    {
        // Both materials were created with new Material, so this component destroys them itself.
        if (bodyMat != null) Destroy(bodyMat);
        if (eyeMat != null) Destroy(eyeMat);
    }
}

/// <summary>
/// Periodically spawns tentacles and mortars around the boat, keeping them on open water away from the coast.
/// </summary>
public class AbyssalTentacleSpawner : MonoBehaviour
{
    [Header("Spawn Rules")]
    [Min(1f)] public int maxActiveTentacles = 4;
    [Min(1f)] public float initialDelay = 4f;
    [Min(2f)] public float minSpawnInterval = 4.5f;
    [Min(3f)] public float maxSpawnInterval = 8f;
    [Min(10f)] public float minDistanceFromBoat = 20f;
    [Min(15f)] public float maxDistanceFromBoat = 52f;
    
    public float seaLevelY = -0.5f;

    [Header("Mortar Artillery")]
    [Min(2f)] public float mortarInitialDelay = 7f;
    public Vector2 mortarSpawnInterval = new Vector2(10f, 16f);
    [Min(40f)] public float minMortarDist = 75f;
    [Min(60f)] public float maxMortarDist = 140f;

    private readonly List<AbyssalTentacle> activeTentacles = new List<AbyssalTentacle>();
    private readonly List<AbyssalMortar> activeMortars = new List<AbyssalMortar>();
    private Transform boat;
    private BoatShadowExposure boatExposure;
    private float nextSpawnTime;
    private float nextMortarTime;
    /// <summary>
    /// The sentinel means no coast limit applies when the CoastlineTerrain object is not found.
    /// </summary>
    private float minWaterX = -9999f;

    /// <summary>
    /// Incremented by both banished tentacles and destroyed mortars; death-grip tentacles have no
    /// handler.
    /// </summary>
    public int BanishedCount { get; private set; }

    private void Start()
    {
        // If no BoatMovement exists, boat stays null and Update returns on every frame.
        BoatMovement bm = FindFirstObjectByType<BoatMovement>();
        if (bm != null)
        {
            boat = bm.transform;
            boatExposure = bm.GetComponent<BoatShadowExposure>();
            if (boatExposure == null) boatExposure = bm.gameObject.AddComponent<BoatShadowExposure>();
        }

        GameObject terrain = GameObject.Find("CoastlineTerrain");
        // Spawn points must lie more than 175 units east of the terrain's origin.
        if (terrain != null) minWaterX = terrain.transform.position.x + 175f;

        nextSpawnTime = Time.time + initialDelay;
        nextMortarTime = Time.time + mortarInitialDelay;
    }

    private void Update()
    {
        if (boat == null) return;
        // Spawning stops once the boat is consumed.
        if (boatExposure != null && boatExposure.IsConsumed) return;

        GameManager gm = GameManager.Instance;
        bool tentaclesEnabled = gm == null || gm.TentaclesEnabled;
        bool mortarsEnabled = gm == null || gm.MortarsEnabled;

        if (!tentaclesEnabled)
        {
            for (int i = activeTentacles.Count - 1; i >= 0; i--)
            {
                if (activeTentacles[i] != null) Destroy(activeTentacles[i].gameObject);
            }
            activeTentacles.Clear();
        }

        if (!mortarsEnabled)
        {
            for (int i = activeMortars.Count - 1; i >= 0; i--)
            {
                if (activeMortars[i] != null) Destroy(activeMortars[i].gameObject);
            }
            activeMortars.Clear();
        }

        int maxTentacles = tentaclesEnabled ? (gm != null ? gm.MaxActiveTentacles : maxActiveTentacles) : 0;
        Vector2 tentacleInterval = gm != null ? gm.TentacleSpawnInterval : new Vector2(minSpawnInterval, maxSpawnInterval);

        // Destroyed Unity objects compare equal to null, so these loops drop tentacles and mortars
        // that have died or been destroyed.
        for (int i = activeTentacles.Count - 1; i >= 0; i--)
        {
            if (activeTentacles[i] == null) activeTentacles.RemoveAt(i);
        }
        for (int i = activeMortars.Count - 1; i >= 0; i--)
        {
            if (activeMortars[i] == null) activeMortars.RemoveAt(i);
        }

        if (activeTentacles.Count < maxTentacles && Time.time >= nextSpawnTime)
        {
            SpawnTentacle();
            // The Max keeps the range valid when GameManager supplies an interval whose y is below
            // x.
            nextSpawnTime = Time.time + UnityEngine.Random.Range(tentacleInterval.x, Mathf.Max(tentacleInterval.x, tentacleInterval.y));
        }

        int maxMortars = mortarsEnabled ? (gm != null ? gm.MaxActiveMortars : 1) : 0;
        // A multiplier of 2 turns the default 10 to 16 s into 5 to 8 s. The floor of 0.25 caps the
        // stretch at four times.
        float mortarRateMul = gm != null ? Mathf.Max(0.25f, gm.MortarSpawnRateMultiplier) : 1f;

        if (activeMortars.Count < maxMortars && Time.time >= nextMortarTime)
        {
            SpawnMortar();
            nextMortarTime = Time.time + UnityEngine.Random.Range(mortarSpawnInterval.x, mortarSpawnInterval.y) / mortarRateMul;
        }
    }

    private void SpawnMortar()
    {
        // Enforces a ring at least 75 units out and 45 units wide; the defaults give 75 to 140.
        float minDistM = Mathf.Max(minMortarDist, 75f);
        float maxDistM = Mathf.Max(maxMortarDist, minDistM + 45f);
        Vector3 pos = PickSpawnPosition(minDistM, maxDistM, true);
        GameObject go = new GameObject("AbyssalMortar");
        go.transform.position = pos;
        AbyssalMortar mortar = go.AddComponent<AbyssalMortar>();
        mortar.Initialize(boat, boatExposure);
        if (GameManager.Instance != null) mortar.ApplyConfig(GameManager.Instance.TentacleHpMultiplier, GameManager.Instance.MortarFireRateMultiplier);
        mortar.OnDestroyed += () => BanishedCount++;
        activeMortars.Add(mortar);
    }

    /// <summary>
    /// Places count death-grip tentacles 6.2 to 8.8 units out at even angles, jittered by ±0.25
    /// rad; 6 gives 60° steps. They count toward the tentacle cap but not toward BanishedCount.
    /// </summary>
    public void SpawnSinkingRing(int count = 6)
    {
        if (boat == null) return;

        for (int i = 0; i < count; i++)
        {
            float angle = ((float)i / count) * Mathf.PI * 2f + UnityEngine.Random.Range(-0.25f, 0.25f);
            float dist = UnityEngine.Random.Range(6.2f, 8.8f);
            Vector3 spawnPos = boat.position + new Vector3(Mathf.Cos(angle) * dist, 0f, Mathf.Sin(angle) * dist);
            spawnPos.y = seaLevelY;

            GameObject go = new GameObject($"AbyssalDeathTentacle_{i}");
            go.transform.position = spawnPos;
            AbyssalTentacle tentacle = go.AddComponent<AbyssalTentacle>();
            tentacle.Initialize(boat, boatExposure);
            tentacle.SetDeathGripMode();
            activeTentacles.Add(tentacle);
        }
    }

    private void SpawnTentacle()
    {
        // Ordinary tentacles spawn 20 to 52 units away by default, on the water side of the coast
        // and clear of colliders.
        Vector3 pos = PickSpawnPosition(minDistanceFromBoat, maxDistanceFromBoat, true);
        GameObject go = new GameObject("AbyssalTentacle");
        go.transform.position = pos;

        AbyssalTentacle tentacle = go.AddComponent<AbyssalTentacle>();
        tentacle.Initialize(boat, boatExposure);
        if (GameManager.Instance != null)
        {
            tentacle.ApplyConfig(GameManager.Instance.TentacleHpMultiplier, GameManager.Instance.TentacleSpeedMultiplier);
        }
        tentacle.OnBanished += () => BanishedCount++;
        activeTentacles.Add(tentacle);
    }

    private Vector3 PickSpawnPosition(float minDist, float maxDist, bool avoidRocks = false)
    {
        // Up to 24 random tries are made before the fixed fallback is used.
        for (int attempt = 0; attempt < 24; attempt++)
        {
            float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            float dist = UnityEngine.Random.Range(minDist, maxDist);
            Vector3 candidate = boat.position + new Vector3(Mathf.Cos(angle) * dist, 0f, Mathf.Sin(angle) * dist);
            candidate.y = seaLevelY;

            if (candidate.x <= minWaterX) continue;
            // Rejects spots where any non-trigger collider, on any layer, touches a 4-unit sphere
            // centred 2.5 units above sea level.
            if (avoidRocks && Physics.CheckSphere(candidate + Vector3.up * 2.5f, 4f, ~0, QueryTriggerInteraction.Ignore)) continue;

            return candidate;
        }

        // Fallback offset with minDist 20 is (16, 0, ±12), 20 units away. It is pushed at least 15
        // units past the coast limit and is not checked for colliders.
        float fallbackSign = UnityEngine.Random.value < 0.5f ? -1f : 1f;
        Vector3 fallback = boat.position + new Vector3(minDist * 0.8f, 0f, fallbackSign * minDist * 0.6f);
        fallback.x = Mathf.Max(fallback.x, minWaterX + 15f);
        fallback.y = seaLevelY;
        return fallback;
    }
}
