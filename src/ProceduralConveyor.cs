/*
 * Carries item stacks across one tile as a networked belt and draws its belt mesh and item models.
 * The server pulls from wired providers and advances each item's progress from 0 to 1 while
 * keeping the items spaced. It then hands the front item to an output handler or the next
 * conveyor. Items reach clients through a synced list. RebuildGraph runs after placement, a
 * neighbour change or the first Update. It has ConveyorGraphSolver set the wiring through
 * ResetFlow, AddInput and SetOutput, then call GenerateMesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public partial class ProceduralConveyor : Structure
    {
        [Header("Settings")]
        [SerializeField] GameObject fallbackVisualPrefab;
        [SerializeField] Material conveyorMaterial;
        /// <summary>
        /// Progress units per second: with 1.0, an unblocked item crosses the tile from 0 to 1 in
        /// one second.
        /// </summary>
        [SerializeField] float speed = 1.0f;
        /// <summary>
        /// This is the minimum progress gap between items and also the gate for new entries. With
        /// 0.35, a blocked belt holds three items, at 1.01, 0.66 and 0.31; the last is below the
        /// gate.
        /// </summary>
        [SerializeField] float itemSpacing = 0.35f;
        [SerializeField] float beltWidth = 0.3f;
        [SerializeField] float beltHeight = 0.1f;

        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private readonly List<GameObject> visualPool = new List<GameObject>();

        /// <summary>
        /// Written only on the server, in ResetFlow and SetOutput. Clients read them to draw the
        /// output arm and item exits.
        /// </summary>
        private readonly NetworkVariable<bool> netHasOutput = new NetworkVariable<bool>(false);
        private readonly NetworkVariable<Vector3> netOutputTargetPos = new NetworkVariable<Vector3>(Vector3.zero);
        /// <summary>
        /// World positions of feeders, used only for the mesh arms.
        /// </summary>
        private readonly HashSet<Vector3> incomingSources = new HashSet<Vector3>();
        /// <summary>
        /// Only these are pulled from, in list order. Feeding conveyors push instead.
        /// </summary>
        private readonly List<IItemProvider> inputProviders = new List<IItemProvider>();
        
        private NetworkList<NetworkConveyorItem> syncedItems;
        private IItemHandler outputHandler;
        private ProceduralConveyor targetConveyor;

        private bool graphInitialized = false;
        /// <summary>
        /// Static, so while any conveyor's solve runs, RebuildGraph on every conveyor returns at
        /// once.
        /// </summary>
        private static bool IsSolvingInternal = false;

        protected override void Awake()
        {
            base.Awake();
            syncedItems = new NetworkList<NetworkConveyorItem>();

            // The belt mesh lives on this child, so meshFilter and meshRenderer refer to it rather
            // than to the root's required components.
            var visualGO = new GameObject("Conveyor Mesh");
            visualGO.transform.SetParent(transform, false);
            meshFilter = visualGO.AddComponent<MeshFilter>();
            meshRenderer = visualGO.AddComponent<MeshRenderer>();
            meshRenderer.material = conveyorMaterial;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            syncedItems.OnListChanged += OnSyncedItemsChanged;

            if (IsClient && !IsServer)
            {
                netHasOutput.OnValueChanged += (o, n) => RebuildGraph();
                netOutputTargetPos.OnValueChanged += (o, n) => RebuildGraph();
            }
            
            graphInitialized = false;
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            if (syncedItems != null) syncedItems.OnListChanged -= OnSyncedItemsChanged;
            ClearVisuals();
        }

        protected override void OnPlaced(PlacementContext ctx)
        {
            base.OnPlaced(ctx);
            RebuildGraph();
        }

        public override void OnNeighborTileChanged(HexTile neighborTile)
        {
            base.OnNeighborTileChanged(neighborTile);
            RebuildGraph();
        }

        private void RebuildGraph()
        {
            // Both early returns leave graphInitialized unchanged, so a rebuild skipped for a
            // missing tile is retried from Update.
            if (IsSolvingInternal || ParentTile == null) return;
            IsSolvingInternal = true;
            
            ConveyorGraphSolver.UpdateGraphFrom(this);
            
            IsSolvingInternal = false;
            RefreshVisualPool();
            graphInitialized = true;
        }

        private void SpawnVisualForItem(NetworkConveyorItem item)
        {
            ItemData data = ItemDatabase.Instance.GetItemByID(item.Stack.itemID);
            // An unknown item id falls back to the default prefab. With neither prefab, no model
            // is added, so the pool can be shorter than the item list.
            GameObject prefab = data?.WorldModelPrefab ?? fallbackVisualPrefab;
            if (prefab != null) visualPool.Add(Instantiate(prefab, transform));
        }

        private void RefreshVisualPool()
        {
            ClearVisuals();
            foreach (var item in syncedItems) SpawnVisualForItem(item);
        }

        protected override void Update()
        {
            base.Update();
            if (!graphInitialized && ParentTile != null) RebuildGraph();
            if (IsServer) ServerSimulate();
            UpdateVisualTransforms();
        }

        private void ServerSimulate()
        {
            // A new item enters only on an empty belt or once the last item is itemSpacing along.
            // At most one item per frame comes in, from the first provider whose pull is
            // non-empty.
            if (syncedItems.Count == 0 || syncedItems[syncedItems.Count - 1].Progress >= itemSpacing)
            {
                foreach (var p in inputProviders)
                {
                    var s = p.PullItem(1);
                    if (!s.IsEmpty)
                    {
                        Vector3 localEntry = transform.InverseTransformPoint(((MonoBehaviour)p).transform.position);
                        // The entry point is kept within one unit of the centre; for example, a
                        // provider three units away becomes a unit-length direction.
                        if (localEntry.magnitude > 1f) localEntry = localEntry.normalized;
                        syncedItems.Add(new NetworkConveyorItem { Stack = s, Progress = 0, EntryOffset = localEntry });
                        break;
                    }
                }
            }

            float step = speed * Time.deltaTime;
            for (int i = 0; i < syncedItems.Count; i++)
            {
                var it = syncedItems[i];
                // The front item may reach 1.01, so it passes the 1.0 hand-off threshold. Every
                // other item stops itemSpacing behind its predecessor; for example, a predecessor
                // at 0.8 gives a limit of 0.45.
                float frontLimit = (i == 0) ? 1.01f : (syncedItems[i - 1].Progress - itemSpacing);
                if (it.Progress < frontLimit)
                {
                    it.Progress = Mathf.Min(it.Progress + step, frontLimit);
                    // NetworkList items are structs, so the changed copy must be written back to
                    // take effect and sync.
                    syncedItems[i] = it;
                }
            }

            // Only the front item is handed off. If the push fails, it stays and holds back
            // everything behind it.
            if (syncedItems.Count > 0 && syncedItems[0].Progress >= 1.0f)
            {
                if (TryPush(syncedItems[0])) syncedItems.RemoveAt(0);
            }
        }

        private bool TryPush(NetworkConveyorItem item)
        {
            // The item counts as delivered only when the stack PushItem returns is empty. A
            // handler target takes precedence over a conveyor.
            if (outputHandler != null) return outputHandler.PushItem(item.Stack).IsEmpty;
            if (targetConveyor != null) return targetConveyor.TryAcceptItem(item.Stack, transform.position);
            return false;
        }

        /// <summary>
        /// Applies the same entry gate as provider pulls, so a crowded belt refuses and the sender
        /// keeps its item. Calls off the server always fail.
        /// </summary>
        public bool TryAcceptItem(ItemStack stack, Vector3 fromWorldPos)
        {
            if (!IsServer) return false;
            if (syncedItems.Count > 0 && syncedItems[syncedItems.Count - 1].Progress < itemSpacing) return false;
            
            Vector3 localFrom = transform.InverseTransformPoint(fromWorldPos);
            if (localFrom.magnitude > 1f) localFrom = localFrom.normalized;
            
            syncedItems.Add(new NetworkConveyorItem { Stack = stack, Progress = 0f, EntryOffset = localFrom });
            return true;
        }

        /// <summary>
        /// Items follow two straight legs: entry to centre over progress 0 to 0.5, then centre to
        /// exit. At 0.75 an item is halfway to the exit, and 1.01 lands on the exit because Lerp
        /// clamps. Without an output, the exit is half a unit forward.
        /// </summary>
        private void UpdateVisualTransforms()
        {
            int count = Mathf.Min(visualPool.Count, syncedItems.Count);
            for (int i = 0; i < count; i++)
            {
                var item = syncedItems[i];
                Vector3 entry = item.EntryOffset;
                Vector3 center = Vector3.zero;
                Vector3 exit;

                if (netHasOutput.Value)
                {
                    exit = transform.InverseTransformPoint(netOutputTargetPos.Value);
                    if (exit.magnitude > 1f) exit = exit.normalized;
                }
                else exit = Vector3.forward * 0.5f;

                Vector3 pos = item.Progress <= 0.5f ? Vector3.Lerp(entry, center, item.Progress * 2f) : Vector3.Lerp(center, exit, (item.Progress - 0.5f) * 2f);
                visualPool[i].transform.localPosition = pos + (Vector3.up * (beltHeight + 0.1f));
                
                Vector3 move = item.Progress < 0.5f ? (center - entry) : (exit - center);
                if (move.sqrMagnitude > 0.001f) visualPool[i].transform.localRotation = Quaternion.LookRotation(move, Vector3.up);
            }
        }

        private void ClearVisuals()
        {
            foreach (var o in visualPool) if (o != null) Destroy(o);
            visualPool.Clear();
        }

        public void ResetFlow()
        {
            incomingSources.Clear();
            inputProviders.Clear();
            outputHandler = null;
            targetConveyor = null;
            if (IsServer) netHasOutput.Value = false;
        }

        public void AddInput(Vector3 src, IItemProvider p = null)
        {
            incomingSources.Add(src);
            // Every source gets a mesh arm, but only non-null providers not already listed are
            // pulled from.
            if (p != null && !inputProviders.Contains(p)) inputProviders.Add(p);
        }

        public void SetOutput(Vector3 dst, IItemHandler h = null, ProceduralConveyor c = null)
        {
            if (IsServer)
            {
                netHasOutput.Value = true;
                netOutputTargetPos.Value = dst;
            }

            outputHandler = h;
            targetConveyor = c;
        }

        public IEnumerable<ProceduralConveyor> GetNeighbors() 
            => ParentTile.Neighbors.SelectMany(t => t.Contents).OfType<ProceduralConveyor>();

        public void GenerateMesh()
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            var uvs = new List<Vector2>();

            bool hasOut = netHasOutput.Value;
            Vector3 outTargetPos = netOutputTargetPos.Value;

            // An unconnected conveyor shows a straight belt along local z from -0.8 to 0.8.
            // Otherwise one arm runs from each source to the centre, and one runs from the centre
            // to the output.
            if (incomingSources.Count == 0 && !hasOut)
            {
                AddBox(new Vector3(0, 0, -0.8f), new Vector3(0, 0, 0.8f), verts, tris, uvs);
            }
            else
            {
                foreach (var src in incomingSources)
                {
                    Vector3 localSrc = transform.InverseTransformPoint(src);
                    if (localSrc.magnitude > 1f) localSrc = localSrc.normalized;
                    AddBox(localSrc, Vector3.zero, verts, tris, uvs);
                }
                
                if (hasOut) 
                {
                    Vector3 outTarget = transform.InverseTransformPoint(outTargetPos);
                    if (outTarget.magnitude > 1f) outTarget = outTarget.normalized;
                    AddBox(Vector3.zero, outTarget, verts, tris, uvs);
                }
            }

            if (meshFilter.sharedMesh != null) Destroy(meshFilter.sharedMesh); // the previous build's mesh
            meshFilter.mesh = new Mesh { vertices = verts.ToArray(), triangles = tris.ToArray(), uv = uvs.ToArray() };
            meshFilter.mesh.RecalculateNormals();
        }

        /// <summary>
        /// Adds one flat quad from s to e, beltWidth wide and raised by beltHeight. Its sides come
        /// from crossing up with the direction, and it gets two triangles and zero UVs. Segments
        /// shorter than about 0.03 units are skipped.
        /// </summary>
        private void AddBox(Vector3 s, Vector3 e, List<Vector3> vList, List<int> tList, List<Vector2> uList)
        {
            if ((s - e).sqrMagnitude < 0.001f) return;
            Vector3 d = (e - s).normalized;
            Vector3 r = Vector3.Cross(Vector3.up, d).normalized * (beltWidth * 0.5f);
            int vStart = vList.Count;
            vList.Add((s - r) + Vector3.up * beltHeight);
            vList.Add((s + r) + Vector3.up * beltHeight);
            vList.Add((e - r) + Vector3.up * beltHeight);
            vList.Add((e + r) + Vector3.up * beltHeight);
            tList.AddRange(new int[] { vStart, vStart + 2, vStart + 3, vStart, vStart + 3, vStart + 1 });
            for (int j = 0; j < 4; j++) uList.Add(Vector2.zero);
        }
    }
}
