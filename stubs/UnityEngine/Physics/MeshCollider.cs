// Stand-in for the Unity engine: MeshCollider, tested triangle by triangle in world space after a bounds check. Written from how the game's scripts call it.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // World-space copy of the mesh, rebuilt when the mesh or the transform changes.
        private Vector3[] worldVertices = new Vector3[0];
        private int[] worldTriangles = new int[0];
        private Bounds worldBounds;
        private Mesh cachedMesh;
        private int cachedVersion = -1;
        private Matrix4x4 cachedMatrix;

        // Unity takes the MeshFilter's mesh when the collider is added.
        internal override void OnAddedInternal()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null)
            {
                sharedMesh = filter.sharedMesh;
            }
        }

        private bool Refresh()
        {
            Mesh mesh = sharedMesh;
            if (mesh == null)
            {
                return false;
            }
            Matrix4x4 m = transform.localToWorldMatrix;
            // Edits to the mesh's vertices or triangles are picked up here through its version,
            // unlike Unity, which keeps the cooked shape until sharedMesh is assigned again.
            if (!ReferenceEquals(mesh, cachedMesh) || mesh.version != cachedVersion || !Matrix4x4.Same(m, cachedMatrix))
            {
                Vector3[] local = mesh.VerticesNoCopy;
                worldVertices = new Vector3[local.Length];
                for (int i = 0; i < local.Length; i++)
                {
                    worldVertices[i] = m.MultiplyPoint3x4(local[i]);
                }
                worldTriangles = mesh.TrianglesNoCopy;
                Bounds b = new Bounds(local.Length > 0 ? worldVertices[0] : m.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
                for (int i = 1; i < worldVertices.Length; i++)
                {
                    b.Encapsulate(worldVertices[i]);
                }
                worldBounds = b;
                cachedMesh = mesh;
                cachedVersion = mesh.version;
                cachedMatrix = m;
            }
            return worldTriangles.Length >= 3;
        }

        public override Bounds bounds
        {
            get
            {
                if (!Refresh())
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return worldBounds;
            }
        }

        // The nearest point on the surface (Unity answers this for convex meshes only).
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Nearest(position, float.PositiveInfinity, out Vector3 point, out _);
            return point;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (!Refresh() || !worldBounds.IntersectRay(new Ray(origin, direction), out float boxDistance) || boxDistance > maxDistance)
            {
                return false;
            }
            float best = maxDistance;
            bool found = false;
            for (int t = 0; t + 2 < worldTriangles.Length; t += 3)
            {
                Vector3 a = worldVertices[worldTriangles[t]];
                Vector3 e1 = worldVertices[worldTriangles[t + 1]] - a;
                Vector3 e2 = worldVertices[worldTriangles[t + 2]] - a;
                Vector3 n = Vector3.Cross(e1, e2);
                // Front faces only, as Unity's mesh raycasts.
                if (Vector3.Dot(n, direction) >= 0f)
                {
                    continue;
                }
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-12f)
                {
                    continue;
                }
                float inv = 1f / det;
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f)
                {
                    continue;
                }
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(direction, q) * inv;
                if (v < 0f || u + v > 1f)
                {
                    continue;
                }
                float dist = Vector3.Dot(e2, q) * inv;
                if (dist >= 0f && dist <= best)
                {
                    best = dist;
                    normal = n.normalized;
                    found = true;
                }
            }
            distance = best;
            return found;
        }

        internal override bool PenetrateSphere(Vector3 c, float radius, out Vector3 direction, out float depth)
        {
            direction = Vector3.up;
            depth = 0f;
            if (!Nearest(c, radius, out Vector3 point, out Vector3 faceNormal))
            {
                return false;
            }
            Vector3 diff = c - point;
            float dist = diff.magnitude;
            direction = dist > 1e-6f ? diff / dist : faceNormal;
            depth = radius - dist;
            return true;
        }

        // Nearest surface point within reach of p; big meshes are skipped by their bounds first.
        private bool Nearest(Vector3 p, float reach, out Vector3 point, out Vector3 faceNormal)
        {
            point = p;
            faceNormal = Vector3.up;
            if (!Refresh() || worldBounds.SqrDistance(p) > reach * reach)
            {
                return false;
            }
            float bestSqr = reach * reach;
            bool found = false;
            for (int t = 0; t + 2 < worldTriangles.Length; t += 3)
            {
                Vector3 a = worldVertices[worldTriangles[t]];
                Vector3 b = worldVertices[worldTriangles[t + 1]];
                Vector3 c = worldVertices[worldTriangles[t + 2]];
                if (!float.IsPositiveInfinity(reach))
                {
                    // Cheap reject on the triangle's own box.
                    if (p.x + reach < Mathf.Min(a.x, Mathf.Min(b.x, c.x)) || p.x - reach > Mathf.Max(a.x, Mathf.Max(b.x, c.x)) ||
                        p.y + reach < Mathf.Min(a.y, Mathf.Min(b.y, c.y)) || p.y - reach > Mathf.Max(a.y, Mathf.Max(b.y, c.y)) ||
                        p.z + reach < Mathf.Min(a.z, Mathf.Min(b.z, c.z)) || p.z - reach > Mathf.Max(a.z, Mathf.Max(b.z, c.z)))
                    {
                        continue;
                    }
                }
                Vector3 q = ClosestOnTriangle(p, a, b, c);
                float sqr = (q - p).sqrMagnitude;
                if (sqr <= bestSqr)
                {
                    bestSqr = sqr;
                    point = q;
                    faceNormal = Vector3.Cross(b - a, c - a).normalized;
                    found = true;
                }
            }
            return found;
        }

        // Closest point on triangle abc to p, by the triangle's Voronoi regions.
        private static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                return a + ab * (d1 / (d1 - d3));
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                return a + ac * (d2 / (d2 - d6));
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
