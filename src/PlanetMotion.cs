/*
 * Moves a planet along a circular orbit in the XZ plane and spins it about its pole axis. The
 * server sets the orbit parameters and its own start time, then sends them to all peers on spawn,
 * and a client that joins later asks for them again. Each peer then computes the position from
 * shared server time, so only these parameters and the spin speed need replicating. A console
 * command lets the named player or an admin change a planet's spin speed through a server RPC.
 */
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.Util.UniTerminal;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(HexSphere.HexSphere))]
    public class PlanetMotion : NetworkBehaviour
    {
        [Header("Rotation")]
        [SerializeField] private Vector3 poleAxis = Vector3.up;
        /// <summary>
        /// Spin speed in degrees per second, the unit Transform.Rotate uses in Update. Only the
        /// server writes it.
        /// </summary>
        [SerializeField] private NetworkVariable<float> rotationSpeed = new(1f);

        [Header("Orbit")]
        private float orbitDistance;
        private float orbitSpeed;
        private float startAngle;

        private float serverStartTime;
        private bool isInitialized;
        public float OrbitDistance => orbitDistance;

        /// <summary>
        /// Reads the server time from NetworkManager.Singleton, so a running network manager is
        /// required. On the server this must run before spawn for OnNetworkSpawn to send the orbit.
        /// </summary>
        public void InitializeOrbit(float orbitDistance, float orbitSpeed, float startAngle)
        {
            this.orbitDistance = orbitDistance;
            this.orbitSpeed = orbitSpeed;
            this.startAngle = startAngle;
            this.serverStartTime = NetworkManager.Singleton.ServerTime.TimeAsFloat;
            this.isInitialized = true;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (IsServer)
            {
                // Send data to clients so they can replicate
                if (isInitialized)
                    InitOrbitClientRpc(orbitDistance, orbitSpeed, startAngle, serverStartTime);
            }
            else
            {
                // A client that connects after the spawn missed that RPC, so it asks for it again.
                RequestOrbitServerRpc();
            }
        }

        [Rpc(SendTo.Server)]
        private void RequestOrbitServerRpc()
        {
            // The server answers only once it holds orbit data. If the planet has none yet, the
            // requester gets an orbit only when InitOrbitClientRpc is sent later.
            if (isInitialized)
                InitOrbitClientRpc(orbitDistance, orbitSpeed, startAngle, serverStartTime);
        }

        [Rpc(SendTo.Everyone)]
        private void InitOrbitClientRpc(float orbitDistance, float orbitSpeed, float startAngle, float serverStartTime)
        {
            this.orbitDistance = orbitDistance;
            this.orbitSpeed = orbitSpeed;
            this.startAngle = startAngle;

            // Every receiver takes the server's start time, so all peers sample the same orbit.
            this.serverStartTime = serverStartTime;
            this.isInitialized = true;
        }

        private void Update()
        {
            // Until an orbit arrives, the planet neither moves nor spins.
            if (!isInitialized) return;

            float elapsedTime = NetworkManager.Singleton.ServerTime.TimeAsFloat - serverStartTime;
            transform.localPosition = SampleOrbit(elapsedTime);

            // Rotate around the axis of the pole's axis vector
            transform.Rotate(poleAxis.normalized, rotationSpeed.Value * Time.deltaTime, Space.Self);
        }

        private Vector3 SampleOrbit(float elapsedTime)
        {
            // With 250 s elapsed, a speed of 2π/500 and a start angle of 0, the angle is π and the
            // planet sits at (-orbitDistance, 0, 0).
            float angle = ((elapsedTime * orbitSpeed) + startAngle) % (Mathf.PI * 2);

            return new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * orbitDistance;
        }

        [ConsoleCommand("SetPlanetRotationSpeed", "Sets the rotation speed of the planet.", AutoCompleteProvider = nameof(AutoComplete))]
        private void SetPlanetRotationSpeedCommand(ulong playerID, float speed)
        {
            SetPlanetRotationSpeedServerRpc(playerID, speed);
        }

        [Rpc(SendTo.Server)]
        private void SetPlanetRotationSpeedServerRpc(ulong playerID, float speed, RpcParams rpcParams = default)
        {
            ulong clientID = rpcParams.Receive.SenderClientId;
            // Allows the owner of the named player's planet or an admin; every other sender is
            // logged and ignored.
            if (clientID != playerID && !PlayerManager.Instance.AdminManager.IsAdmin(clientID))
            {
                DLogger.LogWarning($"Client {clientID} attempted to set rotation speed without permission.");
                return;
            }

            // Changes the planet that belongs to playerID, which need not be the planet this
            // component sits on.
            NetworkPlanet planet = PlayerManager.Instance.GetPlayerPlanet(playerID);
            PlanetMotion planetMotion = planet.GetComponent<PlanetMotion>();
            planetMotion.rotationSpeed.Value = speed;
        }

        private static IEnumerable<string> AutoComplete(int argIndex)
        {
            // Argument 0 suggests connected client IDs, argument 1 a fixed list of speeds, and any
            // later argument nothing.
            if (argIndex == 0)
                return PlayerManager.Instance.ConnectedClientIDs.Select(id => id.ToString());
            else if (argIndex == 1)
                return new string[] { "0", "1", "2", "3", "4", "5", "10", "15", "20" };

            return System.Array.Empty<string>();
        }
    }
}
