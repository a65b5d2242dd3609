/*
 * Places resource content on a planet, on the server only. A generation request returns at once.
 * One frame later, each config's requested count is split into clusters, and each cluster tries up
 * to 50 random root tiles of the target biome. From each root it grows a connected set through
 * randomly chosen valid neighbours, and the content prefab is instantiated on every tile of the
 * first set that reaches the target size.
 */
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory {
    /// <summary>
    /// Generates resources on a planet based on defined configurations and biomes.
    /// </summary>
    public class PlanetResourceGenerator : IPlanetComponent {
        [Serializable]
        public struct ResourceConfig {
            public TileContentDefinition FeatureDefinition;   // Content definition to place on tiles
            public BiomeDefinition Biome;                     // Target biome for resource placement
            public int count;                                 // Number of resources to generate
            public int clusterSize;                           // Size of clusters to group resources
            public enum ResourceLocation { Anywhere, Inland, Edge }

            /// <summary>
            /// Null when the definition holds no value, which makes GenerateResources skip that
            /// config.
            /// </summary>
            public readonly NetworkTileContentBase Prefab => FeatureDefinition.Value?.Prefab;
            public ResourceLocation resourceLocation;
        }

        private NetworkPlanet planet;
        private HexSphere.HexSphere hexSphere;
        private ResourceConfig[] resourceConfigs;

        public PlanetResourceGenerator(ResourceConfig[] resourceConfigs) {
            this.resourceConfigs = resourceConfigs;
        }

        /// <summary>
        /// Must run before GenerateComponent, because generation reads hexSphere; NetworkPlanet
        /// calls it in Awake after setting its HexSphere property.
        /// </summary>
        public void InitializeComponent(NetworkPlanet planet) {
            this.planet = planet;
            hexSphere = planet.HexSphere;
        }

        public void GenerateComponent(System.Random rng, bool isServer) {
            if (!isServer) return; // Server-only

            GenerateResources(rng);
        }

        /// <summary>
        /// Asynchronously generates resources based on configurations.
        /// </summary>
        /// <param name="rng">Random number generator.</param>
        private async void GenerateResources(System.Random rng) {
            // GenerateResources is async void, so GenerateComponent returns before any placement
            // and nothing awaits the rest.
            await Awaitable.NextFrameAsync();

            foreach (var resourceCfg in resourceConfigs) {
                if (resourceCfg.Prefab == null) {
                    DLogger.LogWarning($"Resource {resourceCfg.FeatureDefinition} has no prefab assigned. Skipping.");
                    continue;
                }

                int resourcesSpawned = 0;

                // For count 10 and clusterSize 4, this gives ceil(2.5) = 3 clusters with targets
                // 4, 4 and 2.
                int clustersToGenerate = Mathf.CeilToInt((float)resourceCfg.count / resourceCfg.clusterSize);

                for (int cluster = 0; cluster < clustersToGenerate; cluster++) {
                    // Determine how many resources this cluster should have
                    int targetCount = Mathf.Min(resourceCfg.clusterSize, resourceCfg.count - resourcesSpawned);
                    HexTile[] clusterTiles = null;

                    const int maxTileSelectionAttempts = 50;
                    for (int attempt = 0; attempt < maxTileSelectionAttempts; attempt++) {
                        // Pick a random root candidate in the target biome
                        HexTile rootCandidate = hexSphere.GetRandomTileOfBiome(resourceCfg.Biome, rng);

                        if (rootCandidate == null) continue;

                        if (TrySelectTiles(targetCount, rootCandidate, resourceCfg, rng, out clusterTiles))
                            break; // Found a valid cluster
                    }

                    // TrySelectTiles leaves the array null on failure, so null here means every
                    // attempt failed and the cluster is skipped.
                    if (clusterTiles != null && clusterTiles.Length > 0) {
                        GenerateCluster(clusterTiles, resourceCfg, rng);
                        resourcesSpawned += clusterTiles.Length;
                    }

                    clusterTiles = null;
                }
            }
        }

        /// <summary>
        /// Succeeds only when the grown set holds exactly resourceCount tiles; with a count of 1
        /// the loop never runs and the valid source tile alone is returned.
        /// </summary>
        private bool TrySelectTiles(int resourceCount, HexTile sourceTile, ResourceConfig cfg, System.Random rng, out HexTile[] tiles) {
            tiles = null;

            if (!IsValidForLocation(sourceTile, cfg)) return false;

            List<HexTile> selectedTiles = new List<HexTile> { sourceTile };
            // The frontier starts as the source's neighbours; only tiles that pass validation add
            // their own neighbours, so the cluster stays connected through valid tiles.
            List<HexTile> candidates = new List<HexTile>(sourceTile.Neighbors);

            while (selectedTiles.Count < resourceCount && candidates.Count > 0) {
                int index = rng.Next(candidates.Count);
                HexTile t = candidates[index];
                candidates.RemoveAt(index);

                if (selectedTiles.Contains(t)) continue;

                if (IsValidForLocation(t, cfg)) {
                    selectedTiles.Add(t);
                    foreach (var n in t.Neighbors) {
                        if (!selectedTiles.Contains(n) && !candidates.Contains(n))
                            candidates.Add(n);
                    }
                }
            }

            // A smaller set means the frontier ran dry; it is discarded and the caller tries
            // another root.
            if (selectedTiles.Count == resourceCount) {
                tiles = selectedTiles.ToArray();
                return true;
            }

            return false;
        }

        private bool IsValidForLocation(HexTile tile, ResourceConfig cfg) {
            if (tile.Data.Biome != cfg.Biome) return false;

            bool valid = cfg.Prefab.CanPlace(tile);

            if (valid) {
                // Inland needs every neighbour in the biome, and Edge needs at least one outside
                // it. A tile with no neighbours passes Inland and fails Edge, since All is true
                // and Any is false on an empty sequence. Any other enum value is rejected.
                valid &= cfg.resourceLocation switch {
                    ResourceConfig.ResourceLocation.Inland => tile.Neighbors.All(t => t.Data.Biome == cfg.Biome),
                    ResourceConfig.ResourceLocation.Edge => tile.Neighbors.Any(t => t.Data.Biome != cfg.Biome),
                    ResourceConfig.ResourceLocation.Anywhere => true,
                    _ => false
                };
            }

            return valid;
        }

        /// <summary>
        /// Generates a cluster of resources on the given tiles.
        /// </summary>
        /// <param name="targetTiles">Tiles to place resources on.</param>
        /// <param name="cfg">Resource configuration.</param>
        /// <param name="rng">Random number generator.</param>
        private void GenerateCluster(HexTile[] targetTiles, ResourceConfig cfg, System.Random rng) {
            // Place resources
            foreach (var t in targetTiles) {
                if (t != null) {
                    PlaceFeature(t, cfg);
                }
            }
        }

        /// <summary>
        /// Places a resource prefab on a tile and updates its content state.
        /// </summary>
        /// <param name="tile">Tile to place the resource on.</param>
        /// <param name="cfg">Resource configuration.</param>
        private void PlaceFeature(HexTile tile, ResourceConfig cfg) {
            // The instance is parented under the tile's planet, initialized with the definition's
            // ID, and then placed with this context.
            var ctx = cfg.Prefab.MakePlacementContext(tile, 0);
            var instance = UnityEngine.Object.Instantiate(cfg.Prefab, tile.Planet.transform);
            instance.Initialize(cfg.FeatureDefinition.Value.ID);
            instance.Place(ctx);
        }
    }
}
