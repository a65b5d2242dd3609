/*
 * Lets the owning player choose a target planet and weapon, then fire at a hovered tile, while the
 * server holds the chosen target and weapon in network variables. Owner requests go through server
 * RPCs that check the sender. The server then writes the variables, and change callbacks on the
 * owner and server resolve them into targetPlanet and currentWeapon. As an action, it listens for
 * the primary input between OnBegin and OnInterrupt. WeaponManager on the server resolves each
 * shot.
 */
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.Logging;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(PlayerResources))]
    public partial class AttackMode : NetActionBehaviour, INetworkPlayerComponent
    {
        private PlayerResources playerResources;
        private ItemDatabase itemDatabase;

        private NetworkPlanet targetPlanet;
        private NetworkPlanet ownerPlanet;

        private WeaponItemData currentWeapon;

        /// <summary>
        /// Replicated state written by the server; the local targetPlanet and currentWeapon fields
        /// are derived from these in the change callbacks.
        /// </summary>
        private readonly NetworkVariable<ItemID> weaponID = new();
        private readonly NetworkVariable<NetworkObjectReference> targetPlanetRef = new();

        private void Awake()
        {
            // Starts disabled; network setup waits for Initialize, since ownership and server
            // status are only known once the object is spawned.
            enabled = false;
            itemDatabase = ItemDatabase.Instance;
            playerResources = GetComponent<PlayerResources>();
        }

        public void Initialize()
        {
            // Only the owner and the server subscribe, so on other clients targetPlanet and
            // currentWeapon stay unset.
            if (!IsOwner && !IsServer) return;

            ownerPlanet = PlayerManager.Instance.GetPlayerPlanet(OwnerClientId);

            targetPlanetRef.OnValueChanged += OnTargetChanged;
            weaponID.OnValueChanged += OnWeaponChanged;

            // Owner only from here: it follows the planet selection and, as a start, requests its
            // home planet as the target.
            if (!IsOwner) return;

            InteractionManager.Instance.OnSelectedPlanetChanged += OnSelectedPlanetChanged;

            NetworkPlanet home = PlayerManager.Instance.GetPlayerPlanet(OwnerClientId);
            SetTargetPlanet(home);
        }

        public override void OnBegin()
        {
            IsDone = false;

            // The callback is registered only while the action runs; OnInterrupt removes it, and
            // OnFinish reuses that path.
            InputManager.Instance.RegisterActionCallback("Action_Primary", OnPrimaryActionPerformed,
                InputActionPhase.Performed);
        }

        public override void OnUpdate()
        {
            if (!IsSpawned || !IsOwner || targetPlanet == null) return;

            if (InteractionManager.Instance.GetHoveredTile(targetPlanet.HexSphere, out HexTile tile))
            {
                Vector3 pos = targetPlanet.HexSphere.GetTile(tile.Data.ID).WorldPosition;
                Debug.DrawLine(pos, pos + Vector3.up * 0.5f, Color.red);
            }
        }

        public override void OnInterrupt()
        {
            IsDone = true;

            InputManager.Instance.UnregisterActionCallback("Action_Primary", OnPrimaryActionPerformed,
                InputActionPhase.Performed);
        }

        public override void OnFinish()
        {
            OnInterrupt();
        }

        #region Target Management

        private void SetTargetPlanet(NetworkPlanet planet)
        {
            // The check compares against the last target the server confirmed, so calls made
            // before the change callback runs can still send the same request again.
            if (!IsOwner || planet == null || planet == targetPlanet) return;
            SetTargetPlanetServerRpc(new NetworkObjectReference(planet.NetworkObject));
        }

        private void OnSelectedPlanetChanged(NetworkPlanet planet)
        {
            // A cleared selection (null) keeps the current target instead of removing it.
            if (planet != null) SetTargetPlanet(planet);
        }

        private void OnTargetChanged(NetworkObjectReference oldRef, NetworkObjectReference newRef)
        {
            // If the reference cannot be resolved locally, the previous target stays and only a
            // warning is logged.
            if (newRef.TryGet(out NetworkObject planetNetObj))
                targetPlanet = planetNetObj.GetComponent<NetworkPlanet>();
            else
                DLogger.LogDevWarning("Failed to get target planet from reference.", this);
        }

        [Rpc(SendTo.Server)]
        private void SetTargetPlanetServerRpc(NetworkObjectReference planetRef, RpcParams rpcParams = default)
        {
            // Requests from anyone but the owning client, references that do not resolve, and
            // objects without a NetworkPlanet are dropped with no reply.
            if (rpcParams.Receive.SenderClientId != OwnerClientId) return;

            if (!planetRef.TryGet(out NetworkObject planetNetObj)) return;
            if (!planetNetObj.TryGetComponent(out NetworkPlanet _)) return;

            targetPlanetRef.Value = planetRef;
        }

        #endregion

        #region Weapon Logic

        public void SetWeapon(ItemID weaponId)
        {
            if (!IsOwner || weaponID.Value == weaponId) return;
            SetWeaponServerRpc(weaponId);
        }

        private void OnWeaponChanged(ItemID oldWeaponId, ItemID newWeaponId)
        {
            // An unknown ID or a non-weapon item leaves currentWeapon unchanged, so the previous
            // weapon stays in use.
            if (!itemDatabase.TryGetItemByID(newWeaponId, out ItemData item)) return;
            if (item is WeaponItemData weaponItem) currentWeapon = weaponItem;
        }

        private void OnPrimaryActionPerformed(InputAction.CallbackContext context)
        {
            // Fires only when a tile of the target planet is under the cursor; hovering anything
            // else does nothing.
            if (!context.performed || targetPlanet == null) return;
            if (InteractionManager.Instance.GetHoveredTile(targetPlanet.HexSphere, out HexTile tile))
                FireAtTile(tile.Data.ID);
        }

        public void FireAtTile(int tileId)
        {
            // Client-side check that skips requests that cannot succeed; the server repeats it
            // against its own state.
            if (!IsOwner || currentWeapon == null || targetPlanet == null) return;
            FireAtTileServerRpc(tileId);
        }

        [Rpc(SendTo.Server)]
        private void FireAtTileServerRpc(int tileId, RpcParams rpcParams = default)
        {
            ulong senderClientId = rpcParams.Receive.SenderClientId;
            if (rpcParams.Receive.SenderClientId != OwnerClientId) return;
            // The server uses its own target and weapon, set from the network variables; only the
            // tile ID comes from the request.
            if (currentWeapon == null || targetPlanet == null) return;

            AttackResult result = WeaponManager.Instance.RequestAttack(senderClientId, currentWeapon.ItemID,
                targetPlanet, tileId);
            // The result is logged on the server and then sent on through AttackResultClientRpc.
            Debug.Log($"Attack result: {result}");
            AttackResultClientRpc(result);
        }

        #endregion
    }
}
