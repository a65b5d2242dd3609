/*
 * Approves incoming connections on the server: each request's payload is read as a JoinPayload,
 * checked against the player manager's current players, and on success stored in
 * ApprovedConnectionsCache under the client's network ID. A user ID that is already present is
 * rejected, a username that matches ignoring case is renamed, and any exception rejects the
 * request. The callbacks are attached in Awake and removed in OnDestroy, and the cache is emptied
 * when the server stops or this component is destroyed.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory {
    [RequireComponent(typeof(NetworkManager))]
    public class ConnectionApprovalHandler : MonoBehaviour {
        private void Awake() {
            // Subscribe to connection approval event
            var manager = GetComponent<NetworkManager>();
            manager.ConnectionApprovalCallback += ApprovalCheck;
            manager.OnServerStopped += ClearCache;
        }

        private void OnDestroy() {
            var manager = GetComponent<NetworkManager>();
            manager.ConnectionApprovalCallback -= ApprovalCheck;
            manager.OnServerStopped -= ClearCache;

            // The dictionary is static and outlives this component, so it is cleared here as well
            // as on server stop.
            ApprovedConnectionsCache.Approved.Clear();
        }

        private void ApprovalCheck(NetworkManager.ConnectionApprovalRequest request,
            NetworkManager.ConnectionApprovalResponse response) {
            try {
                // Parse join payload
                byte[] payloadDataArray = request.Payload;
                // An empty or truncated payload makes ReadValueSafe throw, which the catch turns
                // into a rejection.
                FastBufferReader reader = new(payloadDataArray, Allocator.Temp, payloadDataArray.Length);
                reader.ReadValueSafe(out JoinPayload payload);

                // Log the username for debugging
                Debug.Log($"Connection approval request from user '{payload.Username}' with ID {payload.UserID.Value}.");

                // Check for duplicate user IDs
                var players = PlayerManager.Instance.GetAllPlayerInfo();
                foreach (var p in players) {
                    if (p.UserID == payload.UserID) {
                        Debug.LogWarning($"Connection attempt rejected: User ID {payload.UserID.Value} is already connected.");
                        response.Reason = "User ID already connected.";
                        response.Approved = false;
                        return;
                    }

                    if (p.Username.ToString().Equals(payload.Username.ToString(), StringComparison.OrdinalIgnoreCase)) {
                        Debug.LogWarning($"Username conflict detected for '{payload.Username}'. Appending random suffix.");
                        // Random.Range with int bounds excludes the maximum, so the suffix runs
                        // from 1000 to 9998; for example "Ann" clashing with "ann" becomes
                        // "Ann_4821".
                        string newUsername = $"{payload.Username}_{UnityEngine.Random.Range(1000, 9999)}";
                        payload.Username = new FixedString64Bytes(newUsername);
                    }
                }

                // Approve connection
                response.Approved = true;
                response.CreatePlayerObject = false;
                response.PlayerPrefabHash = null;

                // Indexer assignment overwrites an existing entry for the same client ID instead
                // of throwing.
                ApprovedConnectionsCache.Approved[request.ClientNetworkId] = payload;
            }
            catch (Exception ex) {
                Debug.LogError($"Error during connection approval: {ex.Message}");
                response.Reason = "Error during approval process.";
                response.Approved = false;
            }
        }
        
        private void ClearCache(bool _) { // Handles ServerStopped(bool wasHost) event
            ApprovedConnectionsCache.Approved.Clear();
        }
    }
}
