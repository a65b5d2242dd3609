/*
 * Adds input and output checks on top of the base placement rules. For IO structures, the context
 * must name a primary output when the structure has outputs, and enough non-null input tiles when
 * it has inputs; other contexts or contents pass once the base rules pass.
 */
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [CreateAssetMenu(fileName = "FactoryPlacementRules", menuName = "PlanetFactory/FactoryPlacementRules", order = 2)]
    public class IOPlacementRules : PlacementRules
    {
        public override bool CanPlace(PlacementContext ctx)
        {
            if (ctx == null) return false;
            if (!base.CanPlace(ctx)) return false;

            if (ctx is not IOPlacementContext ioCtx || ioCtx.Content is not IOStructure ioStructure)
                return true;

            if (ioStructure.OutputTileCount > 0 && ioCtx.PrimaryOutput == null)
                return false;

            if (ioStructure.InputTileCount > 0)
            {
                if (ioCtx.Inputs == null || ioCtx.Inputs.Any(t => t == null))
                    return false;

                // Extra inputs beyond the required count are allowed; only a shortfall fails.
                if (ioCtx.Inputs.Count < ioStructure.InputTileCount)
                    return false;
            }

            return true;
        }
    }
}
