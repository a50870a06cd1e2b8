/*
 * Builds a flat square grid mesh centred on the object, size units across, with (subdivisions +
 * 1)² vertices and UVs from 0 to 1. It gives that mesh to the MeshFilter and the ocean material to
 * the renderer. Because of ExecuteAlways this also runs in the editor. Enabling the component
 * builds the mesh. Update rebuilds it when size or subdivisions differ from the built values, and
 * disabling it releases the mesh.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Generates a flat XZ-plane mesh for the ocean and keeps it assigned to the
/// MeshFilter. Attach to a plane GameObject and assign the Ocean material.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class OceanSurface : MonoBehaviour
{
    [Tooltip("Assign the Ocean material here.")]
    public Material oceanMaterial;

    [Header("Ocean mesh")]
    [Min(1f)] public float size = 200f;
    [Range(8, 250)] public int subdivisions = 120;

    Mesh generatedMesh;
    /// <summary>
    /// Values the current mesh was built with; Update compares against them to catch inspector or
    /// script edits.
    /// </summary>
    float builtSize;
    int builtSubdivisions;

    void OnEnable() => Rebuild();

    void OnValidate()
    {
        // Only clamps; the rebuild itself happens in the next Update.
        size = Mathf.Max(1f, size);
        subdivisions = Mathf.Clamp(subdivisions, 8, 250);
    }

    void Update()
    {
        if (generatedMesh == null || builtSize != size || builtSubdivisions != subdivisions)
            Rebuild();

        var renderer = GetComponent<MeshRenderer>();
        // Reapplied every frame, so a material swapped onto oceanMaterial (as OceanWeather does)
        // reaches the renderer.
        if (oceanMaterial != null && renderer.sharedMaterial != oceanMaterial)
            renderer.sharedMaterial = oceanMaterial;
    }

    [ContextMenu("Rebuild Ocean")]
    public void Rebuild()
    {
        // The previous mesh is destroyed first so rebuilds don't leak meshes.
        ReleaseMesh();
        int resolution = subdivisions + 1;
        var vertices = new Vector3[resolution * resolution];
        var uvs = new Vector2[vertices.Length];
        // Two triangles, six indices, per cell: 120 subdivisions give 121² = 14641 vertices and
        // 86400 indices.
        var triangles = new int[subdivisions * subdivisions * 6];

        for (int z = 0; z < resolution; z++)
        for (int x = 0; x < resolution; x++)
        {
            int i = z * resolution + x;
            uvs[i] = new Vector2((float)x / subdivisions, (float)z / subdivisions);
            // UV 0..1 maps to −size/2..size/2, so size 200 spans −100 to 100 around the pivot.
            vertices[i] = new Vector3((uvs[i].x - 0.5f) * size, 0f, (uvs[i].y - 0.5f) * size);
        }

        int tri = 0;
        for (int z = 0; z < subdivisions; z++)
        for (int x = 0; x < subdivisions; x++)
        {
            int i = z * resolution + x;
            // Order i, above, right is clockwise seen from +Y, which Unity treats as front-facing,
            // so the surface faces up.
            triangles[tri++] = i;
            triangles[tri++] = i + resolution;
            triangles[tri++] = i + 1;
            triangles[tri++] = i + 1;
            triangles[tri++] = i + resolution;
            triangles[tri++] = i + resolution + 1;
        }

        generatedMesh = new Mesh
        {
            name = "Generated Ocean",
            hideFlags = HideFlags.DontSave
        };
        // Beyond 65535 vertices, 16-bit indices can't address every vertex.
        if (vertices.Length > 65535) generatedMesh.indexFormat = IndexFormat.UInt32;
        generatedMesh.vertices = vertices;
        generatedMesh.uv = uvs;
        generatedMesh.triangles = triangles;
        generatedMesh.RecalculateNormals();
        // Tall enough to prevent frustum culling when waves displace the plane.
        generatedMesh.bounds = new Bounds(Vector3.zero, new Vector3(size, 100f, size));

        GetComponent<MeshFilter>().sharedMesh = generatedMesh;
        if (oceanMaterial != null)
            GetComponent<MeshRenderer>().sharedMaterial = oceanMaterial;
        builtSize = size;
        builtSubdivisions = subdivisions;
    }

    void OnDisable() => ReleaseMesh();

    void ReleaseMesh()
    {
        if (generatedMesh == null) return;
        // Destroy is not allowed in edit mode, so the editor path destroys at once.
        if (Application.isPlaying) Destroy(generatedMesh);
        else DestroyImmediate(generatedMesh);
        generatedMesh = null;
    }
}
