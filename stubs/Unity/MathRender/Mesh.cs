// Stand-in for UnityEngine.Mesh and UnityEngine.Rendering.IndexFormat (Unity engine): keeps the geometry it is given, computes bounds and normals.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = Array.Empty<Vector3>();
        [SerializeField] private Vector3[] m_Normals = Array.Empty<Vector3>();
        [SerializeField] private Vector2[] m_UV = Array.Empty<Vector2>();
        [SerializeField] private List<int[]> m_SubMeshes = new() { Array.Empty<int>() };
        [SerializeField] private Bounds m_Bounds;

        /// <summary>
        /// Held only: a 16-bit format here does not limit the mesh to 65535 vertices as in Unity.
        /// </summary>
        public Rendering.IndexFormat indexFormat { get; set; }
        public Bounds bounds => m_Bounds;

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = Copy(value); RecalculateBounds(); } }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = Copy(value); }
        public int[] triangles { get => m_SubMeshes.SelectMany(t => t).ToArray(); set => m_SubMeshes = new() { Copy(value) }; }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(Array.Empty<int>());
            }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();
        /// <summary>
        /// Other channels are silently dropped, while Unity keeps UVs for channels 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) m_UV = uvs.ToArray(); }

        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new ArgumentOutOfRangeException(nameof(submesh));
            // Indices are not checked against the vertex array, while Unity rejects out-of-range
            // indices.
            m_SubMeshes[submesh] = inTriangles.ToArray();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        // Per-vertex normals: the area-weighted sum of the normals of the triangles using the vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var tris in m_SubMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal Mesh Duplicate() => new Mesh
        {
            name = name, m_Vertices = m_Vertices, m_Normals = m_Normals, m_UV = m_UV,
            m_SubMeshes = new List<int[]>(m_SubMeshes), m_Bounds = m_Bounds, indexFormat = indexFormat
        };

        private static T[] Copy<T>(T[] a) => a == null ? Array.Empty<T>() : (T[])a.Clone();
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
