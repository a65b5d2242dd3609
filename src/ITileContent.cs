using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Anything that sits on a hex tile: structures, features, foliage and pending deliveries.
    /// </summary>
    public interface ITileContent
    {
        HexTile ParentTile { get; }
        /// <summary>
        /// May be null, which places no restrictions.
        /// </summary>
        PlacementRules PlacementRules { get; }

        bool CanPlace(PlacementContext ctx);
        bool CanCoexist(ITileContent self, ITileContent other);
        PlacementContext MakePlacementContext(HexTile tile, int rotationIndex);
        void Place(PlacementContext ctx);
        void RotateToNeighbor(int index);
        /// <summary>
        /// Called by the tile after the content has been taken off it.
        /// </summary>
        void OnRemove();
        void OnNeighborTileChanged(HexTile neighborTile);
    }
}
