/*
 * Stores recipes keyed by their input item IDs, so the output for a given set of inputs can be
 * looked up. Keys are the input IDs sorted ascending and compared by content through
 * ItemIDArrayComparer, which Initialize installs before awaiting the base load. After loading,
 * ValidateRecipes drops recipes with no inputs or a zero output ID. TryGetRecipe sorts the
 * caller's IDs the same way before the lookup.
 */
using UnityEngine;
using System.Threading.Tasks;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using System.Linq;
using System;
using System.Collections.Generic;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new RecipeDatabase", menuName = "PlanetFactory/Databases/Recipes/RecipeDatabase")]
    public class RecipeDatabase : Database<RecipeDatabase, ItemID[], Recipe, RecipeDefinition>
    {
        protected override IEnumerable<UnityEngine.AddressableAssets.AssetReference> SubDatabaseReferences =>
            subDatabases;

        [SerializeField]
        private List<UnityEngine.AddressableAssets.AssetReferenceT<RecipeSubDatabase>> subDatabases;

        /// <summary>
        /// Only the IDs form the key, not the quantities. Inputs 5 and 2 in any order both give the
        /// key [2, 5], and a repeated ID stays repeated.
        /// </summary>
        protected override ItemID[] GetKeyFromValue(Recipe value)
        {
            // Create a canonical key from input IDs: sorted array
            // Always return an empty array instead of null to avoid null keys in HashSet comparers
            return value.inputItems == null
                ? Array.Empty<ItemID>()
                : value.inputItems
                    .Select(x => x.itemID)
                    .OrderBy(id => (ushort)id)
                    .ToArray();
        }

        protected override async Task Initialize()
        {
            // Without this comparer, arrays would match only by reference, so a freshly built key
            // could never find a recipe.
            lookup = new Dictionary<ItemID[], Recipe>(new ItemIDArrayComparer());
            await base.Initialize();

            ValidateRecipes();
            
            DLogger.LogDev($"RecipeDatabase initialized with {lookup.Count} recipes.");
        }

        protected void ValidateRecipes()
        {
            // Keys are collected first and removed after the loop, since changing a dictionary
            // while enumerating it throws. A recipe that fails both checks is added twice, and the
            // second Remove finds nothing.
            List<ItemID[]> invalidKeys = new();

            foreach (var kvp in lookup)
            {
                var recipe = kvp.Value;

                // Validate recipe format
                if (recipe.inputItems == null || recipe.inputItems.Length == 0)
                {
                    DLogger.LogDevError($"RecipeDefinition '{recipe}' has no input items defined.");
                    invalidKeys.Add(GetKeyFromValue(recipe));
                }
                if (recipe.outputItem.itemID == 0)
                {
                    DLogger.LogDevError($"RecipeDefinition '{recipe}' has an invalid output item defined.");
                    invalidKeys.Add(GetKeyFromValue(recipe));
                }
            }

            // Remove any invalid recipes
            foreach (var key in invalidKeys)
            {
                lookup.Remove(key);
            }
        }

        public bool TryGetRecipe(ItemID[] inputIDs, out Recipe recipe)
        {
            if (lookup == null)
            {
                DLogger.LogDevWarning("RecipeDatabase accessed before initialization.");
                recipe = default;
                return false;
            }
            // Normalize key: filter out invalid IDs, then order
            ItemID[] key = inputIDs
                .Where(id => id != 0)
                .OrderBy(id => (ushort)id)
                .ToArray();
            // Zero IDs are dropped from the key above, so inputs padded with empty slots, such as
            // [5, 0, 2], still find the recipe stored under [2, 5].
            return lookup.TryGetValue(key, out recipe);
        }

        // Equality comparer for fast array lookups
        public class ItemIDArrayComparer : IEqualityComparer<ItemID[]>
        {
            /// <summary>
            /// Compares element by element in order, which works because both keys are sorted
            /// before they reach here.
            /// </summary>
            public bool Equals(ItemID[] x, ItemID[] y)
            {
                if (x == y) return true;
                if (x == null || y == null) return false;
                if (x.Length != y.Length) return false;
                for (int i = 0; i < x.Length; i++)
                    if (x[i] != y[i]) return false;
                return true;
            }
            /// <summary>
            /// Folds each ID's hash into a seed of 17 with the multiplier 31, so order matters: for
            /// [a, b] the result is (17 * 31 + hash(a)) * 31 + hash(b). The unchecked block lets
            /// the product wrap instead of throwing on overflow.
            /// </summary>
            public int GetHashCode(ItemID[] obj)
            {
                if (obj == null) return 0;
                unchecked
                {
                    int hash = 17;
                    foreach (var id in obj)
                        hash = hash * 31 + id.GetHashCode();
                    return hash;
                }
            }
        }
    }
}
