/*
 * Accepts only configured item types from six input tiles and stores them as networked stacks up
 * to a shared total capacity, with no outputs. Accepted IDs are built from the inspector list on
 * server spawn, or lazily on first use. Other systems read stored stacks with TryGetRockets and
 * withdraw them with RemoveRockets.
 */
using ZenleVia.PlanetFactory.Databases;
using System;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// The rockets themselves are stored as completed items that can be retrieved by other systems.
    /// </summary>
    public class RocketSilo : IOStructure
    {
        [SerializeField] private int rocketCapacity = 10;
        [SerializeField] private ItemDefinition[] acceptedItems;
        /// <summary>
        /// Each accepted push appends a new entry rather than merging with an existing one, so one
        /// item ID may appear in several entries.
        /// </summary>
        private NetworkList<ItemStack> storedRockets = new NetworkList<ItemStack>();
        private ItemID[] acceptedItemIds;

        public override int InputTileCount => 6;
        public override int OutputTileCount => 0;

        private int GetTotalStoredRockets()
        {
            int total = 0;
            foreach (var stack in storedRockets)
            {
                total += stack.quantity;
            }
            return total;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (!IsServer) return;

            SetupAcceptedItems();
        }

        public override ItemStack PushItem(ItemStack incomingStack)
        {
            if (acceptedItemIds == null)
                SetupAcceptedItems();

            if (Array.IndexOf(acceptedItemIds, incomingStack.itemID) < 0) return incomingStack;

            // Capacity counts items across all entries; for example, capacity 10 with 7 stored
            // leaves 3, so a push of 5 stores 3 and returns a stack of 2.
            int availableSpace = rocketCapacity - GetTotalStoredRockets();
            if (availableSpace <= 0) return incomingStack;

            int toInsert = Math.Min(incomingStack.quantity, availableSpace);
            if (toInsert > 0)
            {
                storedRockets.Add(new ItemStack
                {
                    itemID = incomingStack.itemID,
                    quantity = toInsert
                });
            }

            int remainder = incomingStack.quantity - toInsert;
            return remainder > 0
                ? new ItemStack { itemID = incomingStack.itemID, quantity = remainder }
                : ItemStack.Empty();
        }

        protected override bool CanAcceptItem(ItemData itemData)
        {
            if (acceptedItemIds == null) SetupAcceptedItems();

            return Array.IndexOf(acceptedItemIds, itemData.ItemID) >= 0;
        }

        private void SetupAcceptedItems()
        {
            // An empty configuration yields an empty ID array, so every item is refused.
            if (acceptedItems == null || acceptedItems.Length == 0)
            {
                acceptedItemIds = Array.Empty<ItemID>();
                return;
            }

            acceptedItemIds = new ItemID[acceptedItems.Length];
            for (int i = 0; i < acceptedItems.Length; i++)
            {
                acceptedItemIds[i] = acceptedItems[i].ItemID;
            }
        }

        /// <summary>
        /// Returns only the first entry with a matching ID, not the total across duplicate entries.
        /// </summary>
        public bool TryGetRockets(ItemID id, out ItemStack rockets)
        {
            rockets = ItemStack.Empty();

            for (int i = 0; i < storedRockets.Count; i++)
            {
                ItemStack stack = storedRockets[i];

                if (stack.itemID.Equals(id))
                {
                    rockets = storedRockets[i];
                    return true;
                }
            }

            return false;
        }

        public void RemoveRockets(ItemID id, int quantity)
        {
            for (int i = 0; i < storedRockets.Count; i++)
            {
                ItemStack stack = storedRockets[i];

                if (stack.itemID.Equals(id))
                {
                    // Only the first matching entry is reduced; a quantity larger than that entry
                    // removes it entirely and leaves later entries for the same ID untouched.
                    int newQuantity = storedRockets[i].quantity - quantity;

                    if (newQuantity > 0)
                    {
                        storedRockets[i] = new ItemStack
                        {
                            itemID = id,
                            quantity = newQuantity
                        };
                    }
                    else
                    {
                        // Removing while indexing is harmless here because the method returns
                        // immediately afterwards.
                        storedRockets.RemoveAt(i);
                    }

                    return;
                }
            }
        }
    }
}
