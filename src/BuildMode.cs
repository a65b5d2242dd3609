/*
 * Lets the local owning player choose a structure, preview it on the planet's hex tiles and send
 * place and remove requests to the server while build mode is the running action. The action
 * callbacks OnBegin, OnInterrupt and OnFinish only switch `enabled`. OnEnable and OnDisable then
 * build or clear the placement helper, hook the primary, secondary and rotate inputs to it and
 * switch the BuildMode action map. OnUpdate drives the helper's hover each frame. The chosen
 * structure is kept in fields, so it outlasts a disable and is handed to each new helper.
 * Initialize has to run first, because it sets the sphere that hovering uses.
 */
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common.Attributes;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Input;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    public partial class BuildMode : NetActionBehaviour, INetworkPlayerComponent
    {
        internal static readonly DLogCategory LogCategory = new("BuildController", Color.green);

        #region State

        /// <summary>
        /// Stored next to the prefab because Place and RemoveAt work by ID while the placement
        /// helper needs the prefab. SelectStructure sets both together, and only after its lookup
        /// succeeds.
        /// </summary>
        private TileContentID currentStructureId;
        private NetworkTileContentBase currentStructurePrefab;

        #endregion State

        #region GameObject References

        [SerializeField] private Material ghostMaterial;
        [SerializeField] private Material ghostInvalidMaterial;

        #endregion GameObject References

        #region Systems

        /// <summary>
        /// Created anew on each owner enable, so its state lasts one build session. It is null
        /// until then, which the null-conditional calls in SelectStructure and OnDisable allow for.
        /// </summary>
        private HexPlacementSystem placementSystem;
        private TileContentDatabase structureDatabase;
        private HexSphere.HexSphere targetPlanetSphere;

        #endregion Systems

        #region GUI Icons

        [Header("GUI Icons")]
        [field: SerializeField] internal Sprite BuildIcon { get; private set; }
        [field: SerializeField] internal Sprite RemoveIcon { get; private set; }

        #endregion GUI Icons

        #region Lifecycle

        private void Awake()
        {
            // Starting disabled keeps OnEnable from registering input before the action stack
            // begins this mode.
            enabled = false;
            structureDatabase = TileContentDatabase.Instance;
        }

        public void Initialize()
        {
            // Other clients skip this and leave targetPlanetSphere unset. The server gets the
            // sphere of the planet owned by this object's owner, not its own.
            if (IsOwner || IsServer)
            {
                targetPlanetSphere = PlayerManager.Instance.GetPlayerPlanet(OwnerClientId).HexSphere;
                enabled = false;
            }
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
        }

        public override void OnBegin()
        {
            base.OnBegin();
            // Enabling triggers OnEnable, so the input hooks and helper follow from starting the
            // action. IsDone stays false until the action is interrupted or finished.
            enabled = true;
            IsDone = false;
        }

        public override void OnInterrupt()
        {
            base.OnInterrupt();
            enabled = false;
            IsDone = true;
        }

        public override void OnFinish()
        {
            base.OnFinish();

            enabled = false;
            IsDone = true;
        }

        #endregion Lifecycle

        #region Update Loop

        private void OnEnable()
        {
            // Non-owning peers, and any call before spawning, return here, so only the local
            // player's copy touches input.
            if (!IsSpawned || !IsOwner)
                return;

            DLogger.LogDev("Build Mode Enabled", this, LogCategory);

            placementSystem = new(this, ghostMaterial, ghostInvalidMaterial);

            // All three phases share one name array for primary and secondary. OnDisable must
            // unregister the same names, delegates and phases, or stale callbacks remain.
            InputManager.Instance.RegisterActionCallback(new[] { "Action_Primary", "Action_Secondary" }, OnActionStarted, InputActionPhase.Started);
            InputManager.Instance.RegisterActionCallback(new[] { "Action_Primary", "Action_Secondary" }, OnActionCanceled, InputActionPhase.Canceled);
            InputManager.Instance.RegisterActionCallback(new[] { "Action_Primary", "Action_Secondary" }, OnActionPerformed, InputActionPhase.Performed);
            InputManager.Instance.RegisterActionCallback("Rotate", OnRotate, InputActionPhase.Performed);
            InputManager.Instance.EnableActionMap("BuildMode");

            // On first use nothing is selected yet, so the first database entry is chosen. An
            // empty database leaves nothing selected, and PlaceCurrent then returns early.
            if (currentStructurePrefab == null && structureDatabase.AllData.Count > 0)
            {
                SelectStructure(structureDatabase.AllData[0].ID);
            }
            else if (currentStructurePrefab != null)
            {
                // The helper is new on every enable, so the earlier selection has to be passed to
                // it again.
                placementSystem.SetSelectedPrefab(currentStructurePrefab);
            }
        }

        private void OnDisable()
        {
            if (!IsSpawned || !IsOwner)
                return;

            DLogger.LogDev("Build Mode Disabled", this, LogCategory);

            placementSystem?.ClearGhost();
            placementSystem?.Clear();

            // Unregistering is skipped when the InputManager instance is absent or destroyed.
            if (InputManager.Instance)
            {
                InputManager.Instance.UnregisterActionCallback(new[] { "Action_Primary", "Action_Secondary" }, OnActionStarted, InputActionPhase.Started);
                InputManager.Instance.UnregisterActionCallback(new[] { "Action_Primary", "Action_Secondary" }, OnActionCanceled, InputActionPhase.Canceled);
                InputManager.Instance.UnregisterActionCallback(new[] { "Action_Primary", "Action_Secondary" }, OnActionPerformed, InputActionPhase.Performed);
                InputManager.Instance.UnregisterActionCallback("Rotate", OnRotate, InputActionPhase.Performed);
                InputManager.Instance.EnableActionMap("BuildMode", false);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (!IsSpawned || !IsOwner)
                return;

            // Depends on OnEnable having built placementSystem and on Initialize having set
            // targetPlanetSphere.
            placementSystem.UpdateHover(targetPlanetSphere);
        }

        #endregion Update Loop

        #region Actions

        public void SelectStructure(TileContentID id)
        {
            var data = structureDatabase.GetStructureByID(id);
            // A missing entry or prefab only logs an error and leaves the previous selection in
            // place.
            if (data == null || data.Prefab == null)
            {
                DLogger.LogDevError($"Failed to select structure {id}. Data or Prefab missing.", this, LogCategory);
                return;
            }

            currentStructureId = id;
            currentStructurePrefab = data.Prefab;

            // Before the first enable the helper is null. OnEnable applies the stored prefab once
            // it exists.
            placementSystem?.SetSelectedPrefab(currentStructurePrefab);
        }

        public void PlaceCurrent(HexTile tile, int rotationIndex)
        {
            if (currentStructurePrefab == null)
                return;

            Place(currentStructureId, tile, rotationIndex);
        }

        public void Place(TileContentID id, HexTile tile, int rotationIndex)
        {
            // TileContentID.None sends nothing. Otherwise the server RPC carries only the ID, the
            // tile's data ID and the rotation index, so the server decides what is placed.
            if (id == TileContentID.None) return;
            
            StructureDeliveryManager.Instance.RequestStructureDeliveryServerRpc(id, tile.Data.ID, rotationIndex);
        }

        public void RemoveAt(HexTile tile)
        {
            if (tile == null || !tile.HasContent)
                return;

            ITileContent target = null;

            // The first entry in list order wins if it is either a structure matching the current
            // selection or a pending proxy. Example: with contents [A, B] and only B matching, B
            // is removed.
            foreach (var content in tile.Contents)
            {
                if (content is IStructure s && s.ID == currentStructureId)
                {
                    target = content;
                    break;
                }

                if (content is PendingStructureProxy)
                {
                    target = content;
                    break;
                }
            }

            // When nothing matches, the last entry is taken. HasContent was checked above, so the
            // count test only guards the index.
            if (tile.Contents.Count > 0 && target == null)
                target = tile.Contents[^1];

            // Content that is neither kind sends no request. A proxy is removed by the ID of the
            // structure it stands in for.
            if (target is IStructure structure)
            {
                RemoveServerRpc(tile.Data.ID, structure.ID);
            }
            else if (target is PendingStructureProxy proxy)
            {
                RemoveServerRpc(tile.Data.ID, proxy.StructureID);
            }
        }

        #endregion Actions

        #region Input

        /// <summary>
        /// These handlers forward to the placement helper unchanged. They are registered only while
        /// enabled, after the helper exists.
        /// </summary>
        private void OnActionStarted(InputAction.CallbackContext context)
        {
            placementSystem.OnActionStarted(context);
        }

        private void OnActionCanceled(InputAction.CallbackContext context)
        {
            placementSystem.OnActionCanceled(context);
        }

        private void OnActionPerformed(InputAction.CallbackContext context)
        {
            placementSystem.OnActionPerformed(context);
        }

        private void OnRotate(InputAction.CallbackContext context)
        {
            placementSystem.OnRotate(context);
        }

        #endregion Input
    }
}
