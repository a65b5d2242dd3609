using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public partial class StructureDeliveryManager
    {
        /// <summary>
        /// Checks the sender's planet, the tile and the placement, holds the tile with a proxy and
        /// sends a pod from the hub tile nearest the target.
        /// </summary>
        [Rpc(SendTo.Server)]
        public void RequestStructureDeliveryServerRpc(TileContentID structureId, int targetTileId, int rotationIndex, RpcParams rpcParams = default)
        {
            ulong senderId = rpcParams.Receive.SenderClientId;

            NetworkPlanet targetPlanet = PlayerManager.Instance.GetPlayerPlanet(senderId);
            if (targetPlanet == null || !targetPlanet.HexSphere.TryGetTile(targetTileId, out HexTile targetTile))
            {
                DLogger.LogWarning($"Delivery refused: client {senderId} has no tile {targetTileId}.", this, LogCategory);
                return;
            }

            TileContentData data = TileContentDatabase.Instance.GetStructureByID(structureId);
            if (data == null || data.Prefab is not Structure prefab)
            {
                DLogger.LogWarning($"Delivery refused: {structureId} is not a structure.", this, LogCategory);
                return;
            }

            PlacementContext ctx = prefab.MakePlacementContext(targetTile, rotationIndex);
            if (!prefab.CanPlace(ctx))
            {
                DLogger.LogWarning($"Delivery refused: {data.InternalName} cannot be placed on tile {targetTileId}.", this, LogCategory);
                return;
            }

            NetworkPlanet hubPlanet = PlanetManager.Instance.HubPlanet;
            HexTile hubTile = hubPlanet != null ? hubPlanet.HexSphere.GetClosestTile(targetTile.WorldPosition) : null;
            if (hubTile == null)
            {
                DLogger.LogWarning("Delivery refused: no hub planet to deliver from.", this, LogCategory);
                return;
            }

            var args = new StructureDeliveryArgs
            {
                DeliveryId = nextDeliveryId++,
                StructureId = structureId,
                TargetPlayerId = senderId,
                TargetTileId = targetTileId,
                RotationIndex = rotationIndex
            };

            var proxy = new PendingStructureProxy(structureId, targetTile, prefab, ctx, args);
            targetTile.AddContent(proxy);

            Coroutine coroutine = StartCoroutine(ProcessDeliveryCoroutine(args, proxy, prefab, hubPlanet, hubTile, targetPlanet, targetTile, data.DeliveryTime));
            // A delivery that already landed within its first step is not tracked.
            if (activeDeliveries.ContainsKey(args.DeliveryId))
                activeDeliveryCoroutines[args.DeliveryId] = coroutine;
        }

        /// <summary>
        /// Sent to everyone, the server included: a pod flies from the hub tile and a hologram of
        /// the structure marks the target tile until the delivery lands or is cancelled.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void NotifyVisualsClientRpc(StructureDeliveryArgs args, float travelTime, float serverStartTime)
        {
            TileContentData data = TileContentDatabase.Instance.GetStructureByID(args.StructureId);
            NetworkPlanet targetPlanet = PlayerManager.Instance.GetPlayerPlanet(args.TargetPlayerId);
            NetworkPlanet hubPlanet = PlanetManager.Instance.HubPlanet;
            if (data == null || targetPlanet == null || hubPlanet == null) return;
            if (!targetPlanet.HexSphere.TryGetTile(args.TargetTileId, out HexTile targetTile)) return;
            HexTile hubTile = hubPlanet.HexSphere.GetClosestTile(targetTile.WorldPosition);
            if (hubTile == null) return;

            ProjectilePath path = new ProjectilePath(hubPlanet, hubTile, targetPlanet, targetTile)
                .WithSubdivisions(pathSubdivisions)
                .WithArcHeight(pathArcHeight);

            GameObject pod = Instantiate(data.DropPodPrefab, path.SamplePoint(0f), Quaternion.identity);
            deliveryVisuals[args.DeliveryId] = pod;
            StartCoroutine(UpdatePodVisualCoroutine(pod, path, travelTime, serverStartTime));

            if (data.PlacementGhostPrefab != null)
            {
                // Parented to the planet so the hologram stays on the tile as the planet moves.
                GameObject ghost = Instantiate(data.PlacementGhostPrefab, targetPlanet.transform);
                ghost.transform.SetPositionAndRotation(targetTile.WorldPosition, GetFacingRotation(targetTile, args.RotationIndex));
                ghost.transform.localScale = Vector3.one * targetTile.GetRadius();
                if (hologramMaterial != null)
                {
                    foreach (var r in ghost.GetComponentsInChildren<Renderer>())
                        r.material = hologramMaterial;
                }
                constructionGhosts[args.DeliveryId] = ghost;
            }
        }

        /// <summary>
        /// The structure itself is spawned by the server; peers only drop the pod and hologram.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void OnStructureLandedClientRpc(StructureDeliveryArgs args)
        {
            if (deliveryVisuals.TryGetValue(args.DeliveryId, out GameObject pod))
            {
                Destroy(pod);
                deliveryVisuals.Remove(args.DeliveryId);
            }

            if (constructionGhosts.TryGetValue(args.DeliveryId, out GameObject ghost))
            {
                Destroy(ghost);
                constructionGhosts.Remove(args.DeliveryId);
            }
        }

        /// <summary>
        /// Faces the neighbour at the index like a placed structure does, or takes the tile's
        /// rotation when there is no such neighbour.
        /// </summary>
        private static Quaternion GetFacingRotation(HexTile tile, int neighborIndex)
        {
            if (tile.Neighbors.Count == 0) return tile.WorldRotation;

            HexTile neighbor = tile.Neighbors[Mathf.Clamp(neighborIndex, 0, tile.Neighbors.Count - 1)];
            Vector3 dir = Vector3.ProjectOnPlane(neighbor.WorldPosition - tile.WorldPosition, tile.Normal).normalized;
            return dir != Vector3.zero ? Quaternion.LookRotation(dir, tile.Normal) : tile.WorldRotation;
        }
    }
}
