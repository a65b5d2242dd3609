/*
 * Loads each database by address and steps the engine until the load Task completes, then checks
 * its lookups. It covers lookups by id and by name regardless of case, fallback names for unknown
 * ids, registration that ignores id 0 and ids already taken, and free-id search. The recipe test
 * rewrites the recipe sub-database's entries through AssetJson before loading, to show that
 * recipes with no inputs or no output are dropped. The Item and Structure helpers build data
 * objects and set their private fields with GameHost.Set.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.Example;

namespace ZenleVia.PlanetFactory.Tests
{
    public class DatabaseTests : GameTest
    {
        [Fact]
        public void ItemDatabase_LooksUpRegistersAndFindsFreeIds()
        {
            Load(ItemDatabase.Load("ItemDatabase"));
            var db = ItemDatabase.Instance;
            var ore = db.GetItemByID(1);
            Assert.Equal("iron_ore", ore.InternalItemName);
            // Name lookup ignores case and returns the same instance as the id lookup.
            Assert.Same(ore, db.GetItemByName("IRON_Ore"));
            Assert.True(db.TryGetItemByName("Iron_ORE", out var byName) && byName == ore);
            Assert.IsType<WeaponItemData>(db.GetItemByName("rocket"));
            // An unknown id gives null from the getter, false from the Try form and "Unknown(999)"
            // as its name.
            Assert.Null(db.GetItemByID(999));
            Assert.False(db.TryGetItemByID(999, out _));
            Assert.Equal("Unknown(999)", db.GetNameById(999));
            Assert.Null(db.GetItemByName("unobtainium"));
            Assert.False(db.TryGetItemByName("unobtainium", out _));

            int count = db.AllData.Count;
            // Id 0 and the taken id 1 are both ignored without throwing: the count stays the same,
            // id 1 still maps to iron ore and neither new name is found.
            db.RegisterItemData(Item(0, "nothing"));
            db.RegisterItemData(Item(1, "fake_ore"));
            Assert.Equal(count, db.AllData.Count);
            Assert.Same(ore, db.GetItemByID(1));
            Assert.Null(db.GetItemByName("fake_ore"));
            Assert.Null(db.GetItemByName("nothing"));
            var steel = Item(40, "steel");
            db.RegisterItemData(steel);
            Assert.Same(steel, db.GetItemByID(40));
            Assert.Same(steel, db.GetItemByName("STEEL"));
            Assert.Equal("steel", db.GetNameById(40));

            var used = new HashSet<ushort> { 1, 2, 4 };
            // The first call returns 3, the lowest id missing from the set.
            Assert.Equal(3, db.GetUniqueItemID(used));
            // The second call skips 3, returned by the first call, and 4, already used, giving 5.
            Assert.Equal(5, db.GetUniqueItemID(used));
        }

        [Fact]
        public void StructureDatabase_LooksUpAcrossSubDatabasesAndRegisters()
        {
            Load(TileContentDatabase.Load("StructureDatabase"));
            var db = TileContentDatabase.Instance;
            var drill = db.GetStructureByID(1);
            Assert.Equal("drill", drill.InternalName);
            Assert.True(db.TryGetStructureByString("DRILL", out var byName) && byName == drill);
            // The deposit is found by name in the second sub-database through the same lookup as
            // the drill.
            Assert.True(db.TryGetStructureByString("Iron_Ore_Deposit", out var deposit)); // second sub-database
            Assert.Equal(101, deposit.ID.ID);
            Assert.False(db.TryGetStructureByString("castle", out _));
            Assert.Null(db.GetStructureByID(999));
            // Unknown structure ids fall back to "UnknownStruct(999)", unlike the item database's
            // "Unknown(999)".
            Assert.Equal("UnknownStruct(999)", db.GetNameById(999));

            int count = db.AllData.Count;
            db.RegisterStructureData(Structure(0, "nothing"));
            db.RegisterStructureData(Structure(1, "fake_drill"));
            Assert.Equal(count, db.AllData.Count);
            Assert.Same(drill, db.GetStructureByID(1));
            Assert.False(db.TryGetStructureByString("fake_drill", out _));
            var tower = Structure(40, "tower");
            db.RegisterStructureData(tower);
            Assert.True(db.TryGetStructureByString("Tower", out var found) && found == tower);
            Assert.Equal("tower", db.GetNameById(40));
        }

        [Fact]
        public void RecipeDatabase_MatchesInputsInAnyOrderAndDropsInvalidRecipes()
        {
            // A recipe without inputs and one without output, added to the sub-database beside the real recipes.
            var sub = Addressables.LoadAssetAsync<RecipeSubDatabase>("Databases/Recipes").Result;
            const string def = "\"type\":\"ZenleVia.PlanetFactory.Databases.RecipeDefinition\"";
            // The entries keep the three real recipes and add one with only an output (wood) and
            // one with only inputs (iron ore and coal).
            AssetJson.SetFields(sub, JsonDocument.Parse("{\"entries\":[" +
                "{\"asset\":\"Recipes/IronPlate\"},{\"asset\":\"Recipes/Rocket\"},{\"asset\":\"Recipes/BurnCoal\"}," +
                "{" + def + ",\"fields\":{\"outputItem\":{\"asset\":\"Items/Wood\"}}}," +
                "{" + def + ",\"fields\":{\"inputItems\":[{\"itemDefinition\":{\"asset\":\"Items/IronOre\"},\"quantity\":1}," +
                "{\"itemDefinition\":{\"asset\":\"Items/Coal\"},\"quantity\":1}]}}]}").RootElement);

            Load(RecipeDatabase.Load("RecipeDatabase"));
            var db = RecipeDatabase.Instance;
            // iron_plate (4) + wood (2) -> rocket (5), in any order; empty slots (0) are ignored
            foreach (var inputs in new[] { new ItemID[] { 4, 2 }, new ItemID[] { 2, 4 }, new ItemID[] { 0, 2, 0, 4 } })
            {
                Assert.True(db.TryGetRecipe(inputs, out var recipe));
                // Each input order yields the rocket recipe, output id 5.
                Assert.Equal(5, recipe.outputItem.itemID.ID);
            }
            Assert.False(db.TryGetRecipe(new ItemID[] { 4 }, out _));
            Assert.False(db.TryGetRecipe(new ItemID[] { 1, 3 }, out _)); // no output: dropped
            Assert.False(db.TryGetRecipe(new ItemID[0], out _)); // no inputs: dropped
            // Five entries were given and three remain, so both invalid recipes were dropped at
            // load.
            Assert.Equal(3, db.AllData.Count);
        }

        /// <summary>
        /// Polls the load Task by stepping the engine rather than awaiting it, and fails if it does
        /// not complete.
        /// </summary>
        static void Load(Task load) => Assert.True(GameHost.StepUntil(() => load.IsCompleted), "database did not load");

        static ItemData Item(int id, string name)
        {
            var item = new ItemData(ItemCategories.Product, id, name, "", null, null);
            // The internal name used by name lookups is written directly to the private
            // internalItemName field.
            GameHost.Set(item, "internalItemName", name);
            return item;
        }

        static TileContentData Structure(int id, string name)
        {
            var data = new TileContentData();
            // A default TileContentData has no id or name, so both are set on private fields, the
            // id as a TileContentID.
            GameHost.Set(data, "id", (TileContentID)id);
            GameHost.Set(data, "internalName", name);
            return data;
        }
    }
}
