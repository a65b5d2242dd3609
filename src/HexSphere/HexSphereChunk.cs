/*
 * Builds and owns the mesh for one group of hex tiles, with one submesh per biome used on the
 * planet so each biome draws with its own material. The owning HexSphere fills the chunk through
 * AddTile and rebuilds it while IsDirty is set. The rebuild reads the sphere's biome list and
 * index mapping, which must match the materials passed to Initialize. Each live tile adds a raised
 * top face and walls down to lower or missing neighbours.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class HexSphereChunk : MonoBehaviour
    {
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private HexSphere hexSphere;

        /// <summary>
        /// Tiles whose centres fall in this chunk's grid cell; destroyed ones stay in the list and
        /// are skipped when drawing.
        /// </summary>
        private List<HexTile> tiles = new();
        public IReadOnlyList<HexTile> Tiles => tiles.AsReadOnly();

        /// <summary>
        /// Starts true so a new chunk builds on its first rebuild.
        /// </summary>
        public bool IsDirty { get; set; } = true;

        public void Initialize(HexSphere hexSphere, Material[] materials)
        {
            this.hexSphere = hexSphere;
            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();
            // Material slot order must match the submesh order built in RebuildMesh.
            meshRenderer.sharedMaterials = materials;
        }

        public void AddTile(HexTile tile)
        {
            tiles.Add(tile);
            IsDirty = true;
        }

        public void RebuildMesh()
        {
            if (!IsDirty) return;

            if (tiles.Count == 0)
            {
                // With no tiles the mesh is cleared and IsDirty stays set.
                meshFilter.sharedMesh = null;
                return;
            }

            var usedBiomes = hexSphere.GetUsedBiomes();

            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            // One triangle list per used biome; list i becomes submesh i.
            var subTris = new List<int>[usedBiomes.Count];

            for (int i = 0; i < usedBiomes.Count; i++)
                subTris[i] = new List<int>();

            foreach (var tile in tiles)
            {
                // Destroyed tiles add no geometry, leaving the inner sphere visible beneath.
                if (tile.IsDestroyed) continue;

                int index = hexSphere.GetBiomeIndex(tile.Data.Biome);
                if (index >= 0 && index < subTris.Length)
                {
                    AddTileGeometry(tile, verts, uvs, normals, subTris[index]);
                }
            }

            // 16-bit indices reach at most 65535, so larger vertex counts switch to 32-bit.
            var mesh = new Mesh
            {
                name = "Chunk_" + name,
                indexFormat = (verts.Count > 65000) ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16
            };

            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            mesh.SetNormals(normals);
            // Submeshes are set even when empty, so every material slot has a matching submesh.
            mesh.subMeshCount = usedBiomes.Count;

            for (int i = 0; i < usedBiomes.Count; i++)
            {
                mesh.SetTriangles(subTris[i], i);
            }

            mesh.RecalculateBounds();
            // Recomputes normals from the triangles, replacing those from the lists; walls keep
            // flat shading because each quad has its own four vertices.
            mesh.RecalculateNormals();

            // The previous build's mesh is this chunk's own, so it is released.
            if (meshFilter.sharedMesh != null) Destroy(meshFilter.sharedMesh);
            meshFilter.sharedMesh = mesh;
            IsDirty = false;
        }

        private void AddTileGeometry(HexTile tile, List<Vector3> verts, List<Vector2> uvs, List<Vector3> normals, List<int> tris)
        {
            Vector3 normal = tile.Data.CenterPosition.normalized;
            // A tile at base radius 5 with height 1.5 has its top at radius 6.5.
            float r = tile.Data.CenterPosition.magnitude + tile.Data.Height;
            Vector3 centerPos = normal * r;

            // Centre first, then corners, so corner i has index centerIndex + 1 + i; a hexagon
            // adds 7 vertices and 6 fan triangles, a pentagon 6 and 5.
            int centerIndex = verts.Count;
            verts.Add(centerPos);
            uvs.Add(ToUV(centerPos));
            normals.Add(normal);

            int cornerCount = tile.Data.CornerVertices.Count;
            for (int i = 0; i < cornerCount; i++)
            {
                Vector3 dir = tile.Data.CornerVertices[i].normalized;
                verts.Add(dir * r);
                uvs.Add(ToUV(dir * r));
                normals.Add(normal);
            }

            // Top Face
            for (int i = 0; i < cornerCount; i++)
            {
                // Wraps the last corner back to the first to close the fan.
                int next = (i + 1) % cornerCount;
                int c0 = centerIndex + 1 + i;
                int c1 = centerIndex + 1 + next;

                tris.Add(centerIndex);
                tris.Add(c0);
                tris.Add(c1);
            }

            // Sides
            for (int i = 0; i < cornerCount; i++)
            {
                int next = (i + 1) % cornerCount;

                Vector3 dirA = tile.Data.CornerVertices[i].normalized;
                Vector3 dirB = tile.Data.CornerVertices[next].normalized;

                // Find Neighbor Height
                var neighbor = FindNeighborSharingEdge(tile, dirA, dirB);
                // A destroyed neighbour is not drawn, so it hides no wall.
                bool hasNeighbor = neighbor != null && !neighbor.IsDestroyed;

                // If neighbor is LOWER, we show a side.
                // If neighbor is HIGHER, the neighbor renders its own side.
                if (hasNeighbor && neighbor.Data.Height >= tile.Data.Height)
                    continue;

                // A missing or destroyed neighbour drops the wall to the base radius; otherwise a
                // height of 1.5 over a neighbour at 0.5 on base 5 gives a wall from 6.5 down to
                // 5.5.
                float neighborHeight = hasNeighbor ? neighbor.Data.Height : 0f;
                float edgeR = tile.Data.CenterPosition.magnitude + neighborHeight;

                Vector3 vUpperA = dirA * r;
                Vector3 vUpperB = dirB * r;
                Vector3 vLowerA = dirA * edgeR;
                Vector3 vLowerB = dirB * edgeR;

                Vector3 sideNormal = Vector3.Cross(vUpperB - vUpperA, vLowerA - vUpperA).normalized;

                // Each wall gets its own four vertices, so its normal is not shared with the top
                // face.
                int baseIndex = verts.Count;
                verts.Add(vUpperA); uvs.Add(ToUV(vUpperA)); normals.Add(sideNormal);
                verts.Add(vUpperB); uvs.Add(ToUV(vUpperB)); normals.Add(sideNormal);
                verts.Add(vLowerB); uvs.Add(ToUV(vLowerB)); normals.Add(sideNormal);
                verts.Add(vLowerA); uvs.Add(ToUV(vLowerA)); normals.Add(sideNormal);

                tris.Add(baseIndex);
                tris.Add(baseIndex + 2);
                tris.Add(baseIndex + 1);

                tris.Add(baseIndex);
                tris.Add(baseIndex + 3);
                tris.Add(baseIndex + 2);
            }
        }

        private HexTile FindNeighborSharingEdge(HexTile tile, Vector3 c1Dir, Vector3 c2Dir)
        {
            // Corners are compared as unit directions, so different heights still match; 0.01 is
            // the allowed gap between the unit vectors.
            float epsilon = 0.01f;
            foreach (var n in tile.Neighbors)
            {
                bool m1 = false, m2 = false;
                foreach (var v in n.Data.CornerVertices)
                {
                    if (Vector3.Distance(v.normalized, c1Dir) < epsilon) m1 = true;
                    if (Vector3.Distance(v.normalized, c2Dir) < epsilon) m2 = true;
                }
                // Both corners of the edge must be among the neighbour's corners.
                if (m1 && m2) return n;
            }
            return null;
        }

        /// <summary>
        /// Planar projection onto X and Z at 0.1 per unit, ignoring Y: (10, y, 20) maps to (1, 2).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static Vector2 ToUV(Vector3 p)
            => new Vector2(p.x, p.z) * 0.1f;
    }
}
