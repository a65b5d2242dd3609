using System.Collections.Generic;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Takes items pushed in from its input tiles.
    /// </summary>
    public interface IItemHandler
    {
        IReadOnlyList<HexTile> InputTiles { get; }
        /// <summary>
        /// Returns what was not accepted; an empty stack when everything was taken.
        /// </summary>
        ItemStack PushItem(ItemStack incomingStack);
    }
}
