/*
 * Loads the item, tile content and recipe databases in parallel at startup, checks that they and
 * the input manager exist, and then switches to the configured start scene. If any check fails, it
 * logs an error and stays in the current scene.
 */
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZenleVia.UnityUtils.Input;
using System.Threading.Tasks;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// The very low execution order runs this script's event functions ahead of scripts with the
    /// default order.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class Bootstrapper : MonoBehaviour
    {
        public static DLogCategory LogBootstrapper = new("Bootstrapper", Color.green);
        /// <summary>
        /// Cast to a build index when loading, so each enum value must match the scene order in the
        /// build settings.
        /// </summary>
        [SerializeField] private SceneIndexes startSceneIndex = SceneIndexes.Game;

        private async void Start()
        {
            DLogger.LogDev("Starting database loading...", this, LogBootstrapper);

            Task itemTask = ItemDatabase.Load("ItemDatabase");
            Task structureTask = TileContentDatabase.Load("StructureDatabase");
            Task recipeTask = RecipeDatabase.Load("RecipeDatabase");

            // The three loads run concurrently, and this waits until all of them finish.
            await Task.WhenAll(itemTask, structureTask, recipeTask);

            DLogger.LogDev("All database tasks complete. Validating instances...", this, LogBootstrapper);

            if (ItemDatabase.Instance == null)
            {
                DLogger.LogDevError("ItemDatabase instance is null after loading.", this, LogBootstrapper);
                return;
            }

            if (TileContentDatabase.Instance == null)
            {
                DLogger.LogDevError("StructureDatabase instance is null after loading.", this, LogBootstrapper);
                return;
            }

            if (RecipeDatabase.Instance == null)
            {
                DLogger.LogDevError("RecipeDatabase instance is null after loading.", this, LogBootstrapper);
                return;
            }

            // InputManager is not loaded here, so this only confirms that its instance already
            // exists.
            if (InputManager.Instance == null)
            {
                DLogger.LogDevError("InputManager instance is null after loading.", this, LogBootstrapper);
                return;
            }

            DLogger.LogDev("All systems loaded successfully. Loading game scene.", this, LogBootstrapper);

            // Proceed with the rest of the game initialization after all database loads are complete
            SceneManager.LoadScene((int)startSceneIndex);
        }
    }
}
