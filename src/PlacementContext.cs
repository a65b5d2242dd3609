/*
 * Immutable record pairing a hex tile with its content and a neighbor index that defaults to 0.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory {
    public record PlacementContext(
        HexTile Tile,
        ITileContent Content,
        int FacingNeighborIndex = 0
    );
}
