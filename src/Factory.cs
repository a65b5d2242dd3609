/*
 * Abstract ProductionStructure subtype with no members, which Generator derives from.
 */
namespace ZenleVia.PlanetFactory
{
    public abstract class Factory : ProductionStructure
    {
    }
}
