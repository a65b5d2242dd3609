/*
 * Collects pushed items into a small fixed set of slots and ships them on a timer. Each interval,
 * the stacks moved to the in-flight list during the previous interval are logged as sent and
 * dropped. Then every non-empty slot is moved into that list and cleared, so an item waits up to
 * two intervals before it is reported.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class SpaceElevator : Structure, IItemHandler
    {
        [SerializeField] private int processingBufferSize = 3;
        [SerializeField] private float processingInterval = 1f;

        private readonly List<HexTile> inputTiles = new();
        /// <summary>
        /// Returns the parent tile's neighbors once placed, otherwise the empty local list.
        /// </summary>
        public IReadOnlyList<HexTile> InputTiles => ParentTile != null ? ParentTile.Neighbors : inputTiles;

        private readonly List<ItemStack> currentlyProcessing = new();

        private ItemStack[] processingBuffer;
        private float processingTimer = 0f;

        protected override void Awake()
        {
            base.Awake();
            // Slot count is fixed in Awake, so later inspector changes to the buffer size do not
            // resize it.
            processingBuffer = new ItemStack[processingBufferSize];
        }

        public ItemStack PushItem(ItemStack incomingStack)
        {
            if (incomingStack.IsEmpty) return incomingStack;

            ItemData data = ItemDatabase.Instance.GetItemByID(incomingStack.itemID);
            if (data == null) return incomingStack;

            for (int i = 0; i < processingBuffer.Length; i++)
            {
                // A ref to the array element lets the assignments below write straight into the
                // slot.
                ref ItemStack current = ref processingBuffer[i];

                // If slot empty or can stack with existing
                if (current.IsEmpty || current.itemID == incomingStack.itemID)
                {
                    int availableSpace = current.IsEmpty ? data.MaxStackSize : data.MaxStackSize - current.quantity;
                    int toInsert = Mathf.Min(availableSpace, incomingStack.quantity);

                    current = current.IsEmpty
                        ? new ItemStack(incomingStack.itemID, toInsert)
                        : new ItemStack(current.itemID, current.quantity + toInsert);

                    incomingStack.quantity -= toInsert;

                    if (incomingStack.quantity <= 0)
                        return ItemStack.Empty();
                }
            }

            return incomingStack; // Return leftover
        }

        protected override void Update()
        {
            base.Update();

            if (processingTimer < processingInterval)
            {
                processingTimer += Time.deltaTime;
                return;
            }

            processingTimer = 0f;
            ProcessBuffer();
        }

        private void ProcessBuffer()
        {
            foreach (ItemStack stack in currentlyProcessing)
            {
                if (!stack.IsEmpty) 
                    Debug.Log($"Sent {stack.quantity} of item ID {stack.itemID} to orbit.");
            }

            currentlyProcessing.Clear();

            for (int i = 0; i < processingBuffer.Length; i++)
            {
                if (processingBuffer[i].IsEmpty)
                    continue;

                currentlyProcessing.Add(processingBuffer[i]);
                processingBuffer[i] = ItemStack.Empty();
            }
        }
    }
}
