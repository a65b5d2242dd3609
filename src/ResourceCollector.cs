/*
 * Harvests a resource from its own tile. At placement it builds a single input-free recipe from
 * the first resource feature on the tile, and it returns that fixed recipe whenever the base class
 * asks for the next one.
 */
using ZenleVia.PlanetFactory.Databases;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public abstract class ResourceCollector : ProductionStructure
    {
        public override int InputTileCount => 0;
        private Recipe? harvestRecipe;

        protected override Recipe? DetermineNextRecipe() => harvestRecipe;

        protected override void OnPlaced(IOPlacementContext ctx)
        {
            base.OnPlaced(ctx);

            List<ResourceFeature> resourceFeatures = new();
            int count = ParentTile.GetContentsOfType(resourceFeatures);

            if (count == 0)
            {
                Debug.LogWarning($"Placed {name} on tile with no resource features. It will not be able to collect anything.");
                return;
            }

            ResourceFeature resourceFeature = resourceFeatures.First();
            // Production time is the inverse of richness, so richness 4 yields one item every 0.25
            // seconds before the multiplier is applied.
            harvestRecipe = new Recipe
            {
                inputItems = new ItemStack[] { },
                outputItem = new ItemStack(resourceFeature.ResourceItem.Value.ItemID, 1),
                baseProductionTime = 1f / resourceFeature.Richness
            };
        }
    }
}
