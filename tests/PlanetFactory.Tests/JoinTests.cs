using System;
using System.Linq;
using System.Text.RegularExpressions;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;

namespace ZenleVia.PlanetFactory.Tests
{
    public class JoinTests : GameTest
    {
        /// <summary>A second player's program joining the running host at 127.0.0.1:7777 through
        /// ClientConnectionHandler.StartClient: its own NetworkManager object as the game scene holds it (UnityTransport,
        /// approval on, ClientConnectionHandler, ConnectionApprovalHandler; no NetworkShutdownHandler, which acts on
        /// NetworkManager.Singleton, here the host), with the username and user id set in UserCredentials as that
        /// program sets them (the host's values are put back afterwards). Returns the client's NetworkManager
        /// (IsClient and LocalClientId once approved; DisconnectReason when refused).</summary>
        public static NetworkManager JoinClient(string username, Guid userId)
        {
            var go = new GameObject($"NetworkManager ({username})");
            go.SetActive(false);
            var network = go.AddComponent<NetworkManager>();
            network.NetworkConfig.NetworkTransport = go.AddComponent<UnityTransport>();
            network.NetworkConfig.ConnectionApproval = true;
            var handler = go.AddComponent<ClientConnectionHandler>();
            go.AddComponent<ConnectionApprovalHandler>();
            go.SetActive(true);

            (Guid hostId, string hostName) = (UserCredentials.UserID, UserCredentials.Username);
            UserCredentials.UserID = userId;
            UserCredentials.Username = username;
            handler.StartClient("127.0.0.1", 7777);
            (UserCredentials.UserID, UserCredentials.Username) = (hostId, hostName);
            return network;
        }

        static PlayerManager Players => PlayerManager.Instance;

        [Fact]
        public void NewUserJoinsWithPlayerAndPlanetAndLeavesOnShutdown()
        {
            var host = BootAndHost();
            var userId = Guid.NewGuid();
            var client = JoinClient("Bob", userId);
            Step();

            // The payload StartClient wrote is what the client sends.
            var reader = new FastBufferReader(client.NetworkConfig.ConnectionData, Allocator.Temp, client.NetworkConfig.ConnectionData.Length);
            reader.ReadValueSafe(out JoinPayload sent);
            Assert.Equal(userId, sent.UserID.Value);
            Assert.Equal("Bob", sent.Username.ToString());

            Assert.True(client.IsClient && !client.IsServer);
            ulong id = client.LocalClientId;
            Assert.NotEqual(0ul, id);
            var row = Players.GetPlayerInfo(id);
            Assert.NotNull(row);
            Assert.Equal(userId, row.Value.UserID.Value);
            Assert.Equal("Bob", row.Value.Username.ToString());

            var (player, planet) = Players.GetPlayerObjects(id).Value;
            Assert.True(player.IsSpawned && player.NetworkObject.IsPlayerObject);
            Assert.Equal(id, player.OwnerClientId);
            Assert.Equal(id, planet.OwnerClientId);
            Assert.Same(planet, player.PlayerPlanet);
            Assert.Same(host.PlayerPlanet, InteractionManager.Instance.SelectedPlanet);

            // Its orbit keeps two radii plus the buffer (10) from the hub's and the host's.
            float Orbit(NetworkPlanet p) => p.GetComponent<PlanetMotion>().OrbitDistance;
            float gap = 2 * planet.GetComponent<HexSphere.HexSphere>().Radius + 10f;
            foreach (var other in new[] { PlanetManager.Instance.HubPlanet, host.PlayerPlanet })
                Assert.True(Mathf.Abs(Orbit(planet) - Orbit(other)) >= gap, $"orbit {Orbit(planet)} too close to {Orbit(other)}");
            Assert.Empty(Errors);

            client.Shutdown();
            Step();
            Assert.True(player == null && planet == null, "player and planet not despawned");
            Assert.Null(Players.GetPlayerInfo(id));
            Assert.Null(Players.GetPlayerObjects(id));
            Assert.Same(host, Players.GetLocalPlayer());
            Assert.Single(Players.GetAllPlayerInfo());
            Assert.Empty(Errors);
        }

        [Fact]
        public void ApprovalRefusesSameUserIdAndMalformedPayloadAndRenamesClashingName()
        {
            BootAndHost();
            string hostName = UserCredentials.Username;

            var twin = JoinClient("Someone", UserCredentials.UserID);
            Assert.False(twin.IsClient);
            Assert.Equal("User ID already connected.", twin.DisconnectReason);
            Assert.Single(Players.GetAllPlayerInfo());

            var namesake = JoinClient(hostName.ToUpperInvariant(), Guid.NewGuid());
            Step();
            Assert.True(namesake.IsClient);
            string stored = Players.GetPlayerInfo(namesake.LocalClientId).Value.Username.ToString();
            Assert.Matches("^" + Regex.Escape(hostName.ToUpperInvariant()) + @"_\d{4}$", stored);
            Assert.NotNull(Players.GetPlayerObjects(namesake.LocalClientId));

            // A payload cut short (a broken or foreign client program) is refused.
            twin.NetworkConfig.ConnectionData = twin.NetworkConfig.ConnectionData[..10];
            Assert.True(twin.StartClient());
            Assert.False(twin.IsClient);
            Assert.Equal("Error during approval process.", twin.DisconnectReason);
            Assert.Equal(2, Players.GetAllPlayerInfo().Length);
        }
    }
}
