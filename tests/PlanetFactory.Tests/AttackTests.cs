/*
 * Runs attack scenarios in a booted game through the GameTest helpers. The scenarios are a player
 * attacking with keys, toolbar and mouse; the result codes of WeaponManager.RequestAttack and its
 * bypass console toggle; the test_attack command with a custom weapon's ring falloff; and the
 * destroy_tile command. Simulated input is pressed and released around Step calls that advance
 * frames, and tiles are picked by how squarely they face the camera. Silos are spawned directly on
 * tiles, and each test ends by asserting that no errors were logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.Example;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory.Tests
{
    public class AttackTests : GameTest
    {
        /// <summary>
        /// Rocket is both the weapon id passed to RequestAttack and the item stored in silos;
        /// SiloId is the structure id whose prefab is cast to RocketSilo.
        /// </summary>
        const ushort Rocket = 5, SiloId = 11;
        static PlayerManager Players => PlayerManager.Instance;

        /// <summary>
        /// Holds the key for one Step, then releases it and steps two more frames before the caller
        /// checks the result.
        /// </summary>
        static void Key(string path) { InputDevice.Press(path); Step(); InputDevice.Release(path); Step(2); }

        /// <summary>
        /// Re-projects the tile's aim point every frame, so the pointer stays on the tile while the
        /// camera is still moving.
        /// </summary>
        static void Hover(HexTile tile, int frames = 1)
        {
            for (int i = 0; i < frames; i++) { Mouse.current.position.SetValue(Camera.main.WorldToScreenPoint(Aim(tile))); Step(); }
        }

        /// <summary>
        /// Among matching tiles, picks the one whose normal has the largest dot product with the
        /// direction to the camera; First throws if none match.
        /// </summary>
        static HexTile Facing(NetworkPlanet planet, Func<HexTile, bool> match) => planet.HexSphere.Tiles.Where(match)
            .OrderByDescending(t => Vector3.Dot(t.Normal, (Camera.main.transform.position - t.WorldPosition).normalized)).First();

        /// <summary>
        /// Searches every Transform and keeps only active objects with exactly this name, so pooled
        /// or disabled copies are not counted.
        /// </summary>
        static GameObject[] Named(string name) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .Select(t => t.gameObject).Where(g => g.name == name && g.activeInHierarchy).ToArray();

        // A rocket silo spawned and placed on the tile as a delivery lands it (StructureDeliveryManager.SpawnStructure).
        static RocketSilo Silo(HexTile tile, int rockets)
        {
            var prefab = (Structure)TileContentDatabase.Instance.GetStructureByID(SiloId).Prefab;
            var silo = (RocketSilo)UnityEngine.Object.Instantiate(prefab);
            silo.Initialize(SiloId);
            silo.Place(prefab.MakePlacementContext(tile, 0));
            // An empty leftover stack means the silo accepted every rocket; a count of 0 skips the
            // push and leaves the silo empty.
            if (rockets > 0) Assert.True(silo.PushItem(new ItemStack { itemID = Rocket, quantity = rockets }).IsEmpty);
            return silo;
        }

        /// <summary>
        /// The first tile with no content whose biome is not the one named Ocean.
        /// </summary>
        static HexTile FreeLand(NetworkPlanet planet) => planet.HexSphere.Tiles.First(t => !t.HasContent && t.Data.Biome.name != "Ocean");
        /// <summary>
        /// An empty silo reads as 0 rather than failing.
        /// </summary>
        static int Rockets(RocketSilo silo) => silo.TryGetRockets(Rocket, out var stack) ? stack.quantity : 0;

        [Fact]
        public void AttackKeyWeaponButtonPlanetClickAndHoldFireARocketThatDestroysTheTargetTile()
        {
            var host = BootAndHost();
            var client = JoinTests.JoinClient("Bob", Guid.NewGuid());
            Step();
            NetworkPlanet home = host.PlayerPlanet, bob = Players.GetPlayerPlanet(client.LocalClientId);
            // Ten rockets, so a single launch is expected to leave 9.
            var silo = Silo(FreeLand(home), 10);

            Key("<Keyboard>/v");
            Assert.IsType<AttackMode>(host.ActionStack.CurrentAction);
            var buttons = Named("Toolbar")[0].GetComponentsInChildren<ToolbarButton>();
            // Attack mode shows the exit button first and the Rocket weapon second; index 1
            // selects the rocket.
            Assert.Equal(new[] { "ToolbarButton_Exit Attack Mode", "ToolbarButton_Rocket" }, buttons.Select(b => b.name));
            buttons[1].Click();

            // The user turns the camera to Bob's planet and clicks it (a short click: the hold does not perform).
            CameraManager.Instance.SetTarget(bob.transform, false);
            // Gives the camera 60 frames to settle on Bob's planet before screen positions are
            // computed.
            Step(60);
            HexTile clicked = Facing(bob, t => true);
            Mouse.current.position.SetValue(Camera.main.WorldToScreenPoint(Aim(clicked)));
            // Held for only 2 frames and then hovered for 30, so the press counts as a click that
            // selects the planet.
            Mouse.current.leftButton.Press();
            Hover(clicked, 2);
            Mouse.current.leftButton.Release();
            Hover(clicked, 30);
            Assert.Same(bob, InteractionManager.Instance.SelectedPlanet);

            // Target: a tile of at most 3 health holding a silo Bob built.
            HexTile target = Facing(bob, t => t.Data.Biome.TileDefaultHealth <= 3);
            // An empty silo on the target, so its despawn can be checked after the hit.
            var bobsSilo = Silo(target, 0);
            var health = new Dictionary<int, int>();
            // Keeps the latest health reported for each tile id; the other event arguments are
            // ignored.
            bob.DamageManager.OnTileDamaged += (id, _, _, now) => health[id] = now;

            Mouse.current.leftButton.Press();
            float flight = 0;
            // Holds primary for at most 60 frames and stops as soon as exactly one projectile
            // exists. It then derives the expected flight time from a path built with the same
            // subdivisions and arc height, divided by speed 100.
            for (int i = 0; i < 60 && flight == 0; i++)
            {
                Hover(target);
                if (Named("Projectile(Clone)").Length == 1)
                    flight = new ProjectilePath(home, silo.ParentTile, bob, target).WithSubdivisions(15).WithArcHeight(7.5f).Length / 100f;
            }
            Mouse.current.leftButton.Release();
            // A flight of 0 means no projectile appeared within the 60 frames.
            Assert.True(flight > 0f, "no projectile launched");
            Assert.Equal(9, Rockets(silo));
            Assert.Contains("Attack: Attack launched successfully.", Logs);

            // It flies length/speed seconds, then hits: 3 damage on the target, 2 on its ring.
            Step((int)(flight * 60) - 3);
            Assert.False(target.IsDestroyed);
            Assert.Single(Named("Projectile(Clone)"));
            Step(6);
            Assert.Empty(Named("Projectile(Clone)"));
            Assert.True(Assert.Single(Named("HitEffect(Clone)")).GetComponent<ParticleSystem>().isPlaying);
            Assert.True(target.IsDestroyed);
            // Uses Unity's null comparison, under which a destroyed object equals null.
            Assert.True(bobsSilo == null, "content of the destroyed tile not despawned");
            Assert.Empty(bob.ContentManager.GetContentsOfType<RocketSilo>());
            // Each neighbour takes 2 damage; with default health 5 it is left at 3, and at 2 or
            // less it is destroyed.
            foreach (HexTile ring in target.Neighbors)
            {
                int left = ring.Data.Biome.TileDefaultHealth - 2;
                Assert.Equal(left <= 0, ring.IsDestroyed);
                if (left > 0) Assert.Equal(left, health[ring.Data.ID]);
            }
            // The planet starts with 162 tiles; the target and every destroyed neighbour are
            // subtracted.
            Assert.Equal(161 - target.Neighbors.Count(n => n.IsDestroyed), bob.DamageManager.RemainingTiles);

            // Leaving attack mode: holding primary over Bob's planet fires no more.
            Key("<Keyboard>/escape");
            // Escape leaves attack mode and returns the stack to the default mode.
            Assert.IsType<DefaultMode>(host.ActionStack.CurrentAction);
            HexTile other = Facing(bob, t => !t.IsDestroyed);
            Mouse.current.leftButton.Press();
            // Holds for 40 frames, longer than the hold that launched in attack mode, yet the
            // rocket count must stay at 9.
            Hover(other, 40);
            Mouse.current.leftButton.Release();
            Hover(other);
            Assert.Equal(9, Rockets(silo));
            Assert.Empty(Named("Projectile(Clone)"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void RequestAttackRefusesWrongWeaponTargetWithoutPlayerOwnPlanetAndMissingRocketsUnlessBypassed()
        {
            Boot();
            // A server with no local player; Bob and Carol both join as clients.
            GameHost.Start(server: true);
            var bobClient = JoinTests.JoinClient("Bob", Guid.NewGuid());
            var carolClient = JoinTests.JoinClient("Carol", Guid.NewGuid());
            Step();
            ulong bob = bobClient.LocalClientId;
            NetworkPlanet bobs = Players.GetPlayerPlanet(bob), carols = Players.GetPlayerPlanet(carolClient.LocalClientId);
            // Bob is the attacker in every call; the tile defaults to id 0.
            AttackResult Fire(ushort weapon, NetworkPlanet target, int tile = 0) => WeaponManager.Instance.RequestAttack(bob, weapon, target, tile);

            Assert.Equal(AttackResult.InvalidWeapon, Fire(1, carols)); // iron ore
            Assert.Equal(AttackResult.InvalidWeapon, Fire(999, carols)); // unknown
            // The hub planet has no player to target.
            Assert.Equal(AttackResult.InvalidTargetPlayer, Fire(Rocket, PlanetManager.Instance.HubPlanet));
            // With no silo at all, an own-planet attack is reported as CannotAttackOwnPlanet, not
            // NoRockets, so that check comes first.
            Assert.Equal(AttackResult.CannotAttackOwnPlanet, Fire(Rocket, bobs));
            Assert.Equal(AttackResult.NoRockets, Fire(Rocket, carols));

            var silo = Silo(FreeLand(bobs), 0);
            // A silo that holds no rockets still gives NoRockets.
            Assert.Equal(AttackResult.NoRockets, Fire(Rocket, carols));
            silo.PushItem(new ItemStack { itemID = Rocket, quantity = 1 });
            Assert.Equal(AttackResult.CannotAttackOwnPlanet, Fire(Rocket, bobs));
            Assert.Equal(1, Rockets(silo));
            Assert.Equal(AttackResult.Success, Fire(Rocket, carols));
            // A successful attack takes the only rocket from the silo.
            Assert.Equal(0, Rockets(silo));
            Assert.Equal(AttackResult.NoRockets, Fire(Rocket, carols));

            // weaponmanager_toggle_bypass_validation: own planet, no rockets, tile 0 as the source.
            Assert.Equal(("Bypass validation is now enabled.", true), UniTerminal.Execute("weaponmanager_toggle_bypass_validation"));
            // A tile with health 3, which a single rocket's 3 target damage destroys.
            HexTile soft = bobs.HexSphere.Tiles.First(t => t.Data.Biome.TileDefaultHealth == 3);
            AttackResult outcome = AttackResult.Unknown;
            // Unknown is only a sentinel; the callback overload replaces it when the attack
            // resolves.
            Assert.Equal(AttackResult.Success, WeaponManager.Instance.RequestAttack(bob, Rocket, bobs, soft.Data.ID, r => outcome = r));
            // StepUntil returns false if the condition never became true.
            Assert.True(GameHost.StepUntil(() => soft.IsDestroyed), "the attack never hit");
            Assert.Equal(AttackResult.Hit, outcome); // the caller's callback hears the hit
            Assert.Equal(("Bypass validation is now disabled.", true), UniTerminal.Execute("weaponmanager_toggle_bypass_validation"));
            // After the second toggle, validation applies again.
            Assert.Equal(AttackResult.CannotAttackOwnPlanet, Fire(Rocket, bobs));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TestAttackFiresWithoutValidationAndDamagesRingsWithFalloffDestroyingTilesAtZero()
        {
            var host = BootAndHost();
            var client = JoinTests.JoinClient("Bob", Guid.NewGuid());
            Step(10); // resources and forests placed
            NetworkPlanet bob = Players.GetPlayerPlanet(client.LocalClientId);

            // A weapon as an item asset would author it: damage 4 over 3 rings, falloff strength 2.
            var blaster = new WeaponItemData(60, "Blaster", "", null, null, 4, 3);
            GameHost.Set(blaster, "internalItemName", "blaster");
            GameHost.Set(blaster, "falloffStrength", 2f);
            GameHost.Set(blaster, "projectileSpeed", 100f);
            // Registering the item lets test_attack find it by its internal name, blaster.
            ItemDatabase.Instance.RegisterItemData(blaster);
            // Depth 1: 4 × 0.75² = 2.25, which rounds to 2; depth 2: 4 × 0.5² = 1; depth 3: 4 ×
            // 0.25² = 0.25, which rounds to 0.
            int[] damageByDepth = { 4, 2, 1, 0 }; // 4 * (1 - d/4)^2 rounded

            // A target holding a resource feature, so its despawn can be checked.
            HexTile target = bob.HexSphere.Tiles.First(t => t.Contents.OfType<ResourceFeature>().Any());
            var feature = target.Contents.OfType<ResourceFeature>().First();
            var depth = bob.HexSphere.GetNeighborsWithDepth(target, 3);
            // Maps each tile within 3 rings to its ring depth; the target itself is added at depth
            // 0.
            depth[target] = 0;
            var health = new Dictionary<int, int>();
            bob.DamageManager.OnTileDamaged += (id, _, _, now) => health[id] = now;

            // iron_ore is an item but not a weapon, so the command reports it as not found.
            Assert.Equal(("Weapon 'iron_ore' not found.", false), UniTerminal.Execute($"test_attack iron_ore Bob {target.Data.ID}"));
            // The lowercase bob still matches the player named Bob.
            Assert.Equal(("Attack launched successfully.", true), UniTerminal.Execute($"test_attack blaster bob {target.Data.ID}"));
            // After test_attack, normal validation is back, so the host with no rockets is
            // refused.
            Assert.Equal(AttackResult.NoRockets, WeaponManager.Instance.RequestAttack(host.OwnerClientId, Rocket, bob, 0)); // bypass over
            Assert.True(GameHost.StepUntil(() => target.IsDestroyed), "the attack never hit");

            int destroyed = 0;
            foreach (HexTile t in bob.HexSphere.Tiles)
            {
                int full = t.Data.Biome.TileDefaultHealth;
                // Tiles outside the rings keep full health; for example, a depth-1 tile with
                // health 3 is left with 1.
                int left = depth.TryGetValue(t, out int d) ? Math.Max(0, full - damageByDepth[d]) : full;
                Assert.Equal(left == 0, t.IsDestroyed);
                if (left == 0) destroyed++;
                else if (left < full) Assert.Equal(left, health[t.Data.ID]);
                else Assert.False(health.ContainsKey(t.Data.ID), $"tile {t.Data.ID} at depth {d} damaged");
            }
            // One more frame before the despawn checks.
            Step();
            Assert.True(feature == null, "content of the destroyed tile not despawned");
            Assert.Empty(target.Contents);
            Assert.Equal(162 - destroyed, bob.DamageManager.RemainingTiles);
            Assert.Equal((162f - destroyed) / 162f, bob.DamageManager.RemainingTileFraction);
            Assert.Empty(Errors);
        }

        [Fact]
        public void DestroyTileDestroysTheTileWithItsContentsAndLowersTheRemainingCount()
        {
            var host = BootAndHost();
            NetworkPlanet home = host.PlayerPlanet;
            PlanetDamageManager damage = home.DamageManager;
            // The host's own username, used as the player name in every command.
            string name = Players.GetPlayerInfo(host.OwnerClientId).Value.Username.ToString();
            Step(10); // resources and forests placed
            HexTile tile = home.HexSphere.Tiles.First(t => t.Contents.OfType<ResourceFeature>().Any());
            var feature = tile.Contents.OfType<ResourceFeature>().First();
            int id = tile.Data.ID;

            // Destroys a tile that holds a resource feature, so its despawn can be checked.
            Assert.Equal(($"Tile {id} destroyed on player '{name}' planet.", true), UniTerminal.Execute($"destroy_tile {name} {id}"));
            Step();
            Assert.True(tile.IsDestroyed);
            Assert.True(feature == null, "content not despawned");
            Assert.Empty(tile.Contents);
            // 162 tiles minus the one destroyed.
            Assert.Equal(161, damage.RemainingTiles);
            Assert.Equal(161f / 162f, damage.RemainingTileFraction);

            // An id out of range destroys a random tile.
            string message = UniTerminal.Execute($"destroy_tile {name} 9999").Message;
            // Reads back the id of the randomly chosen tile from the reply message.
            int picked = int.Parse(Regex.Match(message, @"^Tile (\d+) destroyed").Groups[1].Value);
            Assert.True(home.HexSphere.GetTile(picked).IsDestroyed);
            // If the random pick is the tile already destroyed, the count stays at 161.
            Assert.Equal(picked == id ? 161 : 160, damage.RemainingTiles);

            Assert.Equal("Player 'nobody' not found.", UniTerminal.Execute("destroy_tile nobody 1").Message);

            // The highest tile destroyed: a neighbour it hid a wall of now shows that wall down to its base, in a
            // rebuilt chunk mesh that replaces the old one.
            HexTile top = home.HexSphere.Tiles.Where(t => !t.IsDestroyed).OrderByDescending(t => t.Data.Height).First();
            HexTile side = top.Neighbors.First(t => !t.IsDestroyed);
            // The side tile's corner directions, used to find the edge it shares with the top
            // tile.
            var dirs = side.Data.CornerVertices.Select(v => v.normalized).ToList();
            bool Shared(Vector3 d) => top.Data.CornerVertices.Any(v => (v.normalized - d).magnitude < 0.01f);
            // Finds the first consecutive corner pair that both lie on the top tile; that pair is
            // the shared edge.
            int a = Enumerable.Range(0, dirs.Count).First(k => Shared(dirs[k]) && Shared(dirs[(k + 1) % dirs.Count]));
            Vector3 dirA = dirs[a], dirB = dirs[(a + 1) % dirs.Count];
            // The wall runs from the side tile's top radius down to its base radius, which is the
            // length of its center position.
            float baseR = side.Data.CenterPosition.magnitude, topR = baseR + side.Data.Height;
            Vector3[] wall = { dirA * topR, dirB * topR, dirB * baseR, dirA * baseR };
            List<Mesh> Meshes() => home.GetComponentsInChildren<HexSphere.HexSphereChunk>().Select(c => c.GetComponent<MeshFilter>().sharedMesh)
                .Where(m => m != null).ToList();
            var meshes = Meshes();
            // Looks for the four wall corners as four consecutive vertices, in order, within 1e-4.
            bool HasWall() => Meshes().Select(m => m.vertices).Any(v => Enumerable.Range(0, v.Length)
                .Any(i => i + 3 < v.Length && Enumerable.Range(0, 4).All(j => (v[i + j] - wall[j]).magnitude < 1e-4f)));
            // Before the top tile is destroyed, that wall is hidden, so no mesh contains it.
            Assert.False(HasWall());
            UniTerminal.Execute($"destroy_tile {name} {top.Data.ID}");
            Step();
            Assert.True(HasWall());
            // Unity null: at least one of the old chunk meshes has been destroyed and replaced.
            Assert.Contains(meshes, m => m == null);
            Assert.Empty(Errors);
        }
    }
}
