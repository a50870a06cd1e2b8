/*
 * Builds a procedural coastline mesh: a heightfield grid centered on the object's origin, with X
 * across the coast and Z along it, land toward -X and sea toward +X. A noisy ridge line splits
 * each row into a sloping sea floor and a cliff that rises into a noisy rocky plateau. A circular
 * flat top is blended in at the lighthouse mount position, which GetLighthouseMountLocalPosition
 * also reports. Heights become vertex colors, and the grid becomes two triangles per cell,
 * optionally unwelded for flat shading. The finished mesh goes to both the renderer and the
 * collider.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider))]
public class CoastTerrainGenerator : MonoBehaviour
{
    [Header("Dimensions")]
    [Min(20f)] public float coastLength = 1020f;
    [Min(20f)] public float coastWidth = 340f;
    [Range(16, 160)] public int lengthSegments = 110;
    [Range(8, 64)] public int widthSegments = 34;

    [Header("Height & Cliff Shape")]
    public float waterLevel = 0f;
    public float seaFloorDepth = -5f;
    [Min(2f)] public float maxRidgeHeight = 22f;
    [Min(0.005f)] public float noiseScale = 0.022f;
    public int seed = 42;
    public bool flatShaded = true;

    [Header("Lighthouse Cliff")]
    [Tooltip("Normalized Z (0..1) along the coast where the lighthouse cliff rises.")]
    [Range(0.05f, 0.95f)] public float lighthouseAlongZ = 0.42f;
    [Tooltip("Distance inward from the shoreline edge (in meters).")]
    [Min(4f)] public float lighthouseInlandOffset = 22f;
    [Min(6f)] public float lighthouseCliffHeight = 24f;
    [Min(3f)] public float lighthousePlateauRadius = 7f;

    [Header("Material (Optional)")]
    public Material coastMaterial;

    void Awake()
    {
        // Generates only when no mesh is assigned, so a mesh built in the editor through the
        // context menu is kept as it is.
        if (GetComponent<MeshFilter>().sharedMesh == null)
        {
            Generate();
        }
    }

    /// <summary>Local position on mesh where the lighthouse mount should sit (on top of the cliff plateau).</summary>
    public Vector3 GetLighthouseMountLocalPosition()
    {
        // With defaults the mount is at X = 170 − 22 = 148, Z = (0.42 − 0.5) × 1020 = −81.6 and Y
        // = 24; Generate flattens the terrain to this height around it.
        float alongZ = (lighthouseAlongZ - 0.5f) * coastLength;
        float localX = (coastWidth * 0.5f) - lighthouseInlandOffset;
        float plateauY = waterLevel + lighthouseCliffHeight;
        return new Vector3(localX, plateauY, alongZ);
    }

    /// <summary>World position on mesh where lighthouse asset should be placed.</summary>
    public Vector3 GetLighthouseMountWorldPosition()
    {
        // Follows the object's transform, so the result stays correct if the terrain is moved,
        // rotated or scaled after generation.
        return transform.TransformPoint(GetLighthouseMountLocalPosition());
    }

    [ContextMenu("Generate Coastline")]
    public void Generate()
    {
        int vertCountW = widthSegments + 1;
        int vertCountL = lengthSegments + 1;

        Vector3[] verts = new Vector3[vertCountW * vertCountL];
        Color[] colors = new Color[vertCountW * vertCountL];

        float halfW = coastWidth * 0.5f;
        
        // The seed only shifts where Perlin noise is sampled, so the same seed and settings give
        // the same mesh.
        float offsetX = (seed * 37.13f) % 500f;
        float offsetZ = (seed * 73.71f) % 500f;
        Vector3 lighthouseLocal = GetLighthouseMountLocalPosition();

        for (int z = 0; z < vertCountL; z++)
        {
            float normZ = (float)z / lengthSegments;
            float localZ = (normZ - 0.5f) * coastLength;

            // Shifts the ridge line by up to ±13 m per row, with the curve changing slowly along
            // Z.
            float curveNoise = (Mathf.PerlinNoise(normZ * 6.0f + offsetX, offsetZ) - 0.5f) * 26.0f;
            // Cells with localX at or beyond this ridge become sea floor; those on the -X side
            // become cliff.
            float baseRidgeX = (halfW - 22.0f) + curveNoise;

            for (int x = 0; x < vertCountW; x++)
            {
                float normX = (float)x / widthSegments;
                float localX = (normX - 0.5f) * coastWidth;

                float distToRidge = baseRidgeX - localX;
                float height;

                if (distToRidge <= 0f)
                {
                    // Ocean floor past water level
                    float floorT = Mathf.Clamp01(-distToRidge / 20f);
                    // Drops from 0.1 above water at the ridge to seaFloorDepth 20 m seaward,
                    // staying flat beyond that.
                    height = waterLevel + Mathf.Lerp(0.1f, seaFloorDepth, floorT);
                }
                else
                {
                    // Cliffs and rocky plateau
                    float plateauT = Mathf.Clamp01(distToRidge / 26f);
                    // A smoothstep over the first 26 m inland forms the cliff face, then holds at
                    // maxRidgeHeight.
                    float baseElev = Mathf.SmoothStep(0f, 1f, plateauT) * maxRidgeHeight;
                    
                    float n1 = Mathf.PerlinNoise((localX + offsetX) * noiseScale, (localZ + offsetZ) * noiseScale);
                    float n2 = Mathf.PerlinNoise((localX + offsetX) * noiseScale * 2.3f, (localZ + offsetZ) * noiseScale * 2.3f);
                    // Two noise octaves weighted 0.7 and 0.3 are recentered by 0.35 and scaled by
                    // 16, giving roughly −5.6 to +10.4 m at full strength. They fade in over the
                    // first 14 m inland so the shoreline edge stays smooth. The Max below keeps
                    // land no lower than 0.5 below water.
                    float rockyNoise = ((n1 * 0.7f) + (n2 * 0.3f) - 0.35f) * 16.0f * Mathf.Clamp01(distToRidge / 14f);
                    
                    height = waterLevel + Mathf.Max(-0.5f, baseElev + rockyNoise);
                }

                // Smooth plateau around the lighthouse mount
                float horDist = Vector2.Distance(new Vector2(localX, localZ), new Vector2(lighthouseLocal.x, lighthouseLocal.z));
                // Full weight within lighthousePlateauRadius, easing to none 15 m further out.
                // With radius 7, a vertex 14.5 m away sits halfway, where SmoothStep gives 0.5.
                float mountBlend = 1.0f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(lighthousePlateauRadius, lighthousePlateauRadius + 15.0f, horDist));
                if (mountBlend > 0.001f)
                {
                    float plateauY = waterLevel + lighthouseCliffHeight;
                    height = Mathf.Lerp(height, plateauY, mountBlend);
                }

                verts[z * vertCountW + x] = new Vector3(localX, height, localZ);

                // Vertex colors: darker rock low, lighter rock high
                float heightT = Mathf.Clamp01((height - waterLevel) / Mathf.Max(1f, lighthouseCliffHeight));
                Color lowRockColor = new Color(0.14f, 0.16f, 0.17f, 1f);
                Color highRockColor = new Color(0.32f, 0.33f, 0.34f, 1f);
                colors[z * vertCountW + x] = Color.Lerp(lowRockColor, highRockColor, heightT);
            }
        }

        // Six indices per grid cell: two triangles whose winding makes their normals point toward
        // +Y.
        int[] tris = new int[widthSegments * lengthSegments * 2 * 3];
        int tIdx = 0;
        for (int z = 0; z < lengthSegments; z++)
        {
            for (int x = 0; x < widthSegments; x++)
            {
                int v0 = z * vertCountW + x;
                int v1 = v0 + 1;
                int v2 = v0 + vertCountW;
                int v3 = v2 + 1;

                tris[tIdx++] = v0;
                tris[tIdx++] = v2;
                tris[tIdx++] = v1;

                tris[tIdx++] = v1;
                tris[tIdx++] = v2;
                tris[tIdx++] = v3;
            }
        }

        Mesh mesh = new Mesh();
        mesh.name = "CoastlineTerrainMesh";
        // 32-bit indices lift the 65,535-vertex limit of the default 16-bit format.
        mesh.indexFormat = IndexFormat.UInt32;

        if (flatShaded)
        {
            // Flat shading gives each triangle corner its own vertex, so RecalculateNormals
            // produces one normal per face instead of averaging across neighbours. This raises the
            // vertex count to six per cell.
            Vector3[] expVerts = new Vector3[tris.Length];
            Color[] expColors = new Color[tris.Length];
            int[] expTris = new int[tris.Length];

            for (int i = 0; i < tris.Length; i++)
            {
                expVerts[i] = verts[tris[i]];
                expColors[i] = colors[tris[i]];
                expTris[i] = i;
            }
            mesh.vertices = expVerts;
            mesh.colors = expColors;
            mesh.triangles = expTris;
        }
        else
        {
            mesh.vertices = verts;
            mesh.colors = colors;
            mesh.triangles = tris;
        }

        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        GetComponent<MeshFilter>().sharedMesh = mesh;
        // The same mesh object backs both rendering and collision.
        GetComponent<MeshCollider>().sharedMesh = mesh;

        var mr = GetComponent<MeshRenderer>();
        // An assigned coastMaterial takes precedence. Otherwise an existing material is kept, and
        // only when there is none is a URP Lit material created, which is skipped if that shader
        // is not found.
        if (coastMaterial != null)
        {
            mr.sharedMaterial = coastMaterial;
        }
        else if (mr.sharedMaterial == null)
        {
            Shader litShader = Shader.Find("Universal Render Pipeline/Lit");
            if (litShader != null)
            {
                Material fallbackMat = new Material(litShader);
                fallbackMat.name = "CoastRockRuntime";
                fallbackMat.SetColor("_BaseColor", new Color(0.24f, 0.25f, 0.26f));
                fallbackMat.SetFloat("_Smoothness", 0.18f);
                mr.sharedMaterial = fallbackMat;
            }
        }
    }
}
