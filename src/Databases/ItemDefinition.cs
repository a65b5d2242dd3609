using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Asset wrapper holding one ItemData; SerializeReference lets it store a derived type such as
    /// WeaponItemData.
    /// </summary>
    [CreateAssetMenu(fileName = "new ItemDefinition", menuName = "PlanetFactory/Definitions/ItemDefinition")]
    public class ItemDefinition : DatabaseValueWrapper<ItemData>
    {
        /// <summary>
        /// The serialized data for this item
        /// </summary>
        [SerializeReference] 
        protected ItemData itemData;

        /// <summary>
        /// A reference to the underlying item data.
        /// </summary>
        public override ItemData Value => itemData;

        /// <summary>
        /// Convenient accessor to the item ID of the item data
        /// </summary>
        public ItemID ItemID => itemData != null ? itemData.ItemID : ItemID.None;
    }
}
