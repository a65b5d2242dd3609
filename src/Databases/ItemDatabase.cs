/*
 * Loads ItemData from item sub-databases through the shared Database base and adds name-based
 * lookups beside the ID-keyed lookup dictionary. After awaiting base.Initialize, Initialize
 * rebuilds two maps between internal names and IDs from lookup. The by-name getters go from the
 * name map to an ID and then back into lookup. RegisterItemData adds entries at runtime to all
 * three maps, and GetUniqueItemID hands out unused IDs from a set the caller owns.
 */
using ZenleVia.Logging;
using ZenleVia.Util.UniTerminal;
using ZenleVia.PlanetFactory.Databases;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new ItemDatabase", menuName = "PlanetFactory/Databases/Items/ItemDatabase")]
    public class ItemDatabase : Database<ItemDatabase, ItemID, ItemData, ItemDefinition>
    {
        protected override IEnumerable<UnityEngine.AddressableAssets.AssetReference> SubDatabaseReferences => 
            subDatabases;

        [SerializeField]
        private List<UnityEngine.AddressableAssets.AssetReferenceT<ItemSubDatabase>> subDatabases;

        private Dictionary<string, ItemID> stringToId = new(StringComparer.OrdinalIgnoreCase);
        private Dictionary<ItemID, string> idToString = new();

        /// <summary>
        /// A null value maps to ID 0, the same ID that registration refuses.
        /// </summary>
        protected override ItemID GetKeyFromValue(ItemData value)
        {
            return value?.ItemID ?? 0;
        }

        protected override async System.Threading.Tasks.Task Initialize()
        {
            await base.Initialize();

            // Build fast lookup maps
            stringToId = new Dictionary<string, ItemID>(StringComparer.OrdinalIgnoreCase);
            // Both maps are recreated on every Initialize so stale entries from an earlier call
            // are dropped. Names compare case-insensitively, so 'Iron_Ore' and 'iron_ore' share
            // one key and the item read later wins.
            idToString = new Dictionary<ItemID, string>();

            foreach (var item in lookup.Values)
            {
                if (item == null)
                    continue;
                stringToId[item.InternalItemName] = item.ItemID;
                idToString[item.ItemID] = item.InternalItemName;
            }

            foreach (var item in AllData)
            {
                DLogger.LogDev($"Loaded Item: ID={item.ItemID.ID}, Name='{item.Name}', InternalName='{item.InternalItemName}', Categories={item.Categories}, MaxStackSize={item.MaxStackSize}");
            }

            DLogger.LogDev($"ItemDatabase initialized with {lookup.Count} items.");
        }

        public ItemData GetItemByID(ItemID id) => GetData(id);

        public bool TryGetItemByID(ItemID id, out ItemData itemData)
        {
            itemData = null;
            // While lookup is still unset, this reports not found instead of throwing.
            if (lookup == null)
                return false;
            return lookup.TryGetValue(id, out itemData);
        }

        /// <summary>
        /// Resolves the name to an ID case-insensitively, then asks GetData for the item. An
        /// unknown name gives null.
        /// </summary>
        public ItemData GetItemByName(string internalItemName)
        {
            if (stringToId != null && stringToId.TryGetValue(internalItemName, out ItemID id))
            {
                return GetData(id);
            }
            return null;
        }

        public bool TryGetItemByName(string internalItemName, out ItemData itemData)
        {
            itemData = null;
            // Both steps must succeed: the name must map to an ID, and that ID must still be in
            // lookup.
            if (stringToId == null || lookup == null)
                return false;
            if (stringToId.TryGetValue(internalItemName, out ItemID id))
            {
                return lookup.TryGetValue(id, out itemData);
            }
            return false;
        }

        /// <summary>
        /// Falls back to a readable placeholder, so an unmapped ID numbered 7 gives 'Unknown(7)'.
        /// </summary>
        public string GetNameById(ItemID id)
        {
            if (idToString != null && idToString.TryGetValue(id, out var name))
                return name;
            return $"Unknown({id.ID})";
        }

        public void RegisterItemData(ItemData itemData)
        {
            // ID 0 is treated as the invalid ID, so such items are refused with an error.
            if (itemData == null || itemData.ItemID == 0)
            {
                DLogger.LogDevError("Attempted to register invalid ItemData.");
                return;
            }
            // A second registration of an ID is dropped, so the first data for that ID stays.
            if (lookup.ContainsKey(itemData.ItemID))
            {
                DLogger.LogDevWarning($"Item with ItemID {itemData.ItemID} is already registered.");
                return;
            }
            lookup[itemData.ItemID] = itemData;
            // Keeps the name maps in step with lookup; a name already held by another ID is taken
            // over by this one. An item built with the constructor has no internal name to map.
            if (itemData.InternalItemName != null) stringToId[itemData.InternalItemName] = itemData.ItemID;
            idToString[itemData.ItemID] = itemData.InternalItemName;
        }

        [ConsoleCommand("ShowAllItems", "Displays a list of all items in the database.")]
        private static void ShowAllItemsPopupCommand()
        {
            // Static, so it can serve as the ShowAllItems console command. It reaches the data
            // through Instance and puts one line per item into a single popup.
            string itemList = "All Items in Database:\n";
            foreach (var item in Instance.AllData)
            {
                itemList += $"- ID: {item.ItemID.ID}, Name: {item.Name}, Internal Name: {item.InternalItemName}, Categories: {item.Categories}, Max Stack Size: {item.MaxStackSize}\n";
            }
            PopupHelper.ShowPopup("Item Database", itemList);
        }

        /// <summary>
        /// Scans upward from 1 and takes the first number not in alreadyUsed, adding it to the set
        /// so the next call skips it; with {1, 2, 4} used it returns 3. The loop stops below
        /// ushort.MaxValue, so 65535 is never handed out, and 0 comes back when nothing is free.
        /// </summary>
        public ushort GetUniqueItemID(HashSet<ushort> alreadyUsed)
        {
            for (ushort i = 1; i < ushort.MaxValue; i++)
            {
                if (!alreadyUsed.Contains(i))
                {
                    alreadyUsed.Add(i);
                    return i;
                }
            }

            DLogger.LogDevError("No available Item IDs left!");
            return 0; // Fallback (should never reach here unless all 65k IDs are used)
        }
    }
}
