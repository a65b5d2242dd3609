/*
 * Each test boots the game through the shared base, starts it as host or dedicated server, and
 * checks what the spawn leaves behind: the network managers, the hub and player planets, their
 * orbit spacing and spin, and the local player's toolbar. Orbit and Radius read a planet's
 * PlanetMotion and HexSphere components, and SpinOver steps frames and measures the turn that
 * results. The rotation tests run the console command through UniTerminal and set
 * NetworkManager.RpcSenderClientId to act as a second client joined with JoinTests.JoinClient.
 */
using System;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.Example;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory.Tests
{
    public class HostTests : GameTest
    {
        static float Orbit(NetworkPlanet p) => p.GetComponent<PlanetMotion>().OrbitDistance;
        static float Radius(NetworkPlanet p) => p.GetComponent<HexSphere.HexSphere>().Radius;

        // Degrees the planet turns about world up over the frames.
        static float SpinOver(NetworkPlanet p, int frames)
        {
            // SignedAngle returns a value in -180..180, so this measures a turn correctly only
            // when it stays under half a revolution over the stepped frames.
            Vector3 before = p.transform.forward;
            Step(frames);
            return Vector3.SignedAngle(before, p.transform.forward, Vector3.up);
        }

        [Fact]
        public void StartHostSpawnsHubAndOwnPlanetAndReadiesTheLocalPlayer()
        {
            Boot();
            GameHost.Start(server: false);
            // A fixed three frames are stepped here, rather than a wait on a condition, before the
            // spawned objects are checked.
            Step(3);

            Assert.True(NetworkManager.Singleton.IsHost);
            Assert.True(PlanetManager.Instance.IsSpawned && PlayerManager.Instance.IsSpawned
                && WeaponManager.Instance.IsSpawned && StructureDeliveryManager.Instance.IsSpawned);

            var hub = PlanetManager.Instance.HubPlanet;
            Assert.True(hub.IsSpawned);
            Assert.Equal(30f, Orbit(hub));
            // The magnitude check, to three decimals, ties the hub's actual position to its
            // 30-unit orbit radius.
            Assert.Equal(30f, hub.transform.position.magnitude, 3);

            // Approved on its own payload: the roster row holds this program's user id and name.
            var row = PlayerManager.Instance.GetPlayerInfo(0).Value;
            // Row 0 is the host's own client id, so the roster must hold the credentials this
            // process set.
            Assert.Equal(UserCredentials.UserID, row.UserID.Value);
            Assert.Equal(UserCredentials.Username, row.Username.ToString());

            var player = PlayerManager.Instance.GetLocalPlayer();
            var planet = player.PlayerPlanet;
            Assert.True(player.NetworkObject.IsPlayerObject && planet.IsSpawned && planet.OwnerClientId == 0);
            Assert.InRange(Orbit(planet), 30f, 250f);
            // With a hub radius of 5, for example, the gap must be at least 2*5+10 = 20, so an
            // orbit of 45 would fail against the hub's 30.
            Assert.True(Mathf.Abs(Orbit(planet) - Orbit(hub)) >= 2 * Radius(hub) + 10f, $"orbit {Orbit(planet)} overlaps the hub's");

            Assert.IsType<DefaultMode>(player.ActionStack.CurrentAction);
            Assert.Same(planet, InteractionManager.Instance.SelectedPlanet);

            // The default toolbar: one button per binding, showing its key and carrying its action.
            var buttons = UnityEngine.Object.FindFirstObjectByType<ToolbarUI>().GetComponentsInChildren<ToolbarButton>();
            // Buttons are compared in child order, so the toolbar order Build, Attack, Camera is
            // part of the check.
            Assert.Equal(new[] { "ToolbarButton_Build", "ToolbarButton_Attack", "ToolbarButton_Camera" }, buttons.Select(b => b.name));
            Assert.Equal(new[] { "B", "V", "C" }, buttons.Select(b => b.transform.Find("Keybinding").GetComponent<TMP_Text>().text));
            Assert.True(buttons[0].GetComponent<BuildModeAction>() && buttons[1].GetComponent<AttackModeAction>() && buttons[2].GetComponent<CameraModeAction>());
            Assert.Empty(Errors);
        }

        [Fact]
        public void DedicatedServerHasTheHubPlanetOnly()
        {
            Boot();
            GameHost.Start(server: true);
            Step(3);

            // A dedicated server is a server but not a client, so no local player or player planet
            // should exist.
            Assert.True(NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsClient);
            var planet = Assert.Single(UnityEngine.Object.FindObjectsByType<NetworkPlanet>(FindObjectsSortMode.None));
            Assert.Same(PlanetManager.Instance.HubPlanet, planet);
            Assert.True(planet.IsSpawned);
            // 42 is 10*4+2, the same count formula that gives 162 tiles on a player planet.
            Assert.Equal(42, planet.HexSphere.TilesLookup.Count);
            Assert.Empty(UnityEngine.Object.FindObjectsByType<NetworkPlayer>(FindObjectsSortMode.None));
            Assert.Empty(PlayerManager.Instance.GetAllPlayerInfo());
            Assert.Empty(Errors);
        }

        [Fact]
        public void PlanetsOrbitByServerTimeAndSpinAndTheConsoleSetsTheSpin()
        {
            var planet = BootAndHost().PlayerPlanet;
            var hub = PlanetManager.Instance.HubPlanet;
            Step();

            // Each planet keeps its orbit radius in the plane and turns at its rate (a 400-600 s period) by server time.
            foreach (var p in new[] { hub, planet })
            {
                float Angle() => Mathf.Atan2(p.transform.position.z, p.transform.position.x);
                // The rate is measured against server time rather than frame count.
                float a0 = Angle(), t0 = NetworkManager.Singleton.ServerTime.TimeAsFloat;
                Step(60);
                // Repeat maps the angle change into 0..2π, so a step across the atan2 wrap at ±π
                // still gives a small positive turn. The range is about 0.0105 to 0.0157 rad/s
                // with 1e-4 slack.
                float rate = Mathf.Repeat(Angle() - a0, 2 * Mathf.PI) / (NetworkManager.Singleton.ServerTime.TimeAsFloat - t0);
                Assert.InRange(rate, 2 * Mathf.PI / 600 - 1e-4f, 2 * Mathf.PI / 400 + 1e-4f);
                Assert.Equal(Orbit(p), p.transform.position.magnitude, 2);
                Assert.Equal(0f, p.transform.position.y, 3);
            }

            // Planets spin 1 degree per second until the console sets the host's planet to 5.
            Assert.Equal(1f, SpinOver(planet, 60), 1);
            // The arguments are a client id then a speed; client 0 is the host.
            var (message, success) = UniTerminal.Execute("SetPlanetRotationSpeed 0 5");
            Assert.True(success, message);
            Assert.Equal(5f, SpinOver(planet, 60), 1);
            // Only the addressed planet changes; the hub keeps its default rate.
            Assert.Equal(1f, SpinOver(hub, 60), 1);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SetPlanetRotationSpeedIsRefusedForAnotherClientUnlessAdmin()
        {
            var planet = BootAndHost().PlayerPlanet;
            // The user id is kept because admin rights are granted by user id, not by client id.
            var bobId = Guid.NewGuid();
            var bob = JoinTests.JoinClient("Bob", bobId);
            Step();
            var bobPlanet = PlayerManager.Instance.GetPlayerPlanet(bob.LocalClientId);

            // Bob's console sends the RPC: his own planet is his to set, the host's is not.
            NetworkManager.RpcSenderClientId = bob.LocalClientId;
            // RpcSenderClientId stays set to Bob for every command that follows in this test.
            UniTerminal.Execute($"SetPlanetRotationSpeed {bob.LocalClientId} 10");
            Assert.Equal(10f, SpinOver(bobPlanet, 60), 1);
            UniTerminal.Execute("SetPlanetRotationSpeed 0 20");
            // The refused request leaves the host's planet at its default 1 degree per second.
            Assert.Equal(1f, SpinOver(planet, 60), 1);
            // The refusal shows up only as a plain log line; the final check expects Errors to
            // stay empty.
            Assert.Contains(Logs, l => l.Contains($"Client {bob.LocalClientId} attempted to set rotation speed without permission"));

            PlayerManager.Instance.AdminManager.SetAdmin(bobId, true);
            UniTerminal.Execute("SetPlanetRotationSpeed 0 20");
            Assert.Equal(20f, SpinOver(planet, 60), 1);
            Assert.Empty(Errors);
        }

        [Fact]
        public void NewPlanetOrbitsKeepTwoRadiiAndTheBufferApart()
        {
            var host = BootAndHost();
            var planets = new[] { PlanetManager.Instance.HubPlanet, host.PlayerPlanet }
                .Concat(Enumerable.Range(0, 3).Select(_ => PlanetManager.Instance.CreatePlayerPlanet())).ToList();

            // Skip(1) leaves out the hub as a subject, whose orbit is fixed at 30, but the hub is
            // still checked as a neighbour q.
            foreach (var p in planets.Skip(1))
            {
                Assert.InRange(Orbit(p), 30f, 250f);
                foreach (var q in planets.Where(q => q != p))
                    Assert.True(Mathf.Abs(Orbit(p) - Orbit(q)) >= 2 * Radius(q) + 10f, $"orbit {Orbit(p)} too close to {Orbit(q)}");
            }
        }
    }
}
