using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Structure with networked input buffers, one per input tile, and one networked output buffer;
    /// buffers are only written on the server.
    /// </summary>
    public abstract class IOStructure : Structure, IItemHandler, IItemProvider, IConveyorConnectable
    {
        [Header("Connection Ports")]
        [SerializeField] private ConnectionPort connectionPortPrefab;
        protected NetworkList<ItemStack> inputBuffers;

        [Header("IO Settings")]
        [SerializeField] protected ItemCategories acceptedItemCategories = ItemCategories.None;
        [SerializeField] private float conveyorConnectDistance = 0.5f;
        public float ConveyorConnectDistance => conveyorConnectDistance;

        // Public read-only properties for external systems (UI, Visuals)
        public IReadOnlyList<HexTile> InputTiles => inputTiles.AsReadOnly();
        public IReadOnlyList<HexTile> OutputTiles => outputTiles.AsReadOnly();
        public abstract int InputTileCount { get; }
        /// <summary>
        /// Defaults to a single output; subclasses may override to zero or more.
        /// </summary>
        public virtual int OutputTileCount { get => 1; }
        protected readonly List<HexTile> inputTiles = new List<HexTile>();
        protected readonly List<HexTile> outputTiles = new List<HexTile>();
        protected NetworkVariable<ItemStack> outputBuffer =
            new NetworkVariable<ItemStack>(
                ItemStack.Empty(),
                NetworkVariableReadPermission.Everyone,
                NetworkVariableWritePermission.Server);


        // Inventory changed.
        protected bool inventoryDirty = false;

        // UI changed.
        protected bool uiDirty = false;

        // Visual elements
        protected TMPro.TextMeshPro statusDisplay = null;

        protected override void Awake()
        {
            base.Awake();

            // Initialize buffers to an empty state from the start
            inputBuffers = new NetworkList<ItemStack>();
        }

        /// <summary>
        /// Takes up to amount from the output buffer; the item is cleared once the quantity reaches
        /// zero.
        /// </summary>
        public ItemStack PullItem(int amount)
        {
            if (outputBuffer.Value.quantity <= 0)
                return ItemStack.Empty();

            int quantityToPull = Mathf.Min(amount, outputBuffer.Value.quantity);
            var itemToTransfer = new ItemStack(outputBuffer.Value.itemID, quantityToPull);

            ItemStack currentStack = outputBuffer.Value;
            currentStack.quantity -= quantityToPull;
            if (currentStack.quantity == 0)
                currentStack.itemID = ItemID.None; // Clear item if stack is empty
            outputBuffer.Value = currentStack;

            uiDirty = true;
            return itemToTransfer;
        }
        /// <summary>
        /// Accepts as much of the stack as fits in one slot and returns the rest; a stack never
        /// spreads across several slots.
        /// </summary>
        public virtual ItemStack PushItem(ItemStack incomingStack)
        {
            if (inputBuffers == null || inputBuffers.Count == 0)
                return incomingStack; // No input buffers, cannot accept items

            if (incomingStack.quantity <= 0)
                return incomingStack;

            var itemData = ItemDatabase.Instance.GetItemByID(incomingStack.itemID);

            // Check if the item is of an accepted category for this structure
            if (itemData == null || !HasAcceptedCategory(itemData) || !CanAcceptItem(itemData))
            {
                return incomingStack; // Cannot accept this item; return it
            }

            int maxStackSize = itemData.MaxStackSize;

            // Find a slot. Prioritize slots that already have the same item.
            int bufferIndex = -1;

            // First, try to find a stack that already contains this item.
            for (int i = 0; i < inputBuffers.Count; i++)
            {
                // Matches the first slot with this item even when that slot is full, in which case
                // nothing is accepted.
                if (inputBuffers[i].itemID == incomingStack.itemID)
                {
                    bufferIndex = i;
                    break;
                }
            }

            // If no suitable stack found, look for an empty slot.
            if (bufferIndex == -1)
            {
                for (int i = 0; i < inputBuffers.Count; i++)
                {
                    if (inputBuffers[i].itemID == ItemID.None)
                    {
                        bufferIndex = i;
                        break;
                    }
                }
            }

            if (bufferIndex == -1) return incomingStack; // No slot available; cannot accept items
            var bufferStack = inputBuffers[bufferIndex];

            // Calculate how much space is left in the chosen slot.
            int spaceInStack = maxStackSize - bufferStack.quantity;

            // Determine how many items we can actually accept (up to 'spaceInStack' or 'incomingStack.quantity')
            int acceptedQuantity = Mathf.Min(spaceInStack, incomingStack.quantity);

            if (acceptedQuantity > 0)
            {
                // Add the accepted amount to our buffer.
                if (bufferStack.itemID == ItemID.None) // If slot was empty, assign the item
                {
                    inputBuffers[bufferIndex] = new ItemStack(incomingStack.itemID, acceptedQuantity);
                }
                else // Otherwise, just add to the quantity
                {
                    bufferStack.quantity += acceptedQuantity;
                    inputBuffers[bufferIndex] = bufferStack; // Copy back
                }

                // "Remove" the accepted amount from the incoming stack.
                incomingStack.quantity -= acceptedQuantity;

                inventoryDirty = true; // Mark inventory as dirty
                uiDirty = true; // Mark UI as dirty
            }

            // Return the portion of the stack that wasn't accepted.
            return incomingStack;
        }
        protected bool HasAcceptedCategory(ItemData itemData)
        {
            // Categories are flags, so any overlapping bit counts as accepted; None accepts
            // nothing.
            return (itemData.Categories & acceptedItemCategories) != 0;
        }
        protected virtual bool CanAcceptItem(ItemData itemData)
        {
            // Can be overridden for more specific filtering (e.g., only certain ores for a specific structure)

            return true;
        }
        /// <summary>
        /// Sealed so every subclass goes through buffer setup; subclasses hook in through the
        /// IOPlacementContext overload, which runs last.
        /// </summary>
        protected sealed override void OnPlaced(PlacementContext ctx)
        {
            base.OnPlaced(ctx);

            IOPlacementContext ioCtx = ctx as IOPlacementContext;
            if (ioCtx == null)
                throw new System.ArgumentException("PlacementContext must be of type IOPlacementContext", nameof(ctx));

            // Apply context to this structure
            outputTiles.Clear();
            // Only the primary output is kept here; junctions replace this list in their own
            // OnPlaced.
            if (OutputTileCount > 0 && ioCtx.PrimaryOutput != null)
                outputTiles.Add(ioCtx.PrimaryOutput);

            inputTiles.Clear();
            inputTiles.AddRange(ioCtx.Inputs);

            // Setup I/O buffers
            // Only the server should initialize the network buffers.
            if (IsServer)
            {
                // The buffer count must equal the input tile count, since subclasses index buffers
                // by input position.
                inputBuffers.Clear();
                for (int i = 0; i < inputTiles.Count; i++)
                    inputBuffers.Add(ItemStack.Empty());

                outputBuffer.Value = ItemStack.Empty();
            }

            // Setup visual displays
            SetupStatusDisplay();

            inventoryDirty = true; // Mark inventory as dirty
            uiDirty = true; // Mark UI as dirty

            SpawnConnectionPorts();
            OnPlaced(ioCtx);
        }
        protected virtual void OnPlaced(IOPlacementContext ctx) { }
        /// <summary>
        /// Output faces the rotation and inputs gather around the tile opposite it.
        /// </summary>
        public override PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
        {
            if (tile == null) throw new System.ArgumentNullException(nameof(tile));

            int neighborCount = tile.Neighbors.Count;
            // Example on a hexagon with rotation 1: output is neighbour 1 and the opposite input
            // is neighbour 4.
            rotationIndex = Mathf.Clamp(rotationIndex, 0, neighborCount - 1);

            // 1. Determine the Primary Output
            List<HexTile> outputs = new List<HexTile>();
            if (OutputTileCount > 0)
            {
                // Use the rotationIndex.
                outputs.Add(tile.Neighbors[rotationIndex]);
            }

            // 2. Determine the Inputs
            List<HexTile> inputs = new List<HexTile>();
            int inputsToSet = Mathf.Min(InputTileCount, neighborCount - (OutputTileCount > 0 ? 1 : 0));

            if (inputsToSet > 0)
            {
                // Define the primary input as the tile opposite to the main output.
                int oppositeIndex = (rotationIndex + neighborCount / 2) % neighborCount;

                switch (inputsToSet)
                {
                    case 1:
                        inputs.Add(tile.Neighbors[oppositeIndex]);
                        break;
                    case 2:
                        // For 2 inputs, place them on the two sides of the opposite tile.
                        inputs.Add(tile.Neighbors[(oppositeIndex - 1 + neighborCount) % neighborCount]);
                        inputs.Add(tile.Neighbors[(oppositeIndex + 1) % neighborCount]);
                        break;
                    case 3:
                        // For 3 inputs, use the opposite tile and both its sides.
                        inputs.Add(tile.Neighbors[(oppositeIndex - 1 + neighborCount) % neighborCount]);
                        inputs.Add(tile.Neighbors[oppositeIndex]);
                        inputs.Add(tile.Neighbors[(oppositeIndex + 1) % neighborCount]);
                        break;
                    default:
                        // For more, distribute evenly, skipping the output tile if it exists.
                        List<int> availableInputIndices = new List<int>();
                        for (int i = 0; i < neighborCount; i++)
                        {
                            if (OutputTileCount == 0 || i != rotationIndex)
                                availableInputIndices.Add(i);
                        }

                        for (int i = 0; i < inputsToSet; i++)
                        {
                            // Spreads inputs evenly over the free indices; rounding can pick the
                            // same index twice.
                            float t = (float)i / (inputsToSet - 1);
                            int indexInAvailableList = Mathf.RoundToInt(Mathf.Lerp(0, availableInputIndices.Count - 1, t));
                            inputs.Add(tile.Neighbors[availableInputIndices[indexInAvailableList]]);
                        }
                        break;
                }
            }

            return new IOPlacementContext(tile, this, rotationIndex, outputs, inputs);
        }
        /// <summary>
        /// Merges into the output buffer only if it is empty or already holds the same item;
        /// otherwise the output is dropped. The total is capped at the item's stack size, or 999 if
        /// the item is unknown, and any excess is lost.
        /// </summary>
        protected void AddToOutput(ItemStack output)
        {
            ItemStack currentOutput = outputBuffer.Value;

            if (currentOutput.itemID == ItemID.None)
            {
                currentOutput = output;
            }
            else if (currentOutput.itemID == output.itemID)
            {
                currentOutput.quantity += output.quantity;
            }
            else return; // Cannot accept different items in output buffer

            // Clamp to max stack size
            ItemData itemData = ItemDatabase.Instance.GetItemByID(currentOutput.itemID);
            int maxStackSize = itemData != null ? itemData.MaxStackSize : 999;

            currentOutput.quantity = Mathf.Min(currentOutput.quantity, maxStackSize);
            outputBuffer.Value = currentOutput;
        }
        /// <summary>
        /// Partial consumption is not rolled back: on false, whatever was found has already been
        /// removed.
        /// </summary>
        protected bool ConsumeFromInput(ItemID itemId, int amount)
        {
            int amountRemaining = amount;

            // Iterate through input slots to consume the resource
            for (int i = 0; i < inputBuffers.Count; i++)
            {
                var itemStack = inputBuffers[i];
                if (itemStack.itemID != itemId)
                    continue;

                if (itemStack.quantity >= amountRemaining)
                {
                    // Found enough in this one stack
                    itemStack.quantity -= amountRemaining;
                    if (itemStack.quantity == 0) itemStack.itemID = ItemID.None; // Clear item if stack is empty
                    inputBuffers[i] = itemStack;
                    return true;
                }
                else
                {
                    // Not enough in this stack, take it all and continue searching
                    amountRemaining -= itemStack.quantity;
                    itemStack.quantity = 0;
                    itemStack.itemID = ItemID.None; // Clear item if stack is empty
                    inputBuffers[i] = itemStack;
                }
            }

            // If we exited the loop, we didn't find enough to consume
            return false;
        }
        /// <summary>
        /// Takes only from the given slot and does nothing if it has too few.
        /// </summary>
        protected bool ConsumeFromInput(int inputIndex, int amount)
        {
            if (inputBuffers == null || inputIndex < 0 || inputIndex >= inputBuffers.Count)
                return false;

            var itemStack = inputBuffers[inputIndex];
            if (itemStack.quantity >= amount)
            {
                itemStack.quantity -= amount;
                if (itemStack.quantity == 0) itemStack.itemID = ItemID.None; // Clear item if stack is empty
                inputBuffers[inputIndex] = itemStack;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Sums across all slots, so the amount may be spread over several stacks.
        /// </summary>
        protected bool HasInputQuantity(ItemID itemId, int amount)
        {
            int totalQuantity = 0;

            // Sum the quantity of the required item across all input slots
            foreach (var itemStack in inputBuffers)
            {
                if (itemStack.itemID == itemId)
                {
                    totalQuantity += itemStack.quantity;
                }
            }

            return totalQuantity >= amount;
        }
        protected virtual void SetupStatusDisplay()
        {
            statusDisplay = TextMeshUtils.CreateWorldText(
                "Status: ",
                transform,
                Vector3.up * 2.5f,
                1,
                Color.yellow);

            // Rotate text to be visible from above (planet-relative)
            statusDisplay.transform.localRotation = Quaternion.Euler(90, 0, 0);
        }
        protected void SpawnConnectionPorts()
        {
            if (connectionPortPrefab == null) return;

            // Spawn Output Ports
            foreach (var tile in outputTiles)
            {
                SpawnPort(tile, true);
            }

            // Spawn Input Ports
            foreach (var tile in inputTiles)
            {
                SpawnPort(tile, false);
            }
        }
        private void SpawnPort(HexTile tile, bool isOutput)
        {
            var port = Instantiate(connectionPortPrefab, transform, false);
            port.SetPortVisual(isOutput);

            // Calculate direction
            Vector3 worldPos = tile.WorldPosition;
            // Direction is measured in local space and flattened so the port lies in the
            // structure's own horizontal plane.
            Vector3 localPos = transform.InverseTransformPoint(worldPos);
            localPos.y = 0; // Flatten to XZ plane
            localPos.Normalize();

            // A neighbour straight above or below normalizes to zero and would give no valid look
            // rotation.
            if (localPos != Vector3.zero)
            {
                port.transform.localRotation = Quaternion.LookRotation(localPos, Vector3.up);
            }
        }
        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            // The list is created in Awake, so this disposes it once the object leaves the
            // network.
            if (inputBuffers != null)
                inputBuffers.Dispose();
        }
        public override void OnDestroy()
        {
            base.OnDestroy();

            if (statusDisplay != null)
                Destroy(statusDisplay.gameObject);
        }
    }
}
