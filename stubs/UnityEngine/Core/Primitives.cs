// Stand-in for the Unity engine: GameObject.CreatePrimitive with its meshes, renderer and collider. Written from how the game's scripts call it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    internal static class PrimitiveFactory
    {
        private static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();

        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = MeshOf(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                default:
                    go.AddComponent<CapsuleCollider>();
                    break;
            }
            return go;
        }

        private static Mesh MeshOf(PrimitiveType type)
        {
            if (meshes.TryGetValue(type, out Mesh mesh) && mesh)
            {
                return mesh;
            }
            var v = new List<Vector3>();
            var t = new List<int>();
            switch (type)
            {
                case PrimitiveType.Cube:
                    for (int i = 0; i < 8; i++)
                    {
                        v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
                    }
                    t.AddRange(new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3 });
                    break;
                default:
                    // Sphere, capsule and cylinder share a ring mesh stretched to their height.
                    float halfHeight = type == PrimitiveType.Sphere ? 0.5f : 1f;
                    const int rings = 6, segments = 12;
                    for (int r = 0; r <= rings; r++)
                    {
                        float phi = Mathf.PI * r / rings;
                        for (int s = 0; s < segments; s++)
                        {
                            float theta = 2f * Mathf.PI * s / segments;
                            float radius = type == PrimitiveType.Cylinder && r > 0 && r < rings ? 0.5f : 0.5f * Mathf.Sin(phi);
                            v.Add(new Vector3(radius * Mathf.Cos(theta), halfHeight * Mathf.Cos(phi), radius * Mathf.Sin(theta)));
                        }
                    }
                    for (int r = 0; r < rings; r++)
                    {
                        for (int s = 0; s < segments; s++)
                        {
                            int a = r * segments + s, b = r * segments + (s + 1) % segments;
                            t.AddRange(new[] { a, b, a + segments, b, b + segments, a + segments });
                        }
                    }
                    break;
            }
            mesh = new Mesh { name = type.ToString() };
            mesh.vertices = v.ToArray();
            mesh.triangles = t.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            meshes[type] = mesh;
            return mesh;
        }
    }
}
