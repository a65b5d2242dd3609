// Stand-in for Unity.Netcode.NetworkObject and NetworkObjectReference (Netcode for GameObjects): spawn/despawn under ids in the one shared world, ownership, parenting.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsPlayerObject { get; private set; }
        internal bool IsSceneObject { get; private set; }
        internal NetworkManager spawnedBy;
        NetworkBehaviour[] behaviours = Array.Empty<NetworkBehaviour>();
        bool despawning;

        // Spawned objects answer to the server that spawned them; others to the listening server, else the Singleton.
        public NetworkManager NetworkManager
            => spawnedBy != null ? spawnedBy : NetworkManager.ServerManager ?? NetworkManager.Singleton;

        public bool IsOwner { get { var m = NetworkManager; return m != null && OwnerClientId == m.LocalClientId; } }
        public bool IsLocalPlayer => IsPlayerObject && IsOwner;

        /// <summary>
        /// All three spawn methods here ignore destroyWithScene, which in Netcode decides whether
        /// the object is destroyed when its scene unloads.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerManager, NetworkManager.ServerClientId, false, false);
        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerManager, clientId, false, false);
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerManager, clientId, true, false);

        internal void SpawnInternal(NetworkManager manager, ulong owner, bool playerObject, bool sceneObject)
        {
            if (manager == null || !manager.IsServer)
                throw new InvalidOperationException($"[Netcode] Only a listening server can spawn NetworkObjects ({name}).");
            if (IsSpawned)
                throw new InvalidOperationException($"[Netcode] {name} is already spawned.");

            NetworkObjectId = NetworkManager.NextObjectId++;
            OwnerClientId = owner;
            IsPlayerObject = playerObject;
            IsSceneObject = sceneObject;
            spawnedBy = manager;
            IsSpawned = true;
            NetworkManager.Spawned[NetworkObjectId] = this;

            behaviours = GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.NetworkObject == this).ToArray();
            foreach (var b in behaviours) b.InitializeForSpawn();
            foreach (var b in behaviours) Run(b, b.OnNetworkSpawn, "OnNetworkSpawn");
            foreach (var b in behaviours) Run(b, b.InvokePostSpawn, "OnNetworkPostSpawn");
        }

        /// <summary>
        /// Any caller may despawn here, while Netcode rejects a despawn attempted by a client that
        /// is not the server.
        /// </summary>
        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned)
            {
                Debug.LogError($"[Netcode] Cannot despawn {name}: it is not spawned.");
                return;
            }
            DespawnInternal(destroy);
        }

        internal void DespawnInternal(bool destroy)
        {
            if (despawning) return;
            despawning = true;
            try
            {
                foreach (var b in behaviours) Run(b, b.OnNetworkDespawn, "OnNetworkDespawn");
            }
            finally
            {
                despawning = false;
                ClearSpawnState();
                NetworkManager.Spawned.Remove(NetworkObjectId);
            }
            if (destroy && this != null) Destroy(gameObject);
        }

        internal void ClearSpawnState()
        {
            IsSpawned = false;
            IsPlayerObject = false;
            spawnedBy = null;
        }

        private void OnDestroy()
        {
            if (IsSpawned) DespawnInternal(false);
        }

        public bool TrySetParent(Transform parent, bool worldPositionStays = true)
        {
            // Only spawn state is checked here, while Netcode also refuses reparenting requested
            // without server authority.
            if (!IsSpawned || parent == null) return false;
            var parentObject = parent.GetComponent<NetworkObject>();
            if (parentObject == null || !parentObject.IsSpawned) return false;
            transform.SetParent(parent, worldPositionStays);
            return true;
        }

        static void Run(NetworkBehaviour b, Action hook, string hookName)
        {
            try { hook(); }
            catch (Exception e) { Debug.LogError($"[Netcode] {hookName} of {b.GetType().Name} threw: {e}"); }
        }
    }

    public struct NetworkObjectReference : INetworkSerializable, IEquatable<NetworkObjectReference>
    {
        ulong networkObjectId;

        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null) throw new ArgumentNullException(nameof(networkObject));
            if (!networkObject.IsSpawned) throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            networkObjectId = networkObject.NetworkObjectId;
        }

        public NetworkObjectReference(GameObject gameObject)
            : this(gameObject == null ? throw new ArgumentNullException(nameof(gameObject)) : gameObject.GetComponent<NetworkObject>()
                   ?? throw new ArgumentException($"{gameObject.name} has no NetworkObject."))
        {
        }

        /// <summary>
        /// networkManager is ignored, and the lookup uses the one process-wide table, while Netcode
        /// searches that manager's spawned objects.
        /// </summary>
        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            networkObject = NetworkManager.Spawned.TryGetValue(networkObjectId, out var found) && found != null ? found : null;
            return networkObject != null;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter => serializer.SerializeValue(ref networkObjectId);

        public bool Equals(NetworkObjectReference other) => networkObjectId == other.networkObjectId;
        public override bool Equals(object obj) => obj is NetworkObjectReference other && Equals(other);
        public override int GetHashCode() => networkObjectId.GetHashCode();

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new(networkObject);
        public static implicit operator NetworkObjectReference(GameObject gameObject) => new(gameObject);
    }
}
