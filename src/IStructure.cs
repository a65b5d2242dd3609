namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// A building players place and remove in build mode.
    /// </summary>
    public interface IStructure : INetworkedTileContent
    {
    }
}
