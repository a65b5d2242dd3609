// Stand-in for Unity.Netcode.NetworkBehaviour (Netcode for GameObjects): the script base whose network state follows its NetworkObject and the server's NetworkManager.
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkObject networkObject;
        bool initialized;

        public NetworkObject NetworkObject
        {
            get
            {
                if (networkObject == null && gameObject != null) networkObject = GetComponentInParent<NetworkObject>(true);
                return networkObject;
            }
        }

        public NetworkManager NetworkManager => NetworkObject != null ? NetworkObject.NetworkManager : NetworkManager.Singleton;

        public bool IsServer => NetworkManager is { } m && m.IsServer;
        public bool IsClient => NetworkManager is { } m && m.IsClient;
        public bool IsHost => NetworkManager is { } m && m.IsHost;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsLocalPlayer => NetworkObject != null && NetworkObject.IsLocalPlayer;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        protected virtual void OnNetworkPostSpawn() { }
        public virtual void OnDestroy() { }

        protected virtual void __initializeVariables() { }
        protected virtual void __initializeRpcs() { }
        protected internal virtual string __getTypeName() => nameof(NetworkBehaviour);

        internal void InitializeForSpawn()
        {
            if (initialized) return;
            initialized = true;
            __initializeVariables();
            __initializeRpcs();
        }

        internal void InvokePostSpawn() => OnNetworkPostSpawn();
    }
}
