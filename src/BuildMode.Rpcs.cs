using System.Linq;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public partial class BuildMode
    {
        /// <summary>
        /// Despawns the owner's structure with this id on the tile, or removes its pending proxy,
        /// which cancels the delivery.
        /// </summary>
        [Rpc(SendTo.Server)]
        private void RemoveServerRpc(int tileId, TileContentID structureId, RpcParams rpcParams = default)
        {
            // Only the owning client may remove from this player's planet.
            if (rpcParams.Receive.SenderClientId != OwnerClientId) return;

            NetworkPlanet planet = PlayerManager.Instance.GetPlayerPlanet(OwnerClientId);
            if (planet == null || !planet.HexSphere.TryGetTile(tileId, out HexTile tile)) return;

            // Picked before acting, since removal changes the tile's contents.
            ITileContent target = tile.Contents.FirstOrDefault(c =>
                (c is IStructure s && s.ID == structureId) ||
                (c is PendingStructureProxy p && p.StructureID == structureId));

            if (target is Structure structure)
            {
                // Despawning takes the structure off its tile (OnNetworkDespawn).
                structure.NetworkObject.Despawn(true);
            }
            else if (target is PendingStructureProxy proxy)
            {
                // The proxy's OnRemove cancels its delivery.
                tile.RemoveContent(proxy);
            }
            else
            {
                DLogger.LogDevWarning($"Nothing with id {structureId} to remove on tile {tileId}.", this, LogCategory);
            }
        }
    }
}
