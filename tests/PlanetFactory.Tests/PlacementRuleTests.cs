/*
 * Tests structure placement, first through the running host's delivery RPC on a generated planet,
 * then on lone tiles built by Tile with prefabs loaded through GameHost.Load. AssertPorts turns
 * neighbour indices into tiles and compares them in order with a context's outputs and inputs.
 * Rotations are passed to MakePlacementContext, and the resulting ports show how each structure
 * faces.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.Example;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory.Tests
{
    public class PlacementRuleTests : GameTest
    {
        static T Prefab<T>(string name) where T : Component => GameHost.Load<GameObject>("Prefabs/" + name).GetComponent<T>();

        // A lone tile of the biome with the given number of neighbours around it.
        static HexTile Tile(int neighbours, string biome = "Grassland")
        {
            var b = GameHost.Load<BiomeDefinition>("Biomes/" + biome);
            // Tiles are given ids with centres spread along x; the neighbour tiles get no
            // neighbours of their own.
            HexTile Make(int id) => new(new TileData { ID = id, CenterPosition = new Vector3(id, 5, 0), Biome = b }, null);
            var tile = Make(0);
            // Neighbors[i] is the tile with id i+1, so port indices in the checks are positions in
            // this array.
            tile.SetNeighbors(Enumerable.Range(1, neighbours).Select(Make).ToArray());
            return tile;
        }

        static void AssertPorts(PlacementContext ctx, HexTile tile, int[] outputs, int[] inputs)
        {
            // IsType requires this exact type, so a subclass of IOPlacementContext fails the
            // check.
            var io = Assert.IsType<IOPlacementContext>(ctx);
            Assert.Equal(outputs.Select(i => tile.Neighbors[i]), io.Outputs);
            Assert.Equal(inputs.Select(i => tile.Neighbors[i]), io.Inputs);
        }

        [Fact]
        public void DeliveryRequestsAreRefusedOnWrongBiomeWithoutRequiredContentAndOnBlockedTiles()
        {
            NetworkPlayer player = BootAndHost();
            var sphere = PlayerManager.Instance.GetPlayerPlanet(player.OwnerClientId).HexSphere;
            Step(30);
            HexTile Empty(string biome) => sphere.Tiles.First(t => !t.HasContent && t.Data.Biome.name == biome);
            void Request(int id, HexTile t) => StructureDeliveryManager.Instance.RequestStructureDeliveryServerRpc(id, t.Data.ID, 0);
            const int drill = 1, conveyor = 3, processing = 4, assembling = 5;

            HexTile ocean = Empty("Ocean"), grass = Empty("Grassland"), plain = Empty("Desert");
            // The first tile holding resource feature 101, which a drill may share.
            HexTile deposit = sphere.Tiles.First(t => t.Contents.OfType<ResourceFeature>().Any(f => f.ID == 101));
            Request(processing, ocean);
            Request(conveyor, ocean);
            Request(drill, plain);
            // Both ocean requests and the drill on a desert tile with no deposit are refused, so
            // neither tile gets content.
            Assert.False(ocean.HasContent || plain.HasContent);

            // A drill may share the tile with its deposit, a second drill may not.
            Request(drill, deposit);
            Request(drill, deposit);
            Assert.Single(deposit.Contents.OfType<PendingStructureProxy>());

            // A pending delivery blocks the tile as the landed building does.
            Request(processing, grass);
            Request(assembling, grass);
            Request(conveyor, grass);
            // Only the first request lands as a pending proxy; the assembling factory and the
            // conveyor are refused against it.
            Assert.Single(grass.Contents);
            // Seventy frames are enough for the delivery to land as the ProcessingFactory that
            // replaces the proxy.
            Step(70);
            Assert.IsType<ProcessingFactory>(Assert.Single(grass.Contents));
            var conveyorPrefab = Prefab<ProceduralConveyor>("Conveyor"); // its rules require nothing
            Assert.False(conveyorPrefab.CanCoexist(conveyorPrefab, grass.Contents.Single()));
            Request(processing, grass);
            Request(conveyor, grass);
            Step(70);
            Assert.Single(grass.Contents);
            // Eight refusals: processing and conveyor on ocean, the drill on bare desert, the
            // second drill, assembling and conveyor against the proxy, then processing and
            // conveyor against the landed factory.
            Assert.Equal(8, Logs.Count(l => l.Contains("cannot be placed")));
            Assert.Empty(Errors);
        }

        [Fact]
        public void IOPlacementRulesNeedTheBaseRulesAnOutputAndEveryInput()
        {
            var processing = Prefab<ProcessingFactory>("ProcessingFactory");
            var rules = Assert.IsType<IOPlacementRules>(processing.PlacementRules);
            HexTile tile = Tile(6);
            HexTile[] n = tile.Neighbors.ToArray();

            Assert.True(rules.CanPlace(processing.MakePlacementContext(tile, 0)));
            Assert.False(rules.CanPlace(null));
            Assert.False(rules.CanPlace(processing.MakePlacementContext(Tile(6, "Ocean"), 0)));
            // The processing factory given no output tile is refused even though it has its input.
            Assert.False(rules.CanPlace(new IOPlacementContext(tile, processing, 0, new HexTile[0], new[] { n[3] })));
            // A null input tile fails the "every input" rule.
            Assert.False(rules.CanPlace(new IOPlacementContext(tile, processing, 0, new[] { n[0] }, new HexTile[] { null })));
            // The assembling factory needs two inputs, as the port test shows, so a context with
            // one input is refused.
            Assert.False(rules.CanPlace(new IOPlacementContext(tile, Prefab<AssemblingFactory>("AssemblingFactory"), 0, new[] { n[0] }, new[] { n[3] })));
            // A structure without outputs needs none; a plain context or a non-IO content passes on the base rules.
            Assert.True(rules.CanPlace(new IOPlacementContext(tile, Prefab<ItemSink>("ItemSink"), 0, new HexTile[0], new[] { n[3] })));
            Assert.True(rules.CanPlace(new PlacementContext(tile, processing)));
            Assert.True(rules.CanPlace(new IOPlacementContext(tile, Prefab<ProceduralConveyor>("Conveyor"), 0, new HexTile[0], new HexTile[0])));
        }

        [Fact]
        public void IOStructuresFaceTheOutputWithInputsOppositeAndJunctionsSpreadTheirPorts()
        {
            HexTile hex = Tile(6), pentagon = Tile(5);
            var processing = Prefab<ProcessingFactory>("ProcessingFactory");
            // Rotation 1 faces output neighbour 1 with its input opposite, at (1+3)%6 = 4.
            AssertPorts(processing.MakePlacementContext(hex, 1), hex, new[] { 1 }, new[] { 4 });
            // Rotation 9 lands the output on neighbour 5 with its input opposite, at 2.
            AssertPorts(processing.MakePlacementContext(hex, 9), hex, new[] { 5 }, new[] { 2 });
            // Two inputs sit at 2 and 4, each one place either side of the opposite neighbour 3.
            AssertPorts(Prefab<AssemblingFactory>("AssemblingFactory").MakePlacementContext(hex, 0), hex, new[] { 0 }, new[] { 2, 4 });
            AssertPorts(Prefab<ItemSink>("ItemSink").MakePlacementContext(hex, 2), hex, new int[0], new[] { 5 });
            // The silo has no output and takes all six neighbours as inputs.
            AssertPorts(Prefab<RocketSilo>("RocketSilo").MakePlacementContext(hex, 0), hex, new int[0], new[] { 0, 1, 2, 3, 4, 5 });

            var splitter = Prefab<ConveyorSplitter>("ConveyorSplitter");
            var merger = Prefab<ConveyorMerger>("ConveyorMerger");
            AssertPorts(splitter.MakePlacementContext(hex, 2), hex, new[] { 1, 2, 3 }, new[] { 5 });
            // On a pentagon the three outputs wrap past the end of the array: 4, 0, 1.
            AssertPorts(splitter.MakePlacementContext(pentagon, 0), pentagon, new[] { 4, 0, 1 }, new[] { 2 });
            AssertPorts(merger.MakePlacementContext(hex, 0), hex, new[] { 0 }, new[] { 2, 3, 4 });
            // Rotation 6 gives the merger the same ports as rotation 0.
            AssertPorts(merger.MakePlacementContext(hex, 6), hex, new[] { 0 }, new[] { 2, 3, 4 });
            // A tile with no neighbours has no ports to give, so the context is not an IO one.
            Assert.IsNotType<IOPlacementContext>(merger.MakePlacementContext(Tile(0), 0));
        }
    }
}
