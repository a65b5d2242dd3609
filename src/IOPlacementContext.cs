/*
 * Extends a tile placement context with ordered lists of output and input tiles, exposing the
 * first of each as a shortcut.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections.Generic;

namespace ZenleVia.PlanetFactory
{
    public record IOPlacementContext(
        HexTile Tile,
        ITileContent Content,
        int FacingNeighborIndex,
        IReadOnlyList<HexTile> Outputs,
        IReadOnlyList<HexTile> Inputs) : PlacementContext(Tile, Content, FacingNeighborIndex)
    {
        // Convenience: single-output / single-input shortcuts.
        public HexTile? PrimaryOutput => Outputs.Count > 0 ? Outputs[0] : null;
        /// <summary>
        /// Yields null when Inputs is empty, mirroring PrimaryOutput.
        /// </summary>
        public HexTile? PrimaryInput => Inputs.Count > 0 ? Inputs[0] : null;
    }
}
