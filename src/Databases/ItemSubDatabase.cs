using UnityEngine;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Addressable asset holding item definitions that ItemDatabase loads.
    /// </summary>
    [CreateAssetMenu(fileName = "ItemSubDatabase", menuName = "PlanetFactory/Databases/Items/ItemSubDatabase")]
    public class ItemSubDatabase : SubDatabase<ItemData, ItemDefinition>
    {
    }
}
