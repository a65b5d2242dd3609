/*
 * Configurable placement and coexistence rules stored as an asset. CanPlace passes only when the
 * tile's biome is allowed and the tile holds a required content. CanCoexist decides whether two
 * contents may share a tile by combining both rules' tile-blocking flags, a same-rule check and a
 * list of blocked rule types. Empty biome or requirement lists impose no restriction.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common.Attributes;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [CreateAssetMenu(fileName = "new PlacementRules", menuName = "PlanetFactory/PlacementRules", order = 1)]
    public class PlacementRules : ScriptableObject
    {
        [Header("Rules")]
        [SerializeField]
        private BiomeDefinition[] allowedBiomes = null;
        [SerializeField]
        private PlacementRules[] blockedRules = null;
        [SerializeField]
        private bool blocksTile = true;
        [SerializeField]
        private bool blocksSameType = true;

        [Header("Tile Requirements")]
        [SerializeField]
        [InfoBox("At least one of these contexts must exist on the tile to return true")]
        private TileContentDefinition[] requiredContents = null;

        public virtual bool CanPlace(PlacementContext ctx)
        {
            // ctx and its tile are dereferenced without a null check here; the IO subclass guards
            // ctx itself before calling this.
            return IsBiomeAllowed(ctx.Tile.Data.Biome) && HasRequiredContent(ctx.Tile);
        }

        public virtual bool CanCoexist(ITileContent self, ITileContent other)
        {
            if (other == null || other.PlacementRules == null) return true;

            // Content sitting on a tile whose contents satisfy this rule's requirements does not
            // block the tile. This lets a collector share a tile with the resource feature it
            // needs; rules that require nothing get no such exception.
            bool otherTileHasRequiredContent = other.ParentTile != null && requiredContents?.Length > 0 && HasRequiredContent(other.ParentTile);

            // Both rules must block the tile for it to be refused, so a rule with blocksTile false
            // can share with anything not excluded below.
            if (!otherTileHasRequiredContent && blocksTile && other.PlacementRules.blocksTile) return false;

            // Compares rule asset instances, so two contents using the same rules asset collide
            // even if both allow tile sharing.
            if (blocksSameType && other.PlacementRules == this) return false;


            if (blockedRules != null && blockedRules.Length > 0)
            {
                foreach (PlacementRules r in blockedRules)
                {
                    // Matching is by exact runtime type, not by instance: listing any asset of a
                    // rules class blocks every asset of that class, while subclasses do not match.
                    if (other.PlacementRules.GetType() == r.GetType())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool IsBiomeAllowed(BiomeDefinition biome)
        {
            if (allowedBiomes == null || allowedBiomes.Length == 0) return true;

            return allowedBiomes.Contains(biome);
        }

        public bool HasRequiredContent(HexTile tile)
        {
            if (requiredContents == null || requiredContents.Length == 0)
                return true;

            var contentsAsNetworked = tile.Contents.OfType<INetworkedTileContent>();
            // Passes when the ID of any required definition equals the ID of any networked content
            // on the tile; non-networked contents are ignored.
            return requiredContents.Any(contentDef => contentsAsNetworked.Any(c => c.ID == contentDef.Value.ID));
        }
    }
}
