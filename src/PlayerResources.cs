using Unity.Netcode;
using ZenleVia.Logging;
using System;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Main script for managing player resources. This includes checking their inventory
    /// for certain items and removing post-construction.
    /// </summary>
    public class PlayerResources : NetworkBehaviour, INetworkPlayerComponent
    {
        public delegate void OnResourcesChangedDelegate(ItemStack newStack, ItemStack oldStack);
        public event OnResourcesChangedDelegate OnResourcesChanged;

        /// <summary>
        /// Replicated by Netcode; clients observe changes, and the server-only methods below mutate
        /// it.
        /// </summary>
        private NetworkList<ItemStack> resources = new();


        public void Initialize()
        {
        }

        private void OnEnable()
        {
            // Forwards every list change, including adds with no meaningful previous value, to
            // OnResourcesChanged.
            resources.OnListChanged += Resources_OnListChanged;
        }

        private void OnDisable()
        {
            resources.OnListChanged -= Resources_OnListChanged;
        }

        private void Resources_OnListChanged(NetworkListEvent<ItemStack> changeEvent)
        {
            var newStack = changeEvent.Value;
            var oldStack = changeEvent.PreviousValue;
            OnResourcesChanged?.Invoke(newStack, oldStack);
        }


        /// <summary>
        /// Returns true if the item resources is contained within the resources list.
        /// </summary>
        public bool HasResource(ItemID itemID, int quantity)
        {
            // True only when a single stack holds the quantity; the same amount split across
            // stacks returns false.
            foreach (var stack in resources)
            {
                if (stack.itemID == itemID && stack.quantity >= quantity)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Removes a resource item with a given quantity from the resources list if it exists. Server only.
        /// </summary>
        public bool TryWithdrawResource(ItemID itemID, int quantity)
        {
            if (!IsServer)
            {
                DLogger.LogDevError("TryWithdrawResource called on client!", this);
                return false;
            }

            // Takes from the first stack big enough; stacks reduced to 0 remain in the list.
            for (int i = 0; i < resources.Count; i++)
            {
                ItemStack stack = resources[i];
                if (stack.itemID == itemID && stack.quantity >= quantity)
                {
                    stack.quantity -= quantity;
                    resources[i] = stack;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Add an item to the inventory. Returns true if fully added. Server only.
        /// </summary>
        /// <param name="itemID">The ID of the item to add.</param>
        /// <param name="quantity">How many to add.</param>
        /// <param name="remainder">Returns 0 if all added, else returns the leftover.</param>
        public bool AddResource(ItemID itemID, int quantity, out int remainder)
        {
            // AddResource has no server check itself, unlike TryWithdrawResource.
            remainder = quantity;

            int maxSlotSize = GetMaxSlotSize(itemID);

            // Try to add to existing stacks
            for (int i = 0; i < resources.Count; i++)
            {
                if(resources[i].itemID != itemID)
                {
                    continue;
                }

                // Get inventory item to look at current amount
                ItemStack stack = resources[i];

                int spaceLeft = maxSlotSize - stack.quantity;
                // Example: max 100, stack at 95, adding 20 puts 5 here and carries 15 onward.
                int amountToAdd = Math.Min(spaceLeft, quantity);

                stack.quantity += amountToAdd;
                resources[i] = stack;
                remainder = quantity - amountToAdd;

                if (remainder == 0) return true;
                quantity = remainder;
            }

            // If none or not enough, try to add to a free slot
            int toAdd = Math.Min(maxSlotSize, quantity);
            // Only one new stack is appended, so adding more than one full stack beyond existing
            // space leaves a remainder; with max 100, adding 250 to nothing returns remainder 150.
            resources.Add(new ItemStack { itemID = itemID, quantity = toAdd });
            remainder = quantity - toAdd;

            return remainder == 0;
        }

        // Convenient to have in one place
        int GetMaxSlotSize(ItemID itemID)
        {
            var data = ItemDatabase.Instance.GetItemByID(itemID);

            // Items missing from the database fall back to a stack size of 100.
            return data != null ? data.MaxStackSize : 100;
        }
    }
}
