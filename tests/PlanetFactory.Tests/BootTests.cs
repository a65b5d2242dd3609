/*
 * Checks the boot sequence. A normal boot loads the item, tile-content and recipe databases, keeps
 * InputManager across the scene change and closes the boot scene. Boot instead halts with a logged
 * error, and no game scene, when a database asset is missing or disabled or when the boot scene
 * lacks an InputManager. The user name persists between runs while the user id is re-randomized
 * unless randomizeOnStart is off. Disabling NetworkShutdownHandler stops a listening network.
 * Tests that run several scenarios call Restart in between, so each scenario starts from a reset
 * loop with no collected errors.
 */
using System;
using System.IO;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.Example;
using ZenleVia.UnityUtils.Input;

namespace ZenleVia.PlanetFactory.Tests
{
    public class BootTests : GameTest
    {
        [Fact]
        public void Boot_LoadsTheThreeDatabasesAndOpensTheGameScene()
        {
            Boot();
            // Item id 1 must resolve to its internal name, which shows the item database has an
            // instance and its data.
            Assert.Equal("iron_ore", ItemDatabase.Instance.GetNameById(1));
            Assert.Equal("drill", TileContentDatabase.Instance.GetNameById(1));
            // A single iron ore (id 1) must match a recipe, which proves the recipe database
            // loaded, not only that it exists.
            Assert.True(RecipeDatabase.Instance.TryGetRecipe(new ItemID[] { 1 }, out _));
            Assert.True(InputManager.Instance != null, "InputManager did not survive the scene change");
            Assert.True(UnityEngine.Object.FindFirstObjectByType<Bootstrapper>() == null, "boot scene still open");
            Assert.Empty(Errors);
        }

        [Fact]
        public void Boot_StopsOnAMissingDatabaseOrInputManager()
        {
            // The recipe database's asset is missing.
            string asset = Path.Combine(AppContext.BaseDirectory, "Assets", "RecipeDatabase.json");
            // The asset is renamed rather than deleted, so the finally block can put it back even
            // when the assertion fails.
            File.Move(asset, asset + ".off");
            try { GameHost.Boot(); AssertBootStops("RecipeDatabase instance is null after loading."); }
            finally { File.Move(asset + ".off", asset); }

            // The item database's asset has shouldLoad off.
            Restart();
            // The asset is loaded and its private shouldLoad field is switched off before booting,
            // so the item database ends up with no instance.
            GameHost.Set(GameHost.Load<ItemDatabase>("ItemDatabase"), "shouldLoad", false);
            GameHost.Boot();
            AssertBootStops("ItemDatabase instance is null after loading.");

            // The boot scene has no InputManager.
            Restart();
            // Replaces the boot scene's builder with one holding only UserCredentials and
            // Bootstrapper, so no InputManager exists; the game scene keeps GameHost's own
            // builder.
            SceneManager.RegisterSceneBuilder((int)SceneIndexes.Boot, () =>
            {
                new GameObject("UserCredentials").AddComponent<UserCredentials>();
                new GameObject("Bootstrapper").AddComponent<Bootstrapper>();
            });
            SceneManager.RegisterSceneBuilder((int)SceneIndexes.Game, GameHost.BuildGameScene);
            // Loading the boot scene index directly starts the boot without GameHost.Boot.
            SceneManager.LoadScene((int)SceneIndexes.Boot);
            AssertBootStops("InputManager instance is null after loading.");
        }

        [Fact]
        public void UserCredentials_KeepNameAndIdAcrossRuns()
        {
            Boot();
            UserCredentials.Username = "Ada";
            Guid first = UserCredentials.UserID;

            // Restart resets the engine loop and errors but leaves PlayerPrefs alone, as a second
            // run of the game would.
            Restart(); // next run, same PlayerPrefs
            Boot();
            Assert.Equal("Ada", UserCredentials.Username);
            Assert.NotEqual(first, UserCredentials.UserID); // randomizeOnStart is on by default
            Guid stored = UserCredentials.UserID;

            Restart();
            // The static id is cleared first, so the assertion below passes only if the new
            // component restores the stored value.
            UserCredentials.UserID = Guid.Empty;
            var go = new GameObject("UserCredentials");
            // In Unity, Awake does not run on a component added to an inactive object until the
            // object is activated, so randomizeOnStart can be switched off first.
            go.SetActive(false);
            GameHost.Set(go.AddComponent<UserCredentials>(), "randomizeOnStart", false);
            go.SetActive(true);
            Assert.Equal(stored, UserCredentials.UserID);
        }

        [Fact]
        public void DisablingNetworkShutdownHandler_ShutsDownTheListeningNetwork()
        {
            Boot();
            GameHost.Start(server: true);
            var planets = UnityEngine.Object.FindFirstObjectByType<PlanetManager>();
            Assert.True(NetworkManager.Singleton.IsListening && planets.IsSpawned);

            // Only the handler component is disabled; the network must stop listening and
            // PlanetManager must be despawned as a result.
            UnityEngine.Object.FindFirstObjectByType<NetworkShutdownHandler>().enabled = false;
            Assert.False(NetworkManager.Singleton.IsListening);
            Assert.False(planets.IsSpawned);
        }

        void AssertBootStops(string error)
        {
            // Waits up to 120 frames for a logged error containing the text, then 10 more frames,
            // so that a boot which went on would have time to raise the game scene.
            Assert.True(GameHost.StepUntil(() => Errors.Exists(e => e.Contains(error)), 120), "expected: " + error);
            Step(10);
            Assert.False(GameHost.GameSceneUp);
        }

        void Restart()
        {
            // The reset engine loop leaves the next scenario free to register its own scene
            // builders or boot again.
            EngineLoop.Reset();
            Errors.Clear();
        }
    }
}
