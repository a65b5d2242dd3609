/*
 * Authoring asset for a recipe that names its items through ItemDefinition assets and turns them
 * into a Recipe of ItemIDs on each read of Value.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new RecipeDefinition", menuName = "PlanetFactory/Definitions/RecipeDefinition")]
    public class RecipeDefinition : DatabaseValueWrapper<Recipe>
    {
        /// <summary>
        /// Builds a new Recipe on every get, and an unassigned input or output slot yields
        /// ItemID.None instead of throwing.
        /// </summary>
        public override Recipe Value
        {
            get
            {
                var inputs = new ItemStack[inputItems.Length];
                for (int i = 0; i < inputItems.Length; i++)
                {
                    var inputRef = inputItems[i].itemDefinition;
                    // Unity's null check also treats a destroyed or missing asset reference as
                    // null.
                    ItemID id = inputRef != null ? inputRef.Value.ItemID : ItemID.None;
                    inputs[i] = new ItemStack(id, inputItems[i].quantity);
                }

                ItemID outputId = outputItem != null ? outputItem.Value.ItemID : ItemID.None;
                var output = new ItemStack(outputId, outputQuantity);

                return new Recipe(inputs, output, baseProductionTime);
            }
        }

        [System.Serializable]
        public struct InputItemEntry
        {
            public ItemDefinition itemDefinition;
            public int quantity;
        }

        [SerializeField] 
        private InputItemEntry[] inputItems = System.Array.Empty<InputItemEntry>();
        [SerializeField] 
        private ItemDefinition outputItem;
        [SerializeField] 
        private int outputQuantity = 1;
        [SerializeField] 
        private float baseProductionTime = 1f;
    }
}
