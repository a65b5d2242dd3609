/*
 * Asset type that groups TileContentDefinition assets for TileContentDatabase, which lists them
 * through addressable references; it defines no members of its own.
 */
using UnityEngine;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "StructureSubDatabase", menuName = "PlanetFactory/Databases/Structures/StructureSubDatabase")]
    public class TileContentSubdatabase : 
        SubDatabase<TileContentData, TileContentDefinition>
    {
    }
}
