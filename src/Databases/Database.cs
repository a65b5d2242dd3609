/*
 * Loads one Addressables asset per concrete database type and exposes it as a static singleton
 * with keyed lookup. Load starts LoadInternal once and gives the same task to concurrent callers.
 * LoadInternal stores the instance, then Initialize loads every referenced sub-database in
 * parallel and merges their unwrapped entries into the dictionary, using the key each subclass
 * extracts. OnDestroy releases the handle and clears the singleton, so Load can run again.
 */
using ZenleVia.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// The self-referencing TDatabase parameter gives each concrete database its own static handle,
    /// task and instance, because a generic class's statics are separate for each closed type.
    /// </summary>
    public abstract class Database<TDatabase, TKey, TValue, TWrapper> : ScriptableObject
        where TDatabase : Database<TDatabase, TKey, TValue, TWrapper>
        where TWrapper : DatabaseValueWrapper<TValue>
    {
        [SerializeField] private bool shouldLoad = true;
        protected Dictionary<TKey, TValue> lookup;

        private static AsyncOperationHandle<TDatabase> handle;
        private static Task<TDatabase> loadingTask;
        private static TDatabase _instance;

        public static TDatabase Instance
        {
            get
            {
                if (_instance == null)
                {
                    DLogger.LogDevError($"Instance of {typeof(TDatabase).Name} is not initialized. Call Load() first.");
                    return null;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Copies the values into a new list on every access.
        /// </summary>
        public IReadOnlyList<TValue> AllData => lookup.Values.ToList();

        public static Task Load(string addressableKey)
        {
            if (loadingTask != null) return loadingTask;
            if (_instance != null) return Task.FromResult(_instance);

            loadingTask = LoadInternal(addressableKey);
            return loadingTask;
        }

        private void OnDestroy()
        {
            if (handle.IsValid())
            {
                Addressables.Release(handle);
            }
            _instance = null;
        }

        private static async Task<TDatabase> LoadInternal(string addressableKey)
        {
            handle = Addressables.LoadAssetAsync<TDatabase>(addressableKey);
            TDatabase loadedInstance = await handle.Task;

            // loadingTask is cleared only once the load has ended, so a Load call during Initialize
            // shares this task and a failed load can be retried.
            if (loadedInstance == null)
            {
                loadingTask = null;
                DLogger.LogDevError($"{typeof(TDatabase).Name} could not be loaded. Check the address: {addressableKey}");
                Addressables.Release(handle);
                return null;
            }

            // When the asset's shouldLoad flag is off, nothing is kept: the handle is released,
            // Instance stays null and a later Load tries again.
            if (loadedInstance.shouldLoad)
            {
                _instance = loadedInstance;
                await loadedInstance.Initialize();
                loadingTask = null;
                return _instance;
            }

            loadingTask = null;
            Addressables.Release(handle);
            return null;
        }

        public TValue GetData(TKey key)
        {
            // Returns default both before Initialize and for a missing key, so a default TValue
            // cannot tell the two apart.
            if (lookup == null) return default;
            lookup.TryGetValue(key, out var value);
            return value;
        }

        protected abstract IEnumerable<AssetReference> SubDatabaseReferences { get; }

        protected abstract TKey GetKeyFromValue(TValue value);

        protected virtual async Task Initialize()
        {
            lookup ??= new Dictionary<TKey, TValue>();

            var loadTasks = new List<Task<SubDatabase<TValue, TWrapper>>>();
            foreach (var reference in SubDatabaseReferences)
            {
                loadTasks.Add(reference.LoadAssetAsync<SubDatabase<TValue, TWrapper>>().Task);
            }

            // All sub-database loads run at once; if any of them faults, this await rethrows and
            // no entries are merged.
            await Task.WhenAll(loadTasks);

            foreach (var task in loadTasks)
            {
                SubDatabase<TValue, TWrapper> loadedSubDb = task.Result;
                if (loadedSubDb == null) continue;

                foreach (var entry in loadedSubDb.Entries)
                {
                    TKey key = GetKeyFromValue(entry);
                    // On a duplicate key the first entry wins, in the order SubDatabaseReferences
                    // yields them and then in list order within each sub-database.
                    if (!lookup.ContainsKey(key))
                        lookup.Add(key, entry);
                    else
                        DLogger.LogDevWarning($"Duplicate key {key} found in {typeof(TDatabase).Name}. Entry skipped.");
                }
            }
        }
    }
}
