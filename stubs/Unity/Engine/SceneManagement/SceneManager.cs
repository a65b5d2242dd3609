// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): scenes are built in code by host-registered builders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static int? pending;

        // Stand-in API: the host registers the code that builds scene `index`.
        public static void RegisterSceneBuilder(int index, Action builder) => builders[index] = builder;

        // As in Unity the load happens at the end of the current frame (or at the start of the next Step). The builder
        // runs with Awake/OnEnable held back; they run after it, ordered by [DefaultExecutionOrder].
        public static void LoadScene(int sceneBuildIndex)
        {
            if (!builders.ContainsKey(sceneBuildIndex))
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings (no scene builder registered).");
                return;
            }
            pending = sceneBuildIndex;
        }

        internal static void ProcessPendingLoad()
        {
            if (pending == null) return;
            int index = pending.Value;
            pending = null;
            foreach (var go in EngineLoop.SceneObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) go.DestroyNow();
            // Like a scene load: the builder lays out objects and their fields first, then Awake/OnEnable run.
            EngineLoop.deferActivation = true;
            try { builders[index](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EngineLoop.deferActivation = false; }
            EngineLoop.ActivateLoadedScene();
        }

        internal static void Clear()
        {
            builders.Clear();
            pending = null;
        }
    }
}
