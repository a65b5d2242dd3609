/*
 * Kinds of tile content; None is zero, so it is the default.
 */
namespace ZenleVia.PlanetFactory.Databases
{
    public enum TileContentCategory
    {
        None,
        Structure,
        Feature,
    }
}
