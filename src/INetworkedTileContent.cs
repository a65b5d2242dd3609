using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Tile content that is a database entry, identified by its TileContentID.
    /// </summary>
    public interface INetworkedTileContent : ITileContent
    {
        TileContentID ID { get; }
    }
}
