using System.Collections.Generic;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Hands out items to its output tiles when pulled.
    /// </summary>
    public interface IItemProvider
    {
        IReadOnlyList<HexTile> OutputTiles { get; }
        /// <summary>
        /// Returns up to amount items, or an empty stack.
        /// </summary>
        ItemStack PullItem(int amount);
    }
}
