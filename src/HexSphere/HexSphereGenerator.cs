/*
 * Builds a sphere of polygon tiles as the dual of a subdivided icosahedron. Generate must run the
 * steps in order because they share the vertex list, the triangle list and the midpoint cache, and
 * CreateBaseIcosahedron resets all three on each call. It subdivides the 20 base faces, pushes the
 * vertices onto the sphere, makes one tile per vertex with corners at the centroids of the
 * surrounding triangles, then renumbers the tiles breadth-first from the top. With n subdivisions
 * there are 10·4^n+2 tiles: twelve pentagons and hexagons for the rest, so n = 1 gives 42 tiles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class HexSphereGenerator
    {
        /// <summary>
        /// Holds three indices into vertices; Subdivide keeps the winding each face was created
        /// with.
        /// </summary>
        private struct Triangle
        {
            public int v1, v2, v3;
            public Triangle(int v1, int v2, int v3)
            {
                this.v1 = v1;
                this.v2 = v2;
                this.v3 = v3;
            }
        }

        private List<Vector3> vertices;
        private List<Triangle> triangles;
        /// <summary>
        /// Maps an unordered vertex pair to the index of its midpoint vertex, so the two triangles
        /// that share an edge reuse one new vertex.
        /// </summary>
        private Dictionary<long, int> midpointCache;

        public List<TileData> Generate(int subdivisions, float radius)
        {
            CreateBaseIcosahedron();
            for (int i = 0; i < subdivisions; i++)
            {
                Subdivide();
            }
            ProjectToSphere(radius);
            List<TileData> tiles = CreateDualMesh(radius);
            ReassignTileIds(tiles);
            return tiles;
        }

        private void CreateBaseIcosahedron()
        {
            vertices = new List<Vector3>();
            triangles = new List<Triangle>();
            midpointCache = new Dictionary<long, int>();

            // The golden ratio, about 1.618; the points (±1, ±phi, 0) and their cyclic
            // permutations are the corners of a regular icosahedron.
            float phi = (1.0f + Mathf.Sqrt(5.0f)) / 2.0f;

            // Create 12 vertices of a icosahedron
            vertices.Add(new Vector3(-1, phi, 0).normalized);
            vertices.Add(new Vector3(1, phi, 0).normalized);
            vertices.Add(new Vector3(-1, -phi, 0).normalized);
            vertices.Add(new Vector3(1, -phi, 0).normalized);
            vertices.Add(new Vector3(0, -1, phi).normalized);
            vertices.Add(new Vector3(0, 1, phi).normalized);
            vertices.Add(new Vector3(0, -1, -phi).normalized);
            vertices.Add(new Vector3(0, 1, -phi).normalized);
            vertices.Add(new Vector3(phi, 0, -1).normalized);
            vertices.Add(new Vector3(phi, 0, 1).normalized);
            vertices.Add(new Vector3(-phi, 0, -1).normalized);
            vertices.Add(new Vector3(-phi, 0, 1).normalized);

            // Create 20 triangles faces using the created indexes
            triangles.Add(new Triangle(0, 11, 5));
            triangles.Add(new Triangle(0, 5, 1));
            triangles.Add(new Triangle(0, 1, 7));
            triangles.Add(new Triangle(0, 7, 10));
            triangles.Add(new Triangle(0, 10, 11));
            triangles.Add(new Triangle(1, 5, 9));
            triangles.Add(new Triangle(5, 11, 4));
            triangles.Add(new Triangle(11, 10, 2));
            triangles.Add(new Triangle(10, 7, 6));
            triangles.Add(new Triangle(7, 1, 8));
            triangles.Add(new Triangle(3, 9, 4));
            triangles.Add(new Triangle(3, 4, 2));
            triangles.Add(new Triangle(3, 2, 6));
            triangles.Add(new Triangle(3, 6, 8));
            triangles.Add(new Triangle(3, 8, 9));
            triangles.Add(new Triangle(4, 9, 5));
            triangles.Add(new Triangle(2, 4, 11));
            triangles.Add(new Triangle(6, 2, 10));
            triangles.Add(new Triangle(8, 6, 7));
            triangles.Add(new Triangle(9, 8, 1));
        }

        /// <summary>
        /// Splits each triangle into three corner triangles and one middle triangle, which
        /// multiplies the face count by four. Midpoints are not normalized, so every vertex stays
        /// on a flat face of the base icosahedron until ProjectToSphere.
        /// </summary>
        private void Subdivide()
        {
            var newTriangles = new List<Triangle>();
            foreach (var tri in triangles)
            {
                int a = GetMidpoint(tri.v1, tri.v2);
                int b = GetMidpoint(tri.v2, tri.v3);
                int c = GetMidpoint(tri.v3, tri.v1);

                newTriangles.Add(new Triangle(tri.v1, a, c));
                newTriangles.Add(new Triangle(tri.v2, b, a));
                newTriangles.Add(new Triangle(tri.v3, c, b));
                newTriangles.Add(new Triangle(a, b, c));
            }
            triangles = newTriangles;
        }

        private int GetMidpoint(int v1, int v2)
        {
            long smallerIndex = Mathf.Min(v1, v2);
            long greaterIndex = Mathf.Max(v1, v2);
            // The smaller index goes into the high 32 bits, so both orders of an edge give one
            // key: (11, 5) and (5, 11) both give 5·2^32 + 11 = 21474836491.
            long key = (smallerIndex << 32) + greaterIndex;

            if (midpointCache.TryGetValue(key, out int ret))
            {
                return ret;
            }

            Vector3 midVertex = (vertices[v1] + vertices[v2]) / 2.0f;
            int newIndex = vertices.Count;
            vertices.Add(midVertex);

            midpointCache.Add(key, newIndex);
            return newIndex;
        }

        private void ProjectToSphere(float radius)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i] = vertices[i].normalized * radius;
            }
        }

        private List<TileData> CreateDualMesh(float radius)
        {
            var tiles = new List<TileData>();

            // Create a tile for each original vertex
            for (int i = 0; i < vertices.Count; i++)
            {
                // Here a tile's ID equals its vertex index, so tiles[index] finds a tile by ID
                // until ReassignTileIds renumbers the tiles.
                tiles.Add(new TileData { ID = i, CenterPosition = vertices[i] });
            }

            var cornerMap = new Dictionary<int, List<Vector3>>();

            // Build neighbor and corner info from triangles
            foreach (var tri in triangles)
            {
                // The face centroid is used as a tile corner; it lies inside the sphere until
                // rescaled below.
                Vector3 faceCenter = (vertices[tri.v1] + vertices[tri.v2] + vertices[tri.v3]) / 3.0f;
                // Each vertex collects the centroid of every triangle that touches it: five for
                // the twelve base vertices and six for all others.
                AddValueToDict(cornerMap, tri.v1, faceCenter);
                AddValueToDict(cornerMap, tri.v2, faceCenter);
                AddValueToDict(cornerMap, tri.v3, faceCenter);

                // Each edge is seen from both of its triangles; AddNeighbor drops the repeat, so
                // each tile ends up with one ID per adjacent vertex.
                AddNeighbor(tiles[tri.v1], tiles[tri.v2].ID);
                AddNeighbor(tiles[tri.v1], tiles[tri.v3].ID);
                AddNeighbor(tiles[tri.v2], tiles[tri.v1].ID);
                AddNeighbor(tiles[tri.v2], tiles[tri.v3].ID);
                AddNeighbor(tiles[tri.v3], tiles[tri.v1].ID);
                AddNeighbor(tiles[tri.v3], tiles[tri.v2].ID);
            }

            // Sort the corners of each tile to form a proper polygon
            foreach (var tileData in tiles)
            {
                Vector3 tilePole = tileData.CenterPosition.normalized;
                List<Vector3> corners = cornerMap[tileData.ID];
                // Orders the corners by signed angle around the tile's outward axis, measured from
                // the first unsorted corner after both are projected onto the tangent plane, which
                // walks the corners around the tile. corners[0] in the lambda still reads the
                // unsorted list, because ToList computes every key before the assignment.
                corners = corners.OrderBy(c => Vector3.SignedAngle(Vector3.ProjectOnPlane(corners[0] - tileData.CenterPosition, tilePole), Vector3.ProjectOnPlane(c - tileData.CenterPosition, tilePole), tilePole)).ToList();
                for (int i = 0; i < corners.Count; i++)
                {
                    // Moves each corner out to the sphere radius, so tile corners and tile centers
                    // lie on the same surface.
                    tileData.CornerVertices.Add(corners[i].normalized * radius);
                }
            }

            return tiles;
        }

        private void AddValueToDict<TKey, TValue>(Dictionary<TKey, List<TValue>> dict, TKey key, TValue value)
        {
            if (!dict.ContainsKey(key)) dict[key] = new List<TValue>();
            dict[key].Add(value);
        }

        private void AddNeighbor(TileData tile, int neighborId)
        {
            if (!tile.NeighbourIds.Contains(neighborId)) tile.NeighbourIds.Add(neighborId);
        }

        /// <summary>
        /// Starts from the tile with the highest y; with at least one subdivision this is the
        /// midpoint of base vertices 0 and 1, which projects to (0, radius, 0). Ties keep list
        /// order, because OrderByDescending is stable.
        /// </summary>
        private void ReassignTileIds(List<TileData> tiles)
        {
            // Find starting tile at the north pole
            var startTile = tiles.OrderByDescending(t => t.CenterPosition.normalized.y).First();

            var queue = new Queue<TileData>();
            var visited = new HashSet<int>();
            var idMap = new Dictionary<int, int>();

            queue.Enqueue(startTile);
            visited.Add(startTile.ID);
            int newIdCounter = 0;

            while (queue.Count > 0)
            {
                var currentTile = queue.Dequeue();
                idMap[currentTile.ID] = newIdCounter;
                newIdCounter++;

                // Neighbours are enqueued in ascending old ID, so the numbering is the same on
                // every run with the same subdivisions. tiles[neighborId] relies on old IDs still
                // matching list positions.
                foreach (int neighborId in currentTile.NeighbourIds.OrderBy(x => x))
                {
                    if (!visited.Contains(neighborId))
                    {
                        visited.Add(neighborId);
                        queue.Enqueue(tiles[neighborId]);
                    }
                }
            }

            // Only the IDs change: the list keeps vertex order, so afterwards tiles[i].ID is
            // generally not i.
            foreach (var tile in tiles)
            {
                tile.ID = idMap[tile.ID];
                List<int> newIds = new();
                for (int i = 0; i < tile.NeighbourIds.Count; i++) newIds.Add(idMap[tile.NeighbourIds[i]]);
                newIds.Sort();
                tile.NeighbourIds = newIds;
            }
        }
    }
}
