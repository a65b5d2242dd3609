// Stand-in for Unity.Netcode.NetworkManager (Netcode for GameObjects): in-process server/host/client sharing one world, approval, connect/disconnect callbacks, server time.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkTransport : MonoBehaviour { }

    public class NetworkConfig
    {
        internal NetworkManager owner;
        NetworkTransport transport;
        // Unset: the NetworkTransport component next to the NetworkManager.
        public NetworkTransport NetworkTransport
        {
            get => transport != null ? transport : owner != null ? owner.GetComponent<NetworkTransport>() : null;
            set => transport = value;
        }
        public bool ConnectionApproval;
        public byte[] ConnectionData = Array.Empty<byte>();
    }

    public struct NetworkTime
    {
        public NetworkTime(double time) { Time = time; }
        public double Time { get; }
        public float TimeAsFloat => (float)Time;
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public static NetworkManager Singleton { get; private set; }

        // Stand-in: the sender that RPCs called with default RpcParams report (0, the host, unless a test sets it).
        public static ulong RpcSenderClientId { get; set; }

        // Managers that are listening (server, host or connected client), and every spawned object by id.
        static readonly List<NetworkManager> started = new();
        /// <summary>
        /// One table serves the whole process, so every server and client here sees the same
        /// objects and nothing is sent between them, while Netcode keeps spawned objects separately
        /// for each NetworkManager in its SpawnManager.
        /// </summary>
        internal static readonly Dictionary<ulong, NetworkObject> Spawned = new();
        internal static ulong NextObjectId = 1;

        static NetworkManager() { EngineLoop.OnReset += ResetAll; }

        public struct ConnectionApprovalRequest
        {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public uint? PlayerPrefabHash;
            public string Reason;
        }

        public NetworkConfig NetworkConfig = new NetworkConfig();

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        bool ShutdownInProgress;
        public ulong LocalClientId { get; private set; }
        public string DisconnectReason { get; private set; } = "";

        public event Action<bool> OnServerStopped;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        Action<ConnectionApprovalRequest, ConnectionApprovalResponse> approvalCallback;
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback
        {
            get => approvalCallback;
            set
            {
                if (value != null && value.GetInvocationList().Length > 1)
                    throw new InvalidOperationException("Only one ConnectionApprovalCallback can be registered at a time.");
                approvalCallback = value;
            }
        }

        // Server side: connected client ids (host's 0 first), the other in-process managers connected as clients.
        readonly List<ulong> connectedIds = new();
        readonly Dictionary<ulong, NetworkManager> remoteClients = new();
        ulong nextClientId = 1;
        float startTime;
        // Client side: the server this manager is connected to.
        NetworkManager server;

        public IReadOnlyList<ulong> ConnectedClientsIds => server != null ? server.connectedIds : connectedIds;

        /// <summary>
        /// A client reads the server's clock directly, with no latency estimate, unlike Netcode's
        /// synchronized tick-based time.
        /// </summary>
        public NetworkTime ServerTime => IsServer ? new NetworkTime(Time.time - startTime) : server != null ? server.ServerTime : default;

        public NetworkManager() { NetworkConfig.owner = this; }

        private void OnEnable()
        {
            if (Singleton == null) Singleton = this;
        }

        private void OnDestroy()
        {
            if (IsListening) Shutdown();
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        // The server that spawns objects: the Singleton when it serves, else any listening server.
        internal static NetworkManager ServerManager
            => Singleton != null && Singleton.IsServer ? Singleton : started.FirstOrDefault(m => m.IsServer);

        public bool StartServer() => StartServerInternal(false);
        public bool StartHost() => StartServerInternal(true);

        bool StartServerInternal(bool host)
        {
            if (IsListening)
            {
                Debug.LogWarning($"[Netcode] {name}: cannot start, this NetworkManager is already running.");
                return false;
            }
            if (!TryGetEndpoint(out string address, out ushort port)) return false;
            if (FindServer(address, port) != null)
            {
                Debug.LogError($"[Netcode] {name}: cannot listen on {address}:{port}, the address is already in use.");
                return false;
            }

            IsServer = true;
            IsClient = host;
            IsListening = true;
            LocalClientId = ServerClientId;
            DisconnectReason = "";
            startTime = Time.time;
            nextClientId = 1;
            connectedIds.Clear();
            started.Add(this);
            Debug.Log($"[Netcode] {(host ? "Host" : "Server")} listening on {address}:{port}.");

            // This stub spawns every unspawned NetworkObject that the search finds, while Netcode
            // spawns only the objects that were placed in the scene.
            foreach (var obj in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
                if (!obj.IsSpawned) obj.SpawnInternal(this, ServerClientId, false, true);

            if (host)
            {
                var response = Approve(ServerClientId, NetworkConfig.ConnectionData);
                if (!response.Approved)
                    Debug.LogWarning("[Netcode] You cannot decline the host connection. The connection was automatically approved.");
                connectedIds.Add(ServerClientId);
                OnClientConnectedCallback?.Invoke(ServerClientId);
            }
            return true;
        }

        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogWarning($"[Netcode] {name}: cannot start, this NetworkManager is already running.");
                return false;
            }
            if (!TryGetEndpoint(out string address, out ushort port)) return false;
            NetworkManager host = FindServer(address, port);
            if (host == null)
            {
                Debug.LogError($"[Netcode] {name}: client failed to connect, no server is listening at {address}:{port}.");
                return false;
            }

            // Approval and connection finish inside StartClient, so the connect callbacks, or the
            // refusal, fire before it returns, while in Netcode the client connects over later
            // frames.
            ulong id = host.nextClientId++;
            DisconnectReason = "";
            var response = host.Approve(id, NetworkConfig.ConnectionData);
            if (!response.Approved)
            {
                DisconnectReason = response.Reason ?? "";
                Debug.LogWarning($"[Netcode] {name}: connection to {address}:{port} refused: {DisconnectReason}");
                OnClientDisconnectCallback?.Invoke(id);
                return true;
            }

            IsClient = true;
            IsListening = true;
            LocalClientId = id;
            server = host;
            started.Add(this);
            host.remoteClients[id] = this;
            host.connectedIds.Add(id);
            host.OnClientConnectedCallback?.Invoke(id);
            OnClientConnectedCallback?.Invoke(id);
            return true;
        }

        /// <summary>
        /// This stub runs the whole shutdown inside the call, while Netcode sets ShutdownInProgress
        /// and finishes the shutdown later in its update loop.
        /// </summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening || ShutdownInProgress) return;
            ShutdownInProgress = true;
            try
            {
                if (IsServer)
                {
                    bool wasHost = IsHost;
                    foreach (var client in remoteClients.Values.ToArray())
                        client.DropConnection("The server shut down.");
                    remoteClients.Clear();
                    foreach (var obj in Spawned.Values.Where(o => ReferenceEquals(o.spawnedBy, this)).ToArray())
                        obj.DespawnInternal(!obj.IsSceneObject);
                    connectedIds.Clear();
                    IsServer = IsClient = IsListening = false;
                    started.Remove(this);
                    OnServerStopped?.Invoke(wasHost);
                }
                else
                {
                    NetworkManager host = server;
                    ulong id = LocalClientId;
                    ClearClientState();
                    host?.RemoveClient(id);
                }
            }
            finally { ShutdownInProgress = false; }
        }

        // Server side: forget the client, tell the listeners, then despawn what the client still owns.
        void RemoveClient(ulong clientId)
        {
            remoteClients.Remove(clientId);
            if (!connectedIds.Remove(clientId)) return;
            OnClientDisconnectCallback?.Invoke(clientId);
            // This stub despawns and destroys every object the client owns and has no
            // DontDestroyWithOwner, which in Netcode keeps such objects alive.
            foreach (var obj in Spawned.Values.Where(o => ReferenceEquals(o.spawnedBy, this) && o.OwnerClientId == clientId).ToArray())
                obj.Despawn(true);
        }

        // Client side: the server dropped this client.
        void DropConnection(string reason)
        {
            ulong id = LocalClientId;
            DisconnectReason = reason;
            ClearClientState();
            OnClientDisconnectCallback?.Invoke(id);
        }

        void ClearClientState()
        {
            IsClient = IsListening = false;
            LocalClientId = 0;
            server = null;
            started.Remove(this);
        }

        ConnectionApprovalResponse Approve(ulong clientId, byte[] payload)
        {
            var response = new ConnectionApprovalResponse { Approved = true };
            if (!NetworkConfig.ConnectionApproval || approvalCallback == null) return response;
            response.Approved = false;
            try
            {
                approvalCallback(new ConnectionApprovalRequest { ClientNetworkId = clientId, Payload = payload }, response);
            }
            catch (Exception e)
            {
                Debug.LogError($"[Netcode] Connection approval callback threw: {e}");
                response.Approved = false;
            }
            return response;
        }

        bool TryGetEndpoint(out string address, out ushort port)
        {
            address = null;
            port = 0;
            // Only UnityTransport works here, because the endpoint is read from its
            // ConnectionData, while Netcode accepts any NetworkTransport.
            if (NetworkConfig.NetworkTransport is not UnityTransport transport)
            {
                Debug.LogError($"[Netcode] {name}: no UnityTransport is set as the NetworkTransport.");
                return false;
            }
            address = transport.ConnectionData.Address;
            port = transport.ConnectionData.Port;
            return true;
        }

        NetworkManager FindServer(string address, ushort port)
        {
            string wanted = Normalize(address);
            foreach (var m in started)
            {
                if (m == this || !m.IsServer || m.NetworkConfig.NetworkTransport is not UnityTransport t || t.ConnectionData.Port != port) continue;
                string listen = Normalize(string.IsNullOrEmpty(t.ConnectionData.ServerListenAddress) ? t.ConnectionData.Address : t.ConnectionData.ServerListenAddress);
                if (listen == "0.0.0.0" || listen == wanted) return m;
            }
            return null;
        }

        static string Normalize(string address)
        {
            address = (address ?? "").Trim();
            return address.Equals("localhost", StringComparison.OrdinalIgnoreCase) ? "127.0.0.1" : address;
        }

        // Stand-in: forget all network state at once, with no callbacks (raised by EngineLoop.Reset before it destroys the scene).
        internal static void ResetAll()
        {
            foreach (var obj in Spawned.Values.ToArray()) obj.ClearSpawnState();
            Spawned.Clear();
            foreach (var m in started.ToArray())
            {
                m.IsServer = m.IsClient = m.IsListening = false;
                m.LocalClientId = 0;
                m.server = null;
                m.connectedIds.Clear();
                m.remoteClients.Clear();
            }
            started.Clear();
            NextObjectId = 1;
            Singleton = null;
            RpcSenderClientId = 0;
        }
    }
}
