/*
 * Base for structures that run recipes over time on the server. Whenever the inventory is marked
 * dirty, the next recipe is chosen from the input buffers. Each frame, the working flag is
 * recomputed from tile validity and output space. While working, a timer fires Produce once per
 * production interval, which consumes recipe inputs and adds the output. The working flag is a
 * network variable, and every instance redraws its status text only when the UI is marked dirty.
 */
using ZenleVia.PlanetFactory.Databases;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public abstract class ProductionStructure : IOStructure
    {
        [Header("Production Settings")]
        [SerializeField] private float baseProductionInterval = 1f;
        [SerializeField] protected float productionTimeMultiplier = 1f;

        protected float productionTimer = 0f;
        protected Recipe? currentRecipe = null;

        private readonly NetworkVariable<bool> isWorking = new();

        public bool IsWorking { get => isWorking.Value; protected set => isWorking.Value = value; }
        public bool ValidTile { get; private set; }
        public virtual bool CustomProductionTimerHandling => false;
        private ItemID[] cachedInputIds;
        protected float ProductionInterval =>
            (currentRecipe.HasValue ? currentRecipe.Value.baseProductionTime : baseProductionInterval) * productionTimeMultiplier;
        protected virtual ItemData ProducedItemData => currentRecipe.HasValue
            ? ItemDatabase.Instance.GetItemByID(currentRecipe.Value.outputItem.itemID)
            : null;

        protected override void OnPlaced(IOPlacementContext ctx)
        {
            base.OnPlaced(ctx);
            // Reused by DetermineNextRecipe to hold each input buffer's item ID without allocating
            // on every call.
            cachedInputIds = new ItemID[inputTiles.Count];
            ValidTile = IsOnValidTile();
        }

        protected override void Update()
        {
            base.Update();

            if (IsServer)
            {
                if (inventoryDirty)
                {
                    // Recipe lookup runs only after an inventory change, not every frame; Produce
                    // sets the flag again after each cycle.
                    currentRecipe = DetermineNextRecipe();
                    inventoryDirty = false;
                }
                UpdateWorkingState();
                if (IsWorking)
                {
                    if (CustomProductionTimerHandling)
                        Produce();
                    else
                        ProduceOverTime();
                }
            }

            UpdateStatusUI();
        }

        private void ProduceOverTime()
        {
            // The timer grows until it reaches the interval, so production fires on the first
            // frame at or past it, and any overshoot is dropped when the timer resets.
            if (productionTimer < ProductionInterval)
            {
                productionTimer += Time.deltaTime;
                return;
            }
            Produce();
            productionTimer = 0f;
        }
        protected void UpdateWorkingState()
        {
            bool canWork = ValidTile && CanProduce();
            if (canWork == IsWorking) return;

            IsWorking = canWork;
            uiDirty = true;

            if (IsWorking) OnStartWorking();
            else OnStopWorking();
        }

        protected virtual void OnStartWorking() { }
        protected virtual void OnStopWorking() => productionTimer = 0f;

        protected virtual void Produce()
        {
            if (!currentRecipe.HasValue)
                return;

            var recipe = currentRecipe.Value;

            if (recipe.inputItems != null && recipe.inputItems.Length > 0)
            {
                // All inputs are checked before any are consumed, so a missing ingredient leaves
                // the buffers untouched.
                foreach (var stack in recipe.inputItems)
                    if (!HasInputQuantity(stack.itemID, stack.quantity))
                        return;

                foreach (var stack in recipe.inputItems)
                    ConsumeFromInput(stack.itemID, stack.quantity);
            }

            AddToOutput(recipe.outputItem);
            inventoryDirty = true;
            uiDirty = true;
        }

        protected virtual Recipe? DetermineNextRecipe()
        {
            if (inputBuffers == null || inputBuffers.Count == 0)
                return null;

            for (int i = 0; i < inputBuffers.Count; i++)
                cachedInputIds[i] = inputBuffers[i].itemID;

            // Empty slots are filtered out only to enforce the minimum count; the lookup below
            // still receives the full array, including None entries.
            var ids = System.Array.FindAll(cachedInputIds, id => id != ItemID.None);
            if (ids.Length < InputTileCount) return null;

            return RecipeDatabase.Instance.TryGetRecipe(cachedInputIds, out var recipe)
                ? recipe
                : (Recipe?)null;
        }

        protected virtual bool CanProduce() =>
            currentRecipe.HasValue &&
            outputBuffer.Value.quantity < (ProducedItemData?.MaxStackSize ?? 999);

        protected virtual bool IsOnValidTile() => true;

        protected virtual void UpdateStatusUI()
        {
            if (!statusDisplay || !uiDirty) return;

            // UI rebuilt only when transitioning
            if (!ValidTile)
            {
                statusDisplay.text = "Cannot produce here";
                statusDisplay.color = Color.red;
            }
            else
            {
                statusDisplay.text = $"Status: {(IsWorking ? "Working" : "Idle")}\nStored: {outputBuffer.Value.quantity}";
                statusDisplay.color = Color.yellow;
            }

            uiDirty = false;
            TextMeshUtils.LookAtCamera(statusDisplay);
        }
    }
}
