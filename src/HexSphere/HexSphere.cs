/*
 * Builds a hex-tiled planet surface and answers tile queries on it. GenerateComponent needs
 * InitializeComponent to have run first, for the collider. It draws three noise offsets from the
 * shared random source, clears old children and gets tile data from HexSphereGenerator;
 * PrepareTiles then turns that data into HexTile objects with biomes and stepped heights.
 * Neighbours are then linked, tiles are grouped into spatial chunks that own the meshes, an inner
 * sphere is added and biome populators run in batches. Afterwards RefreshTileVisuals flags chunks
 * and LateUpdate rebuilds them, while lookup, neighbour and nearest-tile queries read the tile
 * dictionary and the chunks.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using ZenleVia.UnityUtils.Common.Attributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [RequireComponent(typeof(SphereCollider))]
    public class HexSphere : NetworkBehaviour, IPlanetComponent
    {
        [Header("Generation Settings")]
        [SerializeField, Range(0, 10f)] private int subdivisions = 3;
        /// <summary>
        /// Edge length of the cubic grid cells that group tiles into chunks; see
        /// GetChunkCoordinate.
        /// </summary>
        [SerializeField] private float chunkSize = 3f;
        [field: SerializeField] public float Radius { get; private set; } = 5f;

        [Header("Biomes")]
        [SerializeField] private BiomeEntry[] biomes = Array.Empty<BiomeEntry>();
        /// <summary>
        /// World units per integer height level: a tile at level 3 with a step of 0.5 sits 1.5
        /// above its base radius.
        /// </summary>
        [SerializeField] private float stepHeight = 0.5f;

        [Header("Terrain Noise")]
        [InlineInspector, SerializeField] private NoiseProfile noiseProfile;

        [SerializeField] private Material innerSphereMat;

        private HexSphereGenerator generator;
        /// <summary>
        /// Every tile keyed by its data ID, filled by PrepareTiles; null until GenerateComponent
        /// runs.
        /// </summary>
        private Dictionary<int, HexTile> tilesLookup;
        private NetworkPlanet planet;
        private SphereCollider sphereCollider;

        /// <summary>
        /// Chunks keyed by grid cell; only cells that hold at least one tile centre get an entry.
        /// </summary>
        private readonly Dictionary<Vector3Int, HexSphereChunk> chunks = new();
        /// <summary>
        /// Distinct biomes of the current tiles; a biome's position in this list is its material
        /// slot and submesh index in every chunk.
        /// </summary>
        private List<BiomeDefinition> usedBiomesCache;
        private Dictionary<BiomeDefinition, int> biomeToIndex;
        /// <summary>
        /// Per-biome tile lists in ascending ID order, used for random picks.
        /// </summary>
        private Dictionary<BiomeDefinition, List<HexTile>> tilesByBiome;

        /// <summary>
        /// Shared random source from the last generation; biome assignment and populators draw from
        /// it after the noise offsets, so the order of draws fixes the result for a given seed.
        /// </summary>
        public System.Random Rng { get; private set; }
        public IReadOnlyDictionary<int, HexTile> TilesLookup => tilesLookup;
        public IEnumerable<HexTile> Tiles => tilesLookup.Values;

        /// <summary>
        /// Must run before GenerateComponent, which writes the collider radius.
        /// </summary>
        public void InitializeComponent(NetworkPlanet planet)
        {
            this.planet = planet;
            sphereCollider = GetComponent<SphereCollider>();
        }

        public HexTile GetTile(int id)
        {
            // An unknown ID leaves tile at its default, so this returns null.
            tilesLookup.TryGetValue(id, out HexTile tile);
            return tile;
        }

        public HexTile GetRandomTileOfBiome(BiomeDefinition biome, System.Random rng)
        {
            // Returns null before generation or for a biome with no tiles.
            if (tilesByBiome == null || !tilesByBiome.TryGetValue(biome, out var tiles) || tiles.Count == 0)
                return null;

            // Next(n) yields 0 to n-1, so any tile of the biome can be picked; because the list is
            // in ID order, the same rng state picks the same tile.
            var index = rng.Next(tiles.Count);
            return tiles[index];
        }

        public bool TryGetTile(int id, out HexTile tile)
        {
            return tilesLookup.TryGetValue(id, out tile);
        }

        public void GenerateComponent(System.Random rng, bool isServer)
        {
            Rng = rng;

            // Nine draws in a fixed order, each in -10000 to 9999, shift the three noise fields so
            // different seeds sample different regions; they come before any other draw on this
            // rng.
            var heightOffset = new Vector3(rng.Next(-10000, 10000), rng.Next(-10000, 10000), rng.Next(-10000, 10000));
            var temperatureOffset = new Vector3(rng.Next(-10000, 10000), rng.Next(-10000, 10000), rng.Next(-10000, 10000));
            var moistureOffset = new Vector3(rng.Next(-10000, 10000), rng.Next(-10000, 10000), rng.Next(-10000, 10000));

            var noiseOffsets = (heightOffset, temperatureOffset, moistureOffset);

            if (Application.isPlaying)
            {
                // Removes chunks, labels and the inner sphere left by an earlier generation.
                foreach (Transform t in transform)
                    Destroy(t.gameObject);
            }
            else
            {
                // Edit mode destroys at once, so children are collected first rather than removed
                // while the transform is being enumerated.
                var list = new List<GameObject>();
                foreach (Transform t in transform)
                    list.Add(t.gameObject);

                list.ForEach(DestroyImmediate);
            }

            tilesLookup = new Dictionary<int, HexTile>();
            generator = new HexSphereGenerator();
            var tileDataList = generator.Generate(subdivisions, Radius);
            PrepareTiles(tileDataList, noiseOffsets);

            // Neighbours are linked only after every tile is in tilesLookup, because the lookup
            // resolves neighbour IDs; the chunk meshes built next read these arrays for their side
            // walls.
            foreach (var tile in tilesLookup.Values)
            {
                tile.SetNeighbors(GetOrderedNeighbors(tile));
            }

            sphereCollider.radius = Radius;

            InitializeChunks();
            GenerateInnerSphere();

            // Population runs over later frames, so callers must not assume populators have
            // finished when this method returns. Edit mode runs no coroutines, so it populates at once.
            if (Application.isPlaying)
                StartCoroutine(PopulateCoroutine());
            else
                for (var populate = PopulateCoroutine(); populate.MoveNext();) { }
        }

        private void InitializeChunks()
        {
            // Regeneration starts from an empty chunk map; the old chunk objects were destroyed
            // with the other children.
            chunks.Clear();

            // Precompute Biomes and Indices
            usedBiomesCache = tilesLookup.Values.Select(t => t.Data.Biome).Distinct().ToList();
            // Slot i of this array and submesh i of every chunk mesh both belong to
            // usedBiomesCache[i].
            var materials = new Material[usedBiomesCache.Count];
            biomeToIndex = new Dictionary<BiomeDefinition, int>();

            for (int i = 0; i < usedBiomesCache.Count; i++)
            {
                materials[i] = usedBiomesCache[i].SurfaceMaterial;
                biomeToIndex[usedBiomesCache[i]] = i;
            }

            // Group tiles into chunks
            foreach (var tile in tilesLookup.Values)
            {
                var coord = GetChunkCoordinate(tile.Data.CenterPosition);
                if (!chunks.TryGetValue(coord, out var chunk))
                {
                    // Chunks are created only when the first tile lands in their cell.
                    chunk = CreateChunk(coord, materials);
                    chunks.Add(coord, chunk);
                }
                chunk.AddTile(tile);
            }

            // Initial Mesh Build
            foreach (var chunk in chunks.Values)
            {
                // AddTile leaves each chunk dirty, so this first rebuild always produces geometry.
                chunk.RebuildMesh();
            }
        }

        private HexSphereChunk CreateChunk(Vector3Int coord, Material[] mats)
        {
            var go = new GameObject($"Chunk_{coord}");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.layer = gameObject.layer;

            var chunk = go.AddComponent<HexSphereChunk>();
            chunk.Initialize(this, mats);
            return chunk;
        }

        /// <summary>
        /// Floors each axis after dividing by chunkSize, so negative values round down: with
        /// chunkSize 3, (4.2, -0.5, 7) falls in cell (1, -1, 2).
        /// </summary>
        private Vector3Int GetChunkCoordinate(Vector3 pos)
        {
            return new Vector3Int(
                Mathf.FloorToInt(pos.x / chunkSize),
                Mathf.FloorToInt(pos.y / chunkSize),
                Mathf.FloorToInt(pos.z / chunkSize)
            );
        }

        public List<BiomeDefinition> GetUsedBiomes() => usedBiomesCache;

        public int GetBiomeIndex(BiomeDefinition biome)
        {
            // An unknown biome falls back to slot 0, the first material.
            return biomeToIndex.TryGetValue(biome, out int index) ? index : 0;
        }

        /// <summary>
        /// Side walls depend on neighbour heights, so a change to one tile can alter walls drawn by
        /// adjacent chunks; this only flags chunks, and LateUpdate does the rebuild.
        /// </summary>
        public void RefreshTileVisuals(HexTile tile)
        {
            // Refresh tile's own chunk
            var tileChunkCoord = GetChunkCoordinate(tile.Data.CenterPosition);
            if (chunks.TryGetValue(tileChunkCoord, out var tileChunk))
            {
                tileChunk.IsDirty = true;
            }

            // Refresh neighbor chunks
            foreach (var neighbor in tile.Neighbors)
            {
                var neighborChunkCoord = GetChunkCoordinate(neighbor.Data.CenterPosition);
                // The tile's own chunk is already flagged.
                if (neighborChunkCoord != tileChunkCoord && chunks.TryGetValue(neighborChunkCoord, out var neighborChunk))
                {
                    neighborChunk.IsDirty = true;
                }
            }
        }

        private void LateUpdate()
        {
            // Efficient batched rebuild at end of frame
            foreach (var chunk in chunks.Values)
            {
                // Several changes in one frame cost one rebuild per chunk.
                if (chunk.IsDirty) chunk.RebuildMesh();
            }
        }

        private void PrepareTiles(List<TileData> tileDataList, (Vector3, Vector3, Vector3) noiseOffsets)
        {
            // With no biomes the method returns before creating tiles, leaving tilesLookup empty
            // and tilesByBiome null.
            if (biomes == null || biomes.Length == 0)
            {
                Debug.LogError("No biomes defined!");
                return;
            }

            var heightSettings = noiseProfile.HeightNoise;
            heightSettings.offset = noiseOffsets.Item1;
            var tempSettings = noiseProfile.TemperatureNoise;
            tempSettings.offset = noiseOffsets.Item2;
            var moistureSettings = noiseProfile.MoistureNoise;
            moistureSettings.offset = noiseOffsets.Item3;

            // Highest upper bound over all biomes, at least 1; height noise is scaled to 0 through
            // maxHeight - 1 levels.
            int maxHeight = Mathf.Max(1, biomes.Max(b => b.Biome.BiomeHeightRange.y));
            var heightValues = new Dictionary<TileData, float>(tileDataList.Count);
            var tempValues = new Dictionary<TileData, float>(tileDataList.Count);
            var moistureValues = new Dictionary<TileData, float>(tileDataList.Count);

            foreach (var tile in tileDataList)
            {
                // Noise is sampled on the unit sphere, so the planet radius does not change the
                // pattern.
                var sampleVector = tile.CenterPosition.normalized;

                // InverseLerp clamps noise from -strength..strength into 0..1: with strength 2, a
                // sample of 1 gives 0.75.
                heightValues[tile] = Mathf.InverseLerp(-heightSettings.strength, heightSettings.strength,
                    Noise.Evaluate(sampleVector, heightSettings));
                tempValues[tile] = Mathf.InverseLerp(-tempSettings.strength, tempSettings.strength,
                    Noise.Evaluate(sampleVector, tempSettings));
                moistureValues[tile] = Mathf.InverseLerp(-moistureSettings.strength, moistureSettings.strength,
                    Noise.Evaluate(sampleVector, moistureSettings));
            }

            // Must run before the height loop, which reads each tile's assigned biome.
            BiomeAssigner.AssignBiomesWithPercentages(tileDataList, biomes, tempValues, moistureValues, Rng);

            foreach (var data in tileDataList)
            {
                var biome = data.Biome;
                int minHeight = biome.BiomeHeightRange.x;
                int biomeMaxHeight = biome.BiomeHeightRange.y;

                // Example: maxHeight 5 and a normalised height of 0.75 give 3 levels; a biome
                // limited to 0..2 clamps that to 2, which becomes 1.0 with a step height of 0.5.
                float heightValue = Mathf.Clamp(heightValues[data] * (maxHeight - 1), minHeight, biomeMaxHeight);
                data.Height = Mathf.RoundToInt(heightValue) * stepHeight;

                var tile = new HexTile(data, planet);
                tilesLookup.Add(data.ID, tile);

                // Each tile gets a faint ID label at its position, parented to the sphere.
                var txt = TextMeshUtils.CreateWorldText(
                    text: data.ID.ToString(),
                    parent: transform,
                    localPosition: tile.LocalPosition,
                    fontSize: 3f,
                    color: new Color(0, 0, 0, 0.35f),
                    anchor: TMPro.TextAlignmentOptions.Center,
                    sortingOrder: 10000,
                    name: $"TileID_{data.ID}"
                );
                // Forward points into the planet, so the label's face is seen from outside.
                txt.transform.rotation = Quaternion.LookRotation(-tile.Normal, Vector3.up);
            }

            tilesByBiome = new Dictionary<BiomeDefinition, List<HexTile>>();
            // Ordering by ID gives each biome list a fixed order independent of dictionary
            // enumeration, which keeps GetRandomTileOfBiome picks repeatable.
            foreach (var tile in tilesLookup.Values.OrderBy(t => t.Data.ID))
            {
                var b = tile.Data.Biome;
                if (!tilesByBiome.TryGetValue(b, out var list))
                {
                    list = new List<HexTile>();
                    tilesByBiome[b] = list;
                }
                list.Add(tile);
            }
        }

        private IEnumerator PopulateCoroutine()
        {
            // Yields after every 50 tiles, so 120 tiles finish in the third frame; in edit mode
            // the caller drains every step at once.
            int batchSize = 50;
            int count = 0;

            foreach (var tile in tilesLookup.Values)
            {
                // Tiles with no biome or no populator still count toward the batch.
                if (tile.Data.Biome != null && tile.Data.Biome.Populator != null)
                {
                    // Run populator
                    tile.Data.Biome.Populator.Populate(tile, planet, Rng);
                }

                count++;
                if (count >= batchSize)
                {
                    count = 0;
                    yield return null; // Wait a frame
                }
            }
        }

        private void GenerateInnerSphere()
        {
            // A plain sphere at the tiles' base radius, so a destroyed tile shows a core, not a hole.
            var innerSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            innerSphere.name = "InnerSphere";
            // Raycasts must keep hitting the planet's own collider and its tiles.
            DestroyImmediate(innerSphere.GetComponent<Collider>());
            // Parented without keeping world position, so it sits at the planet's centre.
            innerSphere.transform.SetParent(transform, false);
            // The primitive sphere has diameter 1, so a scale of twice the radius gives it the
            // tiles' base radius.
            innerSphere.transform.localScale = Vector3.one * (Radius * 2f);
            if (innerSphereMat != null)
                innerSphere.GetComponent<MeshRenderer>().material = innerSphereMat;
        }

        /// <summary>
        /// Sorts neighbours by angle around the tile's outward normal, measured from the first
        /// neighbour, which gets angle 0 and stays first; other angles are mapped from -180..180
        /// into 0..360 so the order goes once around the tile.
        /// </summary>
        public HexTile[] GetOrderedNeighbors(HexTile tile)
        {
            Vector3 center = tile.Data.CenterPosition;
            Vector3 normal = center.normalized;

            HexTile[] neighbors = GetNeighbors(tile);
            HexTile refNeighbor = neighbors.FirstOrDefault(n => n != null);
            // A tile with no live neighbours gets an empty array.
            if (refNeighbor == null) return new HexTile[0];

            // Directions are projected onto the tile's tangent plane so the curvature does not
            // skew the angles.
            Vector3 refDir = Vector3.ProjectOnPlane(refNeighbor.Data.CenterPosition - center, normal).normalized;

            return neighbors.OrderBy(neighbor =>
            {
                Vector3 dir = Vector3.ProjectOnPlane(neighbor.Data.CenterPosition - center, normal).normalized;
                float angle = Vector3.SignedAngle(refDir, dir, normal);
                return (angle + 360f) % 360f;
            }).ToArray();
        }

        /// <summary>
        /// Breadth-first walk mapping each reachable tile to its ring distance, start tile
        /// excluded: with maxDepth 2, direct neighbours get 1 and their unseen neighbours get 2.
        /// </summary>
        public Dictionary<HexTile, int> GetNeighborsWithDepth(HexTile tile, int maxDepth)
        {
            var result = new Dictionary<HexTile, int>();
            if (tile == null || maxDepth <= 0) return result;

            var visited = new HashSet<int>();
            var queue = new Queue<(HexTile, int)>();

            visited.Add(tile.Data.ID);
            queue.Enqueue((tile, 0));

            while (queue.Count > 0)
            {
                var (current, depth) = queue.Dequeue();
                // Tiles at the limit stay in the result but are not expanded.
                if (depth >= maxDepth) continue;

                foreach (var nId in current.Data.NeighbourIds)
                {
                    // IDs are marked visited before the destroyed check, so destroyed tiles are
                    // never expanded and block paths through them.
                    if (!visited.Add(nId)) continue;

                    if (!tilesLookup.TryGetValue(nId, out var neighbor))
                        continue;

                    if (neighbor.IsDestroyed)
                        continue;

                    int newDepth = depth + 1;
                    result[neighbor] = newDepth;
                    queue.Enqueue((neighbor, newDepth));
                }
            }

            return result;
        }

        public HexTile[] GetNeighbors(HexTile tile, int depth = 1)
        {
            if (tile == null || depth <= 0)
                return Array.Empty<HexTile>();

            // Depth 1 skips the search and reads the neighbour ID list directly, dropping unknown
            // and destroyed tiles.
            if (depth == 1)
            {
                var neighborTiles = new List<HexTile>();
                foreach (var nId in tile.Data.NeighbourIds)
                {
                    if (tilesLookup.TryGetValue(nId, out var neighbor) && !neighbor.IsDestroyed)
                        neighborTiles.Add(neighbor);
                }
                return neighborTiles.ToArray();
            }

            return GetNeighborsWithDepth(tile, depth).Keys.ToArray();
        }

        private List<HexSphereChunk> chunkCandidates = new List<HexSphereChunk>();
        private List<float> candidateDistances = new List<float>();

        /// <summary>
        /// Keeps the count chunks nearest to worldPosition by replacing the farthest candidate each
        /// time. The returned list is a reused field, so each call overwrites the previous result.
        /// </summary>
        private List<HexSphereChunk> GetClosestChunks(Vector3 worldPosition, int count)
        {
            chunkCandidates.Clear();
            candidateDistances.Clear();

            foreach (var chunk in chunks.Values)
            {
                // Squared distance keeps the same ordering as true distance without a square root.
                float dist = (chunk.transform.GetObjectCenter() - worldPosition).sqrMagnitude;

                if (chunkCandidates.Count < count)
                {
                    chunkCandidates.Add(chunk);
                    candidateDistances.Add(dist);
                }
                else
                {
                    // Once the list is full, the farthest candidate is found by a linear scan and
                    // is replaced only if the new chunk is nearer.
                    int maxIndex = 0;
                    float maxDist = candidateDistances[0];
                    for (int i = 1; i < candidateDistances.Count; i++)
                    {
                        if (candidateDistances[i] > maxDist)
                        {
                            maxDist = candidateDistances[i];
                            maxIndex = i;
                        }
                    }

                    if (dist < maxDist)
                    {
                        chunkCandidates[maxIndex] = chunk;
                        candidateDistances[maxIndex] = dist;
                    }
                }
            }

            return chunkCandidates;
        }

        public HexTile GetClosestTile(Vector3 worldPosition)
        {
            if (tilesLookup == null || tilesLookup.Count == 0)
                return null;

            // Only the three nearest chunks are searched, so the result is the best tile among
            // their tiles rather than over the whole planet.
            var closestChunks = GetClosestChunks(worldPosition, 3);
            var closestTiles = new List<HexTile>();

            foreach (var chunk in closestChunks)
            {
                closestTiles.AddRange(chunk.Tiles);
            }

            if (closestTiles.Count == 0)
                return null;

            // Tiles are compared by direction from the planet centre in local space, so the
            // point's height above the surface does not matter.
            Vector3 localPos = transform.InverseTransformPoint(worldPosition);
            Vector3 dir = localPos.normalized;

            HexTile closest = null;
            // Below -1, the smallest dot of two unit vectors, so the first tile always becomes the
            // initial best.
            float bestDot = -2f;

            foreach (var tile in closestTiles)
            {
                Vector3 tileDir = tile.Data.CenterPosition.normalized;
                float dot = Vector3.Dot(dir, tileDir);

                // A larger dot means a smaller angle between the point's direction and the tile
                // centre.
                if (dot > bestDot)
                {
                    bestDot = dot;
                    closest = tile;
                }
            }

            return closest;
        }
    }
}
