/*
 * Boots a host with a fixed random seed and checks the player planet generated on spawn: tile
 * count and neighbour winding, biome quotas and stepped heights, ID labels, chunk meshes and the
 * inner sphere, forests that appear over frames, clustered resource features, and biome-based tile
 * health. The second test spawns planets directly on a server and compares text descriptions to
 * show that generation depends only on the seed. Counts renders a name multiset as sorted
 * "name:count" pairs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.Example;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory.Tests
{
    public class PlanetGenerationTests : GameTest
    {
        static string Counts(IEnumerable<string> names) => string.Join(" ", names.GroupBy(n => n).OrderBy(g => g.Key).Select(g => $"{g.Key}:{g.Count()}"));

        [Fact]
        public void PlayerPlanetSpawnedOnTheServerIsGenerated()
        {
            Boot();
            // The seed is set before Start so that the planet spawned by Start draws from it.
            UnityEngine.Random.InitState(5);
            GameHost.Start(server: false);
            // The planet is read without stepping, so its tiles must already exist straight after
            // Start.
            var planet = PlayerManager.Instance.GetLocalPlayerPlanet();
            var hex = planet.HexSphere;
            var tiles = hex.Tiles.ToList();

            // 10*4^2+2 tiles, twelve pentagons; neighbours mutual and ordered one way round the tile.
            Assert.Equal(Enumerable.Range(0, 162), tiles.Select(t => t.Data.ID).OrderBy(i => i));
            Assert.Equal(12, tiles.Count(t => t.Neighbors.Count == 5));
            foreach (var t in tiles)
            {
                var n = t.Neighbors;
                for (int i = 0; i < n.Count; i++)
                {
                    var next = n[(i + 1) % n.Count];
                    Assert.Contains(t, n[i].Neighbors);
                    Assert.Contains(next, n[i].Neighbors);
                    Vector3 c = t.Data.CenterPosition;
                    // A positive dot of the cross product with the centre means each pair of
                    // neighbours turns counter-clockwise as seen from outside the sphere.
                    Assert.True(Vector3.Dot(Vector3.Cross(n[i].Data.CenterPosition - c, next.Data.CenterPosition - c), c) > 0);
                }
            }

            // Biomes by quota (40/25/20/15 % of 162, the rounding remainder to the first); heights in whole biome steps.
            Assert.Equal("Desert:32 Forest:40 Grassland:66 Ocean:24", Counts(tiles.Select(t => t.Data.Biome.name)));
            foreach (var t in tiles)
            {
                // Heights must be whole multiples of 0.25, and the step count must lie within the
                // biome's range.
                float steps = t.Data.Height / 0.25f;
                Assert.Equal(Mathf.RoundToInt(steps), steps, 4);
                Assert.InRange(Mathf.RoundToInt(steps), t.Data.Biome.BiomeHeightRange.x, t.Data.Biome.BiomeHeightRange.y);
                var label = planet.transform.Find($"TileID_{t.Data.ID}").GetComponent<TextMeshPro>();
                Assert.Equal(t.Data.ID.ToString(), label.text);
                // Each label sits at its tile's local position.
                Assert.True((label.transform.localPosition - t.LocalPosition).sqrMagnitude < 1e-6f);
            }
            // The height noise shows within each land biome.
            Assert.Empty(tiles.Where(t => t.Data.Biome.name != "Ocean").GroupBy(t => t.Data.Biome.name)
                .Where(g => g.Select(t => t.Data.Height).Distinct().Count() < 2).Select(g => g.Key));

            // Chunk meshes hold every tile's top at its height, one submesh and material per biome.
            var chunks = planet.GetComponentsInChildren<HexSphereChunk>();
            // Chunk tile counts sum to all 162 tiles.
            Assert.Equal(162, chunks.Sum(c => c.Tiles.Count));
            foreach (var chunk in chunks)
            {
                var mesh = chunk.GetComponent<MeshFilter>().sharedMesh;
                // Each chunk carries all four biome submeshes, in the order GetUsedBiomes returns.
                Assert.Equal(4, mesh.subMeshCount);
                Assert.Equal(hex.GetUsedBiomes().Select(b => b.SurfaceMaterial), chunk.GetComponent<MeshRenderer>().sharedMaterials);
                var verts = mesh.vertices;
                Assert.All(chunk.Tiles, t => Assert.Contains(verts, v => (v - t.LocalPosition).sqrMagnitude < 1e-6f));
                // At least one triangle per corner vertex, as in a fan over each tile's top.
                Assert.True(mesh.triangles.Length >= 3 * chunk.Tiles.Sum(t => t.Data.CornerVertices.Count));
            }

            var inner = planet.transform.Find("InnerSphere");
            // The inner sphere is scaled to a diameter of twice the planet radius and has no
            // collider.
            Assert.Equal(Vector3.one * 2 * hex.Radius, inner.localScale);
            Assert.Null(inner.GetComponent<Collider>());
            Assert.Equal(GameHost.Load<Material>("Materials/InnerSphere").color, inner.GetComponent<MeshRenderer>().sharedMaterial.color);

            // Forests come over frames, then grow to their size.
            int Forests() => tiles.Count(t => t.Contents.OfType<PlanetFoliage>().Any());
            // Before stepping, fewer than all 40 forest tiles have foliage.
            Assert.InRange(Forests(), 0, 39);
            Step(40);
            Assert.Equal(40, Forests());
            foreach (var t in tiles.Where(t => t.Data.Biome.name == "Forest"))
            {
                var trees = planet.transform.Find($"Forest_{t.Data.ID}").Cast<Transform>().ToList();
                Assert.InRange(trees.Count, 2, 4);
                // For example, 3 trees on a tile of radius 1.8 give size 1, so each scale must be
                // between 0.8 and 1.2.
                float size = t.GetRadius() / (trees.Count * 0.6f);
                Assert.All(trees, tree => Assert.InRange(tree.localScale.x, 0.8f * size, 1.2f * size));
            }

            // Resource features by config: feature id, biome, count, cluster size.
            var features = planet.GetComponentsInChildren<ResourceFeature>();
            foreach (var (id, biome, count, cluster) in new[] { (101, "Desert", 6, 3), (102, "Desert", 4, 2), (103, "Forest", 6, 3) })
            {
                var onTiles = features.Where(f => f.ID == id).Select(f => f.ParentTile).ToList();
                Assert.Equal(count, onTiles.Count);
                Assert.All(onTiles, t => Assert.Equal(biome, t.Data.Biome.name));
                foreach (var t in onTiles)
                {
                    var group = new HashSet<HexTile> { t };
                    // A breadth-first flood over neighbours that hold the same feature; group.Add
                    // as a filter both records tiles and drops those already seen.
                    for (var frontier = new List<HexTile> { t }; frontier.Count > 0;)
                        frontier = frontier.SelectMany(f => f.Neighbors).Where(onTiles.Contains).Where(group.Add).ToList();
                    Assert.True(group.Count >= cluster, $"feature {id} on tile {t.Data.ID} is in a group of {group.Count}");
                }
            }

            // Tile health comes from the biome.
            var damaged = new Dictionary<string, int>();
            // The handler keeps the health before the hit for each biome, which on a fresh tile is
            // its full health.
            planet.DamageManager.OnTileDamaged += (tileId, _, oldHealth, _) => damaged[hex.GetTile(tileId).Data.Biome.name] = oldHealth;
            foreach (var g in tiles.GroupBy(t => t.Data.Biome.name))
                planet.DamageManager.ApplyDamageToTile(new AttackArguments { TargetTileId = g.First().Data.ID, DamageAmount = 1 });
            Assert.Equal("Desert:4 Forest:3 Grassland:3 Ocean:2", string.Join(" ", damaged.OrderBy(p => p.Key).Select(p => $"{p.Key}:{p.Value}")));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheSameSeedGivesTheSamePlanet()
        {
            Boot();
            GameHost.Start(server: true);
            var prefab = GameHost.Load<GameObject>("Prefabs/PlayerPlanet").GetComponent<NetworkPlanet>();
            NetworkPlanet Spawn(int seed)
            {
                // Each spawn reseeds immediately before Instantiate, so a and b draw the same
                // sequence.
                UnityEngine.Random.InitState(seed);
                var planet = Object.Instantiate(prefab);
                planet.NetworkObject.Spawn();
                return planet;
            }
            var (a, b, c) = (Spawn(1), Spawn(1), Spawn(2));
            // Forty frames, as in the first test, let the forests appear before the planets are
            // described.
            Step(40);

            // Each tile line holds id, biome, height, content ids and tree x/z positions; a tile
            // with no forest object adds an empty list.
            string Describe(NetworkPlanet p) => string.Join("\n", p.HexSphere.Tiles.OrderBy(t => t.Data.ID).Select(t =>
                $"{t.Data.ID} {t.Data.Biome.name} {t.Data.Height} " +
                string.Join(",", t.Contents.OfType<NetworkTileContentBase>().Select(f => f.ID.ToString())) + " " +
                string.Join(",", p.transform.Find($"Forest_{t.Data.ID}")?.Cast<Transform>().Select(tree => $"{tree.localPosition.x}/{tree.localPosition.z}") ?? [])));
            Assert.Equal(Describe(a), Describe(b));
            Assert.NotEqual(Describe(a), Describe(c));
            Assert.Empty(Errors);
        }
    }
}
