/*
 * Builds one static mesh of jagged rocks along three sides of the ocean square: both z edges and
 * the high x edge. The low x side gets no rocks, and its bound is pulled toward the coastline.
 * Generate derives the bounds, lays rocks along each line with AddRockLine, shapes each rock with
 * AddJaggedRock from unshared triangles, and assigns the result to both the MeshFilter and the
 * MeshCollider. A single seeded System.Random feeds every draw in a fixed order, so the same seed
 * and settings rebuild the same layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider))]
public class OceanBorderRocksGenerator : MonoBehaviour
{
    public OceanSurface ocean;
    public CoastTerrainGenerator coastline;
    /// <summary>
    /// The world height where rock bases sit. It is not read from the ocean.
    /// </summary>
    public float waterLevel;

    [Header("Border Rock Shape")]
    [Min(10f)]
    public float stepSpacing = 22f;
    [Min(5f)]
    public float borderInset = 10f;
    [Min(4f)]
    public float minRockHeight = 6f;
    [Min(6f)]
    public float maxRockHeight = 18f;
    [Min(6f)]
    public float minRockRadius = 14f;
    [Min(10f)]
    public float maxRockRadius = 28f;
    public int seed = 777;

    [Header("Material (Optional)")]
    public Material rockMaterial;

    private void Awake()
    {
        // Skips generation when a mesh is already assigned, such as one built through the context
        // menu.
        if (GetComponent<MeshFilter>().sharedMesh == null)
        {
            Generate();
        }
    }

    [ContextMenu("Generate Ocean Borders")]
    public void Generate()
    {
        if (ocean == null)
        {
            ocean = FindFirstObjectByType<OceanSurface>();
        }

        if (coastline == null)
        {
            coastline = FindFirstObjectByType<CoastTerrainGenerator>();
        }

        // Without an ocean, the square defaults to 1000 units on a side, centred on the origin.
        float halfSize = ocean != null ? ocean.size * 0.5f : 500f;
        Vector3 center = ocean != null ? ocean.transform.position : Vector3.zero;

        float minX = center.x - halfSize + borderInset;
        float maxX = center.x + halfSize - borderInset;
        float minZ = center.z - halfSize + borderInset;
        float maxZ = center.z + halfSize - borderInset;

        if (coastline != null)
        {
            // The low x bound moves in to 18 units short of the coast's right edge whenever that
            // edge lies further in. For example, a coast at x = 0 with width 200 gives 82.
            float coastEdge = coastline.transform.position.x + coastline.coastWidth * 0.5f - 18f;
            minX = Mathf.Max(minX, coastEdge);
        }

        // Vertices are computed in world coordinates, so the transform is reset to keep them where
        // they were computed.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        System.Random rng = new System.Random(seed);

        List<Vector3> verts = new List<Vector3>();
        List<Color> cols = new List<Color>();
        List<int> tris = new List<int>();

        AddRockLine(verts, cols, tris, new Vector3(minX, waterLevel, maxZ), new Vector3(maxX, waterLevel, maxZ), rng);
        AddRockLine(verts, cols, tris, new Vector3(minX, waterLevel, minZ), new Vector3(maxX, waterLevel, minZ), rng);
        AddRockLine(verts, cols, tris, new Vector3(maxX, waterLevel, minZ), new Vector3(maxX, waterLevel, maxZ), rng);

        Mesh mesh = new Mesh();
        mesh.name = "OceanBorderRocksMesh";
        // 32-bit indices lift the 65535-vertex limit of 16-bit ones. Each rock adds 63 unshared
        // vertices.
        mesh.indexFormat = IndexFormat.UInt32;
        mesh.SetVertices(verts);
        mesh.SetColors(cols);
        mesh.SetTriangles(tris, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        // The mesh of the last Generate goes with its replacement; a mesh of another name stays.
        Mesh oldMesh = GetComponent<MeshFilter>().sharedMesh;
        GetComponent<MeshFilter>().sharedMesh = mesh;
        GetComponent<MeshCollider>().sharedMesh = mesh;
        if (oldMesh != null && oldMesh.name == mesh.name)
        {
            // Destroy cannot run in edit mode, where the context menu calls Generate, so the
            // immediate form is used there.
            if (Application.isPlaying)
                Destroy(oldMesh);
            else
                DestroyImmediate(oldMesh);
        }

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (rockMaterial != null)
        {
            meshRenderer.sharedMaterial = rockMaterial;
        }
        else if (meshRenderer.sharedMaterial == null)
        {
            // A runtime URP material is created only when none is assigned. Without URP Lit, the
            // renderer keeps no material.
            Shader shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader != null)
            {
                Material mat = new Material(shader);
                mat.name = "BorderRockRuntime";
                mat.SetColor("_BaseColor", new Color(0.20f, 0.21f, 0.23f));
                mat.SetFloat("_Smoothness", 0.15f);
                meshRenderer.sharedMaterial = mat;
            }
        }
    }

    private void AddRockLine(List<Vector3> verts, List<Color> cols, List<int> tris,
                             Vector3 start, Vector3 end, System.Random rng)
    {
        float length = Vector3.Distance(start, end);
        if (length < 1f)
        {
            return;
        }

        // Uses at least 2 steps and a spacing of no less than 4. A 980-unit edge at spacing 22
        // gives 45 steps and, since the loop includes both ends, 46 rocks, so each corner gets a
        // rock from both lines.
        int steps = Mathf.Max(2, Mathf.CeilToInt(length / Mathf.Max(4f, stepSpacing)));
        for (int i = 0; i <= steps; i++)
        {
            float t = (float)i / steps;
            Vector3 pos = Vector3.Lerp(start, end, t);
            // Jitter is up to ±0.225 × stepSpacing on x and z, about ±5 units at 22.
            pos.x += (float)(rng.NextDouble() - 0.5) * stepSpacing * 0.45f;
            pos.z += (float)(rng.NextDouble() - 0.5) * stepSpacing * 0.45f;

            float radius = Mathf.Lerp(minRockRadius, maxRockRadius, (float)rng.NextDouble());
            float height = Mathf.Lerp(minRockHeight, maxRockHeight, (float)rng.NextDouble());
            float yaw = (float)rng.NextDouble() * Mathf.PI * 2f;

            AddJaggedRock(verts, cols, tris, pos, radius, height, yaw, rng);
        }
    }

    /// <summary>
    /// Builds a seven-sided rock: an outer ring 2.5 units below the base height, a raised inner
    /// ring and an off-centre apex. Each side adds a quad from the outer to the inner ring and a
    /// triangle up to the apex. There is no bottom face.
    /// </summary>
    private static void AddJaggedRock(List<Vector3> verts, List<Color> cols, List<int> tris,
                                      Vector3 center, float radius, float height, float yaw,
                                      System.Random rng)
    {
        const int sides = 7;
        Vector3[] outer = new Vector3[sides];
        Vector3[] inner = new Vector3[sides];
        Vector3 apex = center + new Vector3((float)(rng.NextDouble() - 0.5) * radius * 0.35f, height, (float)(rng.NextDouble() - 0.5) * radius * 0.35f);

        for (int i = 0; i < sides; i++)
        {
            float angle = yaw + (i / (float)sides) * Mathf.PI * 2f;
            // The outer radius varies from 0.75 to 1.25 × radius per corner. The inner ring sits
            // at 0.45 to 0.7 of that radius and of the rock height.
            float outerR = radius * (0.75f + (float)rng.NextDouble() * 0.5f);
            float innerR = outerR * (0.45f + (float)rng.NextDouble() * 0.25f);
            float innerH = height * (0.45f + (float)rng.NextDouble() * 0.25f);

            outer[i] = center + new Vector3(Mathf.Cos(angle) * outerR, -2.5f, Mathf.Sin(angle) * outerR);
            inner[i] = center + new Vector3(Mathf.Cos(angle) * innerR, innerH, Mathf.Sin(angle) * innerR);
        }

        Color cBase = new Color(0.14f, 0.16f, 0.17f, 1f);
        Color cSide = new Color(0.24f, 0.25f, 0.27f, 1f);
        Color cTop = new Color(0.31f, 0.32f, 0.34f, 1f);

        for (int i = 0; i < sides; i++)
        {
            int next = (i + 1) % sides;
            AddFlatQuad(verts, cols, tris, outer[i], outer[next], inner[next], inner[i], cBase, cSide);
            AddFlatTri(verts, cols, tris, inner[i], inner[next], apex, cSide, cTop);
        }
    }

    private static void AddFlatTri(List<Vector3> verts, List<Color> cols, List<int> tris,
                                   Vector3 a, Vector3 b, Vector3 c, Color cBase, Color cTop)
    {
        // Adds three fresh vertices per triangle, so RecalculateNormals gives each face its own
        // normal and the rocks look faceted.
        int start = verts.Count;
        verts.Add(a); verts.Add(b); verts.Add(c);
        cols.Add(cBase); cols.Add(cBase); cols.Add(cTop);
        // Indices go a, c, b, and this order decides which side is the front face. Only the third
        // vertex takes cTop.
        tris.Add(start + 0); tris.Add(start + 2); tris.Add(start + 1);
    }

    private static void AddFlatQuad(List<Vector3> verts, List<Color> cols, List<int> tris,
                                    Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color cBot, Color cTop)
    {
        // Splits quad a-b-c-d along a-c. The third vertex of each half takes cTop.
        AddFlatTri(verts, cols, tris, a, b, c, cBot, cTop);
        AddFlatTri(verts, cols, tris, a, c, d, cBot, cTop);
    }
}
