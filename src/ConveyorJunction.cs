/*
 * Routes item stacks through a tile with several input and output neighbors, and is shared by the
 * merger and splitter subclasses. MakePlacementContext chooses output neighbors around the
 * rotation and input neighbors from the far side, and OnPlaced copies every chosen output into
 * outputTiles on the server. PushItem and PullItem fill and drain input buffers that each hold one
 * whole stack, while the server's Update moves one stack per frame to an output neighbor. Separate
 * round-robin cursors make each of these resume after the slot it last used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    public abstract class ConveyorJunction : IOStructure
    {
        public abstract override int InputTileCount { get; }
        public abstract override int OutputTileCount { get; }
        /// <summary>
        /// Called at the end of the base placement step, when outputTiles holds only the primary
        /// output; the server then replaces that list with every chosen output so a splitter can
        /// feed all three.
        /// </summary>
        protected override void OnPlaced(IOPlacementContext ioCtx)
        {
            if (InputTileCount + OutputTileCount > 6)
                Debug.LogWarning($"{name}: ConveyorJunction has more than 6 total ports. Some may be ignored.");
            // Only the server populates connections to avoid desync
            if (IsServer)
            {
                outputTiles.Clear();
                foreach (var outTile in ioCtx.Outputs)
                    outputTiles.Add(outTile);
            }
        }
        public override PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
        {
            if (tile == null) throw new System.ArgumentNullException(nameof(tile));
            if (tile.Neighbors == null || tile.Neighbors.Count == 0) return new PlacementContext(tile, this, 0);
            int neighborCount = tile.Neighbors.Count;

            // Out-of-range rotations reset to 0 instead of being clamped, so 7 on six neighbors
            // becomes 0, not 5.
            if (rotationIndex < 0 || rotationIndex >= neighborCount) rotationIndex = 0;

            List<HexTile> outputs = new List<HexTile>();
            List<HexTile> inputs = new List<HexTile>();
            HashSet<int> usedIndices = new HashSet<int>();

            // 1. Determine main output(s)
            int numberOfOutputsToSet = Mathf.Min(OutputTileCount, neighborCount);
            if (numberOfOutputsToSet > 0)
            {
                // For a single output, it is the direct rotation.
                // For multiple, distribute them around the rotation index.
                int outputOffset = -(numberOfOutputsToSet - 1) / 2;

                // Unary minus applies before the truncating division, so three outputs get offset
                // -1 and take rotation-1, rotation and rotation+1, while two outputs get offset 0
                // and take rotation and rotation+1.
                for (int i = 0; i < numberOfOutputsToSet; i++)
                {
                    int outputIndex = (rotationIndex + outputOffset + i + neighborCount) % neighborCount;
                    outputs.Add(tile.Neighbors[outputIndex]);
                    usedIndices.Add(outputIndex);
                }
            }

            // 2. Determine inputs by searching the REMAINING neighbors
            int remainingNeighbors = neighborCount - usedIndices.Count;
            int numberOfInputsToSet = Mathf.Min(InputTileCount, remainingNeighbors);

            // The search begins neighborCount/2 steps past the rotation and is shifted by the same
            // centering rule, so a merger at rotation 0 on six neighbors takes inputs 2, 3 and 4.
            if (numberOfInputsToSet > 0)
            {
                // We search starting from a tile opposite to the output's rotation
                int searchStartIndex = (rotationIndex + (neighborCount / 2)) % neighborCount;
                // We need to find enough inputs, wrapping around as needed.
                int searchOffset = -(numberOfInputsToSet - 1) / 2;

                int inputsFound = 0;
                // The cap leaves room to step over every output index, so the loop stays bounded
                // yet still reaches enough free neighbors; once the scan wraps, the used set stops
                // any neighbor from being listed twice.
                int maxSearchSteps = numberOfInputsToSet + usedIndices.Count + 2;
                // Search the neighbors until enough inputs are found
                for (int i = 0; i < maxSearchSteps && inputsFound < numberOfInputsToSet; i++)
                {
                    int inputIndex = (searchStartIndex + searchOffset + i + neighborCount) % neighborCount;

                    // If this neighbor hasn't been used as an output, we can use it as an input.
                    if (!usedIndices.Contains(inputIndex))
                    {
                        inputs.Add(tile.Neighbors[inputIndex]);
                        usedIndices.Add(inputIndex); // Mark as used
                        inputsFound++;
                    }
                }
            }

            return new IOPlacementContext(tile, this, rotationIndex, outputs, inputs);
        }
        /// <summary>
        /// Takes a stack only whole and only into an empty buffer, with no category check and no
        /// merging into a matching stack; returning Empty means accepted, and returning the input
        /// unchanged means rejected.
        /// </summary>
        public override ItemStack PushItem(ItemStack incomingStack)
        {
            if (incomingStack.IsEmpty)
            {
                return ItemStack.Empty();
            }
            if (inputBuffers == null || inputBuffers.Count == 0)
            {
                return incomingStack;
            }

            // With three buffers, the cursor at 1 and buffer 1 full, the stack goes to buffer 2
            // and the cursor moves to 0.
            int startIndex = nextBufferToFill;
            for (int i = 0; i < inputBuffers.Count; i++)
            {
                int currentIndex = (startIndex + i) % inputBuffers.Count;
                if (inputBuffers[currentIndex].IsEmpty)
                {
                    // Found an empty slot, place the item there
                    inputBuffers[currentIndex] = incomingStack;

                    // Move the round-robin pointer to the next buffer for the next push
                    nextBufferToFill = (currentIndex + 1) % inputBuffers.Count;

                    inventoryDirty = true;
                    uiDirty = true;
                    return ItemStack.Empty(); // All items accepted
                }
            }

            return incomingStack;
        }
        /// <summary>
        /// Drains the input buffers, not the output buffer, and serves each call from one buffer
        /// only: a buffer of 5 answers a request of 3 with 3 and keeps 2, and answers a request of
        /// 8 with all 5.
        /// </summary>
        public ItemStack PullItem(int amount)
        {
            if (amount <= 0 || inputBuffers == null || inputBuffers.Count == 0)
            {
                return ItemStack.Empty();
            }

            int startIndex = nextBufferToPull;
            for (int i = 0; i < inputBuffers.Count; i++)
            {
                int currentIndex = (startIndex + i) % inputBuffers.Count;
                ItemStack bufferStack = inputBuffers[currentIndex];

                if (!bufferStack.IsEmpty)
                {
                    int amountToPull = Math.Min(bufferStack.quantity, amount);
                    ItemStack stackToReturn = bufferStack.WithQuantity(amountToPull);

                    int remainingInBuffer = bufferStack.quantity - amountToPull;
                    inputBuffers[currentIndex] = remainingInBuffer > 0 ? bufferStack.WithQuantity(remainingInBuffer) : ItemStack.Empty();

                    // Update round-robin pointer for the next pull
                    nextBufferToPull = (currentIndex + 1) % inputBuffers.Count;
                    uiDirty = true;
                    return stackToReturn;
                }
            }
            return ItemStack.Empty();
        }
        protected override void Update()
        {
            base.Update(); // Sync buffers
            if (!IsServer) return;
            if (inputBuffers == null || inputBuffers.Count == 0 || outputTiles.Count == 0) return;

            // 1. Round-robin to find the next non-empty buffer to push from
            int startIndex = nextBufferToEmpty;
            int bufferToPushFrom = -1;
            for (int i = 0; i < inputBuffers.Count; i++)
            {
                int currentIndex = (startIndex + i) % inputBuffers.Count;
                if (!inputBuffers[currentIndex].IsEmpty)
                {
                    bufferToPushFrom = currentIndex;
                    break;
                }
            }
            if (bufferToPushFrom == -1) return; // All buffers empty

            // 2. Round-robin to find the next valid NEIGHBOR to push to
            int neighborStartIndex = nextNeighborToPushTo;
            ItemStack itemToPush = inputBuffers[bufferToPushFrom];
            bool pushSuccessful = false;

            // If no output accepts, no cursor moves, so the same buffer and neighbor order are
            // retried next frame.
            for (int i = 0; i < outputTiles.Count; i++)
            {
                int currentNeighborIndex = (neighborStartIndex + i) % outputTiles.Count;
                HexTile outTile = outputTiles[currentNeighborIndex];

                // Check for a machine first
                if (outTile.GetFirstContentOfType<IItemHandler>(out var machine))
                {
                    // A tile holding an IItemHandler is never offered to a conveyor on the same
                    // tile. Any partial take, say 2 of 5, counts as success and leaves 3 in the
                    // buffer.
                    ItemStack remainingStack = machine.PushItem(itemToPush);
                    if (remainingStack.quantity < itemToPush.quantity) // Check if at least some items were pushed
                    {
                        UpdateBufferAfterPush(bufferToPushFrom, remainingStack);
                        nextNeighborToPushTo = (currentNeighborIndex + 1) % outputTiles.Count;
                        pushSuccessful = true;
                    }
                }
                // Else, check for a conveyor
                else if (outTile.GetFirstContentOfType<ProceduralConveyor>(out var conveyor))
                {
                    // A conveyor takes all or nothing, so success empties the buffer.
                    if (conveyor.TryAcceptItem(itemToPush, transform.position))
                    {
                        UpdateBufferAfterPush(bufferToPushFrom, ItemStack.Empty());
                        nextNeighborToPushTo = (currentNeighborIndex + 1) % outputTiles.Count;
                        pushSuccessful = true;
                    }
                }

                if (pushSuccessful)
                {
                    // Cursors advance only after a push, each to the slot after the one used, and
                    // one push ends the frame.
                    nextBufferToEmpty = (bufferToPushFrom + 1) % inputBuffers.Count;
                    uiDirty = true;
                    return; // Exit after one successful push attempt per update
                }
            }
        }
        private void UpdateBufferAfterPush(int index, ItemStack remaining)
        {
            inputBuffers[index] = remaining.IsEmpty ? ItemStack.Empty() : remaining;
        }
        /// <summary>
        /// These are plain fields, not network state; each is taken modulo the current count when
        /// used, so a stale value still indexes in range.
        /// </summary>
        private int nextBufferToFill = 0;
        private int nextBufferToEmpty = 0;
        private int nextNeighborToPushTo = 0;
        private int nextBufferToPull = 0;
    }
}
