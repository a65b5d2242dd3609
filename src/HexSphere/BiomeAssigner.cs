/*
 * Assigns every tile a biome so that each biome covers about its configured percentage of the
 * tiles. Percentages become tile quotas, random seed tiles are picked for each biome, and each
 * tile scores every biome on climate fit, nearness to that biome's seeds and Perlin noise. Tiles
 * with the widest gap between their best and worst score pick first, each taking its best biome
 * that still has quota, and any leftovers get the first entry.
 */
using ZenleVia.PlanetFactory.HexSphere.Populators;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public static class BiomeAssigner
    {
        public static void AssignBiomesWithPercentages(
            List<TileData> tiles,
            BiomeEntry[] biomes,
            Dictionary<TileData, float> temperature, // 0 → cold, 1 → hot
            Dictionary<TileData, float> moisture, // 0 → dry, 1 → wet
            System.Random rng)
        {
            int totalTiles = tiles.Count;

            Debug.Log("AssignBiomes called on object: " + tiles.GetHashCode());
            foreach (var b in biomes)
            {
                Debug.Log(b.Biome.name + " | InstanceID: " + b.Biome.GetInstanceID());
            }

            // Sets the quota for each biome, e.g. 30% of 250 tiles rounds to 75. Keys compare
            // through BiomeDefinition's name-based equality, so two entries whose assets share a
            // name ignoring case make ToDictionary throw.
            var biomeCounts = biomes
                .ToDictionary(
                    b => b.Biome,
                    b => Mathf.RoundToInt(b.Percentage / 100f * totalTiles)
                );

            FixRoundingErrors(biomeCounts, totalTiles);

            var seeds = GenerateSeeds(tiles, biomes, rng);
            var scored = ScoreTiles(tiles, seeds, biomes, temperature, moisture);

            // Sorting by score spread puts tiles with one clearly best biome first, so they claim
            // quota before tiles that suit several biomes about equally.
            scored = scored.OrderByDescending(t => t.Scores.Max(s => s.Item2) - t.Scores.Min(s => s.Item2)).ToList();

            foreach (var tileScore in scored)
            {
                foreach (var (biome, score) in tileScore.Scores.OrderByDescending(s => s.Item2))
                {
                    if (biomeCounts[biome] > 0)
                    {
                        tileScore.Tile.Biome = biome;
                        biomeCounts[biome]--;
                        break;
                    }
                }
            }

            // Catches tiles the quotas left unassigned; this indexes biomes[0], so at least one
            // entry is required.
            foreach (var tile in tiles.Where(t => t.Biome == null))
            {
                tile.Biome = biomes[0].Biome;
            }
        }

        /// <summary>
        /// Pushes the whole rounding difference onto the key the dictionary enumerates first, so
        /// quotas sum to the tile count: three biomes at 33.3% of 100 tiles round to 33 each, sum
        /// 99, and the first gets 34.
        /// </summary>
        static void FixRoundingErrors(Dictionary<BiomeDefinition, int> counts, int total)
        {
            int sum = counts.Values.Sum();
            int diff = total - sum;
            if (diff == 0) return;

            var key = counts.Keys.First();
            counts[key] += diff;
        }

        static List<BiomeSeed> GenerateSeeds(
            List<TileData> tiles,
            BiomeEntry[] biomes,
            System.Random rng)
        {
            var seeds = new List<BiomeSeed>();

            foreach (var e in biomes)
            {
                // Spread scales the seed count: 1 gives 4 seeds, 2 gives 8, and small values round
                // to 0 and clamp up to 1. Seed tiles are drawn with replacement, so one tile can
                // hold several seeds.
                int seedCount = Mathf.Clamp(Mathf.RoundToInt(e.Biome.Spread * 4), 1, 12);
                for (int i = 0; i < seedCount; i++)
                {
                    var tile = tiles[rng.Next(tiles.Count)];
                    seeds.Add(new BiomeSeed
                    {
                        Biome = e.Biome,
                        Position = tile.CenterPosition
                    });
                }
            }
            return seeds;
        }

        class BiomeSeed
        {
            public BiomeDefinition Biome;
            public Vector3 Position;
        }

        class TileScore
        {
            public TileData Tile;
            public List<(BiomeDefinition, float)> Scores = new();
        }

        static List<TileScore> ScoreTiles(List<TileData> tiles,
            List<BiomeSeed> seeds,
            BiomeEntry[] biomes,
            Dictionary<TileData, float> temperature,
            Dictionary<TileData, float> moisture)
        {
            var result = new List<TileScore>();

            foreach (var tile in tiles)
            {
                var score = new TileScore { Tile = tile };

                foreach (var entry in biomes)
                {
                    var biome = entry.Biome;

                    // Both dictionaries must hold every tile or the lookup throws.
                    float tempDiff = Mathf.Abs(temperature[tile] - biome.Temperature);
                    float moistureDiff = Mathf.Abs(moisture[tile] - biome.Moisture);

                    // Climate fit is one minus the mean absolute difference: a tile at 0.8/0.3
                    // against a biome at 0.5/0.5 gives diffs of 0.3 and 0.2, so 0.75.
                    float climate = 1f - (tempDiff + moistureDiff) * 0.5f;

                    float noise = Mathf.PerlinNoise(
                        tile.CenterPosition.x * 4f,
                        tile.CenterPosition.y * 4f
                    );

                    float nearest = float.MaxValue;
                    foreach (var seed in seeds.Where(s => s.Biome == biome))
                    {
                        float d = Vector3.Distance(tile.CenterPosition, seed.Position);
                        if (d < nearest) nearest = d;
                    }

                    // Closeness falls off with distance to the nearest seed of the same biome:
                    // distance 10 gives 1/(1+1.5) = 0.4, and a seed on the tile gives 1.
                    float seedScore = 1f / (1f + nearest * 0.15f);

                    // The weights sum to 1, so climate 0.75, seed 0.4 and noise 0.5 give 0.4125 +
                    // 0.12 + 0.075 = 0.6075.
                    float finalScore = climate * 0.55f + seedScore * 0.30f + noise * 0.15f;

                    score.Scores.Add((biome, finalScore));
                }

                result.Add(score);
            }

            return result;
        }
    }
}
