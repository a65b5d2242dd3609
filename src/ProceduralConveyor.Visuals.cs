using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public partial class ProceduralConveyor
    {
        /// <summary>
        /// Keeps visualPool index for index with syncedItems on every peer: an added item gets a
        /// visual and a removed one takes its own away. Progress changes need nothing here, since
        /// UpdateVisualTransforms moves the visuals each frame.
        /// </summary>
        private void OnSyncedItemsChanged(NetworkListEvent<NetworkConveyorItem> changeEvent)
        {
            switch (changeEvent.Type)
            {
                case NetworkListEvent<NetworkConveyorItem>.EventType.Add:
                    SpawnVisualForItem(changeEvent.Value);
                    break;
                case NetworkListEvent<NetworkConveyorItem>.EventType.Remove:
                case NetworkListEvent<NetworkConveyorItem>.EventType.RemoveAt:
                    if (changeEvent.Index < visualPool.Count)
                    {
                        if (visualPool[changeEvent.Index] != null) Destroy(visualPool[changeEvent.Index]);
                        visualPool.RemoveAt(changeEvent.Index);
                    }
                    break;
                case NetworkListEvent<NetworkConveyorItem>.EventType.Value:
                    break;
                default:
                    RefreshVisualPool();
                    break;
            }

            // An item without a visual prefab leaves a gap, so the pool is rebuilt to line up again.
            if (visualPool.Count != syncedItems.Count)
                RefreshVisualPool();
        }
    }
}
