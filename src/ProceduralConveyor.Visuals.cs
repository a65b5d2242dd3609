using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public partial class ProceduralConveyor
    {
        /// <summary>
        /// Keeps visualPool index for index with syncedItems on every peer. Progress changes need
        /// nothing here, since UpdateVisualTransforms moves the visuals each frame.
        /// </summary>
        private void OnSyncedItemsChanged(NetworkListEvent<NetworkConveyorItem> changeEvent)
        {
            if (changeEvent.Type != NetworkListEvent<NetworkConveyorItem>.EventType.Value)
                RefreshVisualPool();
        }
    }
}
