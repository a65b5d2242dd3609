/*
 * Starts this object's NetworkManager as client, host or server. Client and host both pack the
 * local user's ID and name into a JoinPayload and store its bytes as connection data before
 * starting, which is the payload the approval handler reads on the server. The client also points
 * the Unity transport at the given address and port first. Server start sends no payload.
 */
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace ZenleVia.PlanetFactory {
    [RequireComponent(typeof(NetworkManager))]
    public class ClientConnectionHandler : MonoBehaviour {
        public void StartClient(string address, ushort port) {
            JoinPayload payload = new() {
                UserID = UserCredentials.UserID,
                Username = new FixedString64Bytes(UserCredentials.Username)
            };
            JoinClient(address, port, payload);
        }

        private void JoinClient(string address, ushort port, JoinPayload payload) {
            var networkManager = GetComponent<NetworkManager>();

            // Configure transport data
            var transport = networkManager.NetworkConfig.NetworkTransport;
            
            // Only UnityTransport is handled here; any other transport logs an error and returns
            // before StartClient, so no connection is attempted.
            if (transport is UnityTransport unityTransport) {
                unityTransport.SetConnectionData(address, port);
            } else {
                Debug.LogError("Unsupported transport for setting connection data.");
                return;
            }

            // Serialize and apply connection data
            networkManager.NetworkConfig.ConnectionData = SerializePayload(payload);

            // Start the client
            networkManager.StartClient();
        }

        public void StartHost() {
            JoinPayload payload = new() {
                UserID = UserCredentials.UserID,
                Username = new FixedString64Bytes(UserCredentials.Username)
            };
            
            var networkManager = GetComponent<NetworkManager>();

            networkManager.NetworkConfig.ConnectionData = SerializePayload(payload);

            networkManager.StartHost();
        }

        public void StartServer() {
            var networkManager = GetComponent<NetworkManager>();
            networkManager.StartServer();
        }

        private byte[] SerializePayload(JoinPayload payload) {
            using var writer = new FastBufferWriter(128, Allocator.Temp);
            writer.WriteValueSafe(payload);
            // ToArray copies the written bytes out, so the array outlives the writer disposed by
            // the using declaration.
            return writer.ToArray();
        }
    }
}
