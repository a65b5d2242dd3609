/*
 * Initializes a player once the player manager's lookup holds an entry for its owning client. It
 * links that client's planet, fetches the player's resources and action stack, and pushes the
 * default mode. The camera selector and planet selection go to the owner only, and child player
 * components are initialized last. If the entry is missing at spawn, the player waits on the
 * lookup-rebuilt event and unsubscribes after initializing or on despawn.
 */
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.UnityUtils.Runtime;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory {
    [RequireComponent(typeof(PlayerResources), typeof(ActionStack))]
    public class NetworkPlayer : NetworkBehaviour {
        public NetworkPlanet PlayerPlanet { get; private set; }
        public PlayerResources PlayerResources { get; private set; }
        public ActionStack ActionStack { get; private set; }

        public override void OnNetworkSpawn() {
            base.OnNetworkSpawn();

            // A client may spawn this player after its manager, so the lookup is rebuilt here too.
            if (!IsServer) PlayerManager.Instance.BuildPlayerLookup();

            if (PlayerManager.Instance.PlayerLookup.ContainsKey(OwnerClientId)) {
                InitializePlayer();
            }
            else {
                PlayerManager.Instance.OnPlayerLookupRebuilt += InitializePlayerWhenReady;
            }
        }

        private void InitializePlayerWhenReady() {
            // Waits, on every peer, until a rebuild holds this player's entry.
            if (PlayerManager.Instance.PlayerLookup.ContainsKey(OwnerClientId)) {
                InitializePlayer();
                // Unsubscribing after the first success keeps later rebuilds from initializing the
                // player again.
                PlayerManager.Instance.OnPlayerLookupRebuilt -= InitializePlayerWhenReady;
            }
        }

        public override void OnNetworkDespawn() {
            base.OnNetworkDespawn();
            // Removing a handler that was never added does nothing in C#, so this runs
            // unconditionally.
            PlayerManager.Instance.OnPlayerLookupRebuilt -= InitializePlayerWhenReady;
        }

        private void InitializePlayer() {
            PlayerPlanet = PlayerManager.Instance.PlayerLookup[OwnerClientId].planet;
            PlayerResources = GetComponent<PlayerResources>();
            ActionStack = GetComponent<ActionStack>();

            ActionStack.PushAction(new DefaultMode(), true);

            if (TryGetComponent(out CameraTargetSelector cameraTargetSelector)) {
                // A disabled MonoBehaviour gets no OnGUI calls, so only the owner's copy draws
                // focus buttons.
                cameraTargetSelector.enabled = IsOwner;
            }

            if (IsOwner)
                InteractionManager.Instance.SelectedPlanet = PlayerPlanet;

            // Inject player dependencies
            var networkPlayerComponents = GetComponentsInChildren<INetworkPlayerComponent>(true);
            foreach (var component in networkPlayerComponents) {
                component.Initialize();
            }
        }
    }
}
