using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.Example;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory.Tests
{
    /// <summary>Job 8: structures placed on the host's planet as StructureDeliveryManager spawns them, run by frames.</summary>
    public class ProductionTests : GameTest
    {
        [Fact]
        public void DrilledOreIsBeltedThroughAFactoryIntoASink()
        {
            var tiles = HostPlanet();
            var l = (from d in tiles where Yields(d, "iron_ore") from r in Rots(d) let c1 = d.Neighbors[r]
                from f in c1.Neighbors let p = Back(f, c1) let c2 = f.Neighbors[p] from s in c2.Neighbors
                where new[] { d, c1, f, c2, s }.Distinct().Count() == 5 && Fits<Drill>(d, r)
                   && Fits<ProceduralConveyor>(c1, Idx(c1, f)) && Fits<ProcessingFactory>(f, p)
                   && Fits<ProceduralConveyor>(c2, Idx(c2, s)) && Fits<ItemSink>(s, Back(s, c2))
                select (d, r, c1, f, p, c2, s)).First();
            Place<Drill>(l.d, l.r);
            Place<ProceduralConveyor>(l.c1, Idx(l.c1, l.f));
            var factory = Place<ProcessingFactory>(l.f, l.p);
            Place<ProceduralConveyor>(l.c2, Idx(l.c2, l.s));
            Place<ItemSink>(l.s, Back(l.s, l.c2));
            // Away from the chain, nothing pulling: a drill on coal (richness 2) and a wood cutter on trees (richness 1).
            var chain = new[] { l.d, l.c1, l.f, l.c2, l.s };
            T Alone<T>(string item) where T : Structure
            {
                var spot = (from t in tiles where Yields(t, item) && !chain.Contains(t) from rot in Rots(t)
                    where !chain.Contains(t.Neighbors[rot]) && Fits<T>(t, rot) select (t, rot)).First();
                return Place<T>(spot.t, spot.rot);
            }
            var coalDrill = Alone<Drill>("coal");
            var cutter = Alone<WoodCutter>("wood");

            // Plates leave the factory one at a time, and more are made than the belt to the sink could hold.
            int made = 0, last = 0, most = 0;
            for (int i = 0; i < 720; i++)
            {
                Step();
                int stored = Stored(factory);
                if (stored > last) made++;
                most = Math.Max(most, stored);
                last = stored;
            }
            Assert.Equal(1, most);
            Assert.InRange(made, 8, 10); // one ore a second from 1 s, a second on the belt, a second per plate
            Assert.Equal("23 coal", Of(coalDrill.PullItem(99))); // richness items a second: twice the wood
            Assert.Equal("11 wood", Of(cutter.PullItem(99)));
            Assert.Empty(Errors);
        }

        [Fact]
        public void FactoriesSlotInputsChooseRecipesCapOutputAndBurnFuel()
        {
            var tiles = HostPlanet();
            var a = Place<AssemblingFactory>(tiles.First(t => Fits<AssemblingFactory>(t, 0)), 0);
            var g = Place<Generator>(tiles.First(t => Fits<Generator>(t, 0)), 0);

            Assert.Equal("10 iron_plate", Of(a.PushItem(Stack("iron_plate", 60)))); // one slot per item, up to its stack size
            Assert.Equal("1 rocket", Of(a.PushItem(Stack("rocket", 1))));             // Weapon is not an accepted category
            Step(180);
            Assert.Equal("nothing", Of(a.PullItem(1)));                                // plates alone make nothing
            Assert.Equal("nothing", Of(a.PushItem(Stack("wood", 50))));                // the second slot
            Step(60 * 24);
            Assert.Equal("10 rocket", Of(a.PullItem(99)));                    // plate + wood in either slot order, stopped at the rocket stack
            Assert.Equal("10 iron_plate", Of(a.PushItem(Stack("iron_plate", 20)))); // one plate per rocket was used

            Assert.Equal("1 iron_ore", Of(g.PushItem(Stack("iron_ore", 1)))); // generators take fuel only
            Assert.Equal("nothing", Of(g.PushItem(Stack("coal", 50))));
            Step(60 * 5);                                                    // two 2 s cycles
            Assert.Equal("48 coal", Of(g.PushItem(Stack("coal", 50))));

            // A slot used up to its last item takes another item: a plate made from one ore, one coal burned, then a
            // fuel registered at runtime from the item constructor (it has no internal name).
            var f = Place<ProcessingFactory>(tiles.First(t => Fits<ProcessingFactory>(t, 0)), 0);
            var g2 = Place<Generator>(tiles.First(t => Fits<Generator>(t, 0)), 0);
            Assert.Equal("nothing", Of(f.PushItem(Stack("iron_ore", 1))));
            Assert.Equal("nothing", Of(g2.PushItem(Stack("coal", 1))));
            Step(60 * 3);
            Assert.Equal("nothing", Of(f.PushItem(Stack("coal", 5))));
            var peat = new ItemData(ItemCategories.Fuel, 61, "Peat", "", null, null);
            GameHost.Set(peat, "maxStackSize", 50);
            ItemDatabase.Instance.RegisterItemData(peat);
            Assert.Same(peat, ItemDatabase.Instance.GetItemByID(61));
            Assert.Equal("nothing", Of(g2.PushItem(new ItemStack(peat.ItemID, 5))));
            Assert.Empty(Errors);
        }

        [Fact]
        public void SplitterDealsRoundRobinToSilosAndABeltToTheElevator()
        {
            var tiles = HostPlanet();
            var l = (from t in tiles from k in Rots(t) let c = Out(t, k, 1) from e in c.Neighbors
                where e != t && e != Out(t, k, 0) && Fits<ConveyorSplitter>(t, k) && Fits<RocketSilo>(Out(t, k, -1), 0)
                   && Fits<RocketSilo>(Out(t, k, 0), 0) && Fits<ProceduralConveyor>(c, Idx(c, e)) && Fits<SpaceElevator>(e, 0)
                select (t, k, c, e)).First();
            var splitter = Place<ConveyorSplitter>(l.t, l.k);
            var silos = new[] { Place<RocketSilo>(Out(l.t, l.k, -1), 0), Place<RocketSilo>(Out(l.t, l.k, 0), 0) };
            Place<ProceduralConveyor>(l.c, Idx(l.c, l.e));
            Place<SpaceElevator>(l.e, 0);

            for (int i = 0; i < 3; i++)
            {
                Assert.Equal("nothing", Of(splitter.PushItem(Stack("rocket", 1))));
                Step();
            }
            Step(240);
            Assert.Single(Logs, m => m.Contains($"Sent 1 of item ID {Stack("rocket", 1).itemID} to orbit"));
            foreach (var silo in silos)
            {
                Assert.Equal("1 iron_ore", Of(silo.PushItem(Stack("iron_ore", 1))));
                Assert.Equal("1 rocket", Of(silo.PushItem(Stack("rocket", 10)))); // held one, capacity 10
                Assert.Equal("1 rocket", Of(silo.PushItem(Stack("rocket", 1))));
            }
            Assert.Empty(Errors);
        }

        List<HexTile> HostPlanet()
        {
            var player = BootAndHost();
            Step(5); // resource features are placed a frame after generation
            return player.PlayerPlanet.HexSphere.Tiles.OrderBy(t => t.Data.ID).ToList();
        }

        static ItemStack Stack(string item, int quantity) => new(ItemDatabase.Instance.GetItemByName(item).ItemID, quantity);
        static string Of(ItemStack s) => s.IsEmpty ? "nothing" : $"{s.quantity} {ItemDatabase.Instance.GetNameById(s.itemID)}";

        static bool Yields(HexTile tile, string item) =>
            tile.GetFirstContentOfType(out ResourceFeature f) && f.ResourceItem.Value.InternalItemName == item;

        static IEnumerable<int> Rots(HexTile tile) => Enumerable.Range(0, tile.Neighbors.Count);
        static int Idx(HexTile tile, HexTile neighbor) => tile.Neighbors.IndexOf(neighbor);
        // The rotation that puts the given neighbour opposite the output, where the (first) input is.
        static int Back(HexTile tile, HexTile input) => (Idx(tile, input) - tile.Neighbors.Count / 2 + tile.Neighbors.Count) % tile.Neighbors.Count;
        static HexTile Out(HexTile tile, int rot, int offset) => tile.Neighbors[(rot + offset + tile.Neighbors.Count) % tile.Neighbors.Count];

        static TileContentData Data<T>() => TileContentDatabase.Instance.AllData.First(d => d.Prefab is T);

        static bool Fits<T>(HexTile tile, int rot) where T : Structure =>
            Data<T>().Prefab.CanPlace(Data<T>().Prefab.MakePlacementContext(tile, rot));

        /// <summary>As StructureDeliveryManager spawns a delivered structure.</summary>
        static T Place<T>(HexTile tile, int rot) where T : Structure
        {
            var data = Data<T>();
            var structure = UnityEngine.Object.Instantiate((T)data.Prefab);
            structure.Initialize(data.ID);
            structure.Place(data.Prefab.MakePlacementContext(tile, rot));
            return structure;
        }

        // The "Stored: n" line of the structure's status display.
        static int Stored(ProductionStructure s) =>
            int.Parse(s.GetComponentInChildren<TMPro.TextMeshPro>().text.Split("Stored: ")[1]);
    }
}
