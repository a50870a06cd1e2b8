// Stand-in for the Unity engine: Mesh and IndexFormat. Written from how the game's scripts call it.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];

        // Bumped on every change of shape, so a MeshCollider knows to rebuild its world-space copy.
        internal int version;

        /// <summary>
        /// No vertex limit follows from UInt16 here, unlike Unity, which refuses more than 65535
        /// vertices in that format.
        /// </summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }

        // As in Unity, the getters hand out copies.
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = (Vector3[])value.Clone();
                version++;
            }
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_Uv.Clone();
            set => m_Uv = (Vector2[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set => m_Colors = (Color[])value.Clone();
        }

        // Assigning triangles recalculates the bounds, as Unity does.
        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                // Indices are not checked against the vertex count, unlike Unity, which rejects an
                // out-of-range list with an error.
                m_Triangles = (int[])value.Clone();
                version++;
                RecalculateBounds();
            }
        }

        internal Vector3[] VerticesNoCopy => m_Vertices;
        internal int[] TrianglesNoCopy => m_Triangles;

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        public void SetColors(List<Color> inColors)
        {
            m_Colors = inColors.ToArray();
        }

        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            // submesh is ignored and the one triangle list is replaced, unlike Unity, which sets
            // the triangles of that submesh.
            triangles = inTriangles.ToArray();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        // Each vertex gets the sum of the (area-weighted) normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[m_Vertices.Length];
            for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
            {
                int a = m_Triangles[t];
                int b = m_Triangles[t + 1];
                int c = m_Triangles[t + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                sums[a] += n;
                sums[b] += n;
                sums[c] += n;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            m_Normals = sums;
        }
    }
}
