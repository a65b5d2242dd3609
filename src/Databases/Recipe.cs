/*
 * Describes a crafting recipe as a set of input stacks, one output stack and a base production
 * time.
 */
using System;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public struct Recipe
    {
        public ItemStack[] inputItems;
        public ItemStack outputItem;
        public float baseProductionTime;

        public Recipe(ItemStack[] inputs, ItemStack output, float baseProductionTime)
        {
            // A null input list becomes an empty array, though default(Recipe) still has null
            // inputItems.
            this.inputItems = inputs ?? Array.Empty<ItemStack>();
            this.outputItem = output;
            this.baseProductionTime = baseProductionTime;
        }
    }
}
