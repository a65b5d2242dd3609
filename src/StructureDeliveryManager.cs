/*
 * Runs structure deliveries on the server as coroutines and tracks pod and ghost visuals for each
 * delivery. A delivery builds an arc path between the hub and target tiles, broadcasts its server
 * start time so pods follow the same timeline, registers itself, and waits out the travel time. It
 * then removes the tile's pending proxy, spawns the structure and announces the landing.
 * Cancelling stops the coroutine, removes the proxy and visuals, and broadcasts a cancel; an entry
 * in activeDeliveries is what makes an id cancellable.
 */
using System.Collections;
using System.Collections.Generic;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Controls the orbital logistics pod loop. Spawns delivered structures, tracks delivery visuals,
    /// and moves deliveries along arc paths.
    /// </summary>
    public partial class StructureDeliveryManager : NetworkBehaviour
    {
        public static StructureDeliveryManager Instance { get; private set; }
        public static readonly DLogCategory LogCategory = new DLogCategory(
            name: "StructureDelivery",
            textColor: Color.yellow
        );

        /// <summary>
        /// These defaults are passed to the ProjectilePath built for each delivery.
        /// </summary>
        [Header("Orbital Logistics Defaults")]
        [SerializeField] private int pathSubdivisions = 15;
        [SerializeField] private float pathArcHeight = 12f;

        [Header("Ghost Visuals")]
        [SerializeField] private Material hologramMaterial;

        /// <summary>
        /// Holds what cancellation needs, chiefly the proxy whose ParentTile must drop it.
        /// </summary>
        private class ActiveDelivery
        {
            public StructureDeliveryArgs args;
            public PendingStructureProxy proxy;
            public Structure prefab;
        }

        private readonly Dictionary<ulong, ActiveDelivery> activeDeliveries = new Dictionary<ulong, ActiveDelivery>();
        private readonly Dictionary<ulong, GameObject> deliveryVisuals = new Dictionary<ulong, GameObject>();
        private readonly Dictionary<ulong, GameObject> constructionGhosts = new Dictionary<ulong, GameObject>();
        
        // Track active coroutines to allow cancellation during runtime
        private readonly Dictionary<ulong, Coroutine> activeDeliveryCoroutines = new Dictionary<ulong, Coroutine>();

        private ulong nextDeliveryId = 1;

        private void Awake()
        {
            // A second instance destroys its own GameObject and leaves Instance pointing at the
            // first one.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        /// <summary>
        /// Directly cancels an ongoing orbital delivery transit on the server.
        /// Clears the queued proxy from the planet tile and removes client-side visuals.
        /// </summary>
        public void CancelDelivery(ulong deliveryId)
        {
            // Unknown or already finished ids do nothing, so a repeated cancel has no effect.
            if (activeDeliveries.TryGetValue(deliveryId, out ActiveDelivery delivery))
            {
                // Stop ongoing delivery coroutine if available
                if (activeDeliveryCoroutines.TryGetValue(deliveryId, out Coroutine coroutine))
                {
                    // Stopping the coroutine first keeps it from later reaching arrival and
                    // spawning the structure for a cancelled delivery.
                    StopCoroutine(coroutine);
                    activeDeliveryCoroutines.Remove(deliveryId);
                }

                // Unregister pending structure proxy from target tile
                delivery.proxy.ParentTile.RemoveContent(delivery.proxy);

                // Clean up local visual indicators on server
                if (deliveryVisuals.TryGetValue(deliveryId, out GameObject pod))
                {
                    Destroy(pod);
                    deliveryVisuals.Remove(deliveryId);
                }

                if (constructionGhosts.TryGetValue(deliveryId, out GameObject ghost))
                {
                    Destroy(ghost);
                    constructionGhosts.Remove(deliveryId);
                }

                activeDeliveries.Remove(deliveryId);

                // Propagate visual cancel signals to all connected client observers
                OnDeliveryCanceledClientRpc(deliveryId);
            }
        }

        private IEnumerator ProcessDeliveryCoroutine(
            StructureDeliveryArgs args,
            PendingStructureProxy proxy,
            Structure prefab,
            NetworkPlanet hubPlanet,
            HexTile hubTile,
            NetworkPlanet targetPlanet,
            HexTile targetTile,
            float travelTime)
        {
            ProjectilePath path = new ProjectilePath(hubPlanet, hubTile, targetPlanet, targetTile)
                .WithSubdivisions(pathSubdivisions)
                .WithArcHeight(pathArcHeight);

            // Sampled once, before the broadcast, so clients measure elapsed time from the same
            // server-clock instant.
            float startTime = NetworkManager.Singleton.ServerTime.TimeAsFloat;

            // Notify observer clients of visual rendering tracking lifecycles
            NotifyVisualsClientRpc(args, travelTime, startTime);

            // Registration runs before the first yield, so the delivery can be cancelled as soon
            // as the coroutine has started.
            activeDeliveries[args.DeliveryId] = new ActiveDelivery
            {
                args = args,
                proxy = proxy,
                prefab = prefab
            };

            // Advance the path frame-by-frame on the server
            float elapsed = 0f;
            // Server progress uses accumulated local frame time while pods use server time; a
            // travelTime of zero or less skips straight to arrival.
            while (elapsed < travelTime)
            {
                elapsed += Time.deltaTime;
                path.UpdatePath();
                yield return null;
            }

            // === Arrival Resolution ===
            
            // Clear out proxy registration from the logic area
            proxy.ParentTile.RemoveContent(proxy);

            // Spawn structure as an active object instance
            SpawnStructure(args.StructureId, prefab, targetTile, proxy.Context);

            // Notify clients that the structure has landed
            OnStructureLandedClientRpc(args);

            // Dropping both entries makes a late cancel for this id do nothing.
            activeDeliveries.Remove(args.DeliveryId);
            activeDeliveryCoroutines.Remove(args.DeliveryId);
        }

        private void SpawnStructure(TileContentID id, Structure prefab, HexTile tile, PlacementContext ctx)
        {
            // The new instance gets its content id before it is placed with the proxy's placement
            // context.
            Structure instance = Instantiate(prefab);
            instance.Initialize(id);
            instance.Place(ctx);
        }

        private IEnumerator UpdatePodVisualCoroutine(GameObject pod, ProjectilePath path, float travelTime, float serverStartTime)
        {
            // The loop ends when the pod is destroyed, which Unity's null check reports, or once
            // it reaches the end; the pod itself is left in place.
            while (pod != null)
            {
                // Position follows shared server time: 2 s into an 8 s trip gives t = 0.25 and a
                // look-ahead sample at 0.26, and zero travel time jumps to t = 1.
                float elapsed = NetworkManager.Singleton.ServerTime.TimeAsFloat - serverStartTime;
                float t = travelTime > 0f ? Mathf.Clamp01(elapsed / travelTime) : 1f;

                Vector3 currentPos = path.SamplePoint(t);
                Vector3 lookAheadPos = path.SamplePoint(Mathf.Min(t + 0.01f, 1f));

                pod.transform.position = currentPos;
                // Skipping equal points avoids LookRotation on a zero vector; at t = 1 the
                // look-ahead clamps onto the endpoint, so the last rotation is kept.
                if (lookAheadPos != currentPos)
                {
                    pod.transform.rotation = Quaternion.LookRotation(lookAheadPos - currentPos);
                }

                path.UpdatePath();

                if (t >= 1f)
                    break;

                yield return null;
            }
        }

        /// <summary>
        /// Sent to everyone, including the server, which already removed its entries in
        /// CancelDelivery, so there the lookups find nothing and nothing happens.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void OnDeliveryCanceledClientRpc(ulong deliveryId)
        {
            if (deliveryVisuals.TryGetValue(deliveryId, out GameObject pod))
            {
                Destroy(pod);
                deliveryVisuals.Remove(deliveryId);
            }

            if (constructionGhosts.TryGetValue(deliveryId, out GameObject ghost))
            {
                Destroy(ghost);
                constructionGhosts.Remove(deliveryId);
            }
        }
    }
}
