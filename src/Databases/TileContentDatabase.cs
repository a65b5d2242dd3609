/*
 * Loads TileContentData from sub-databases through the shared Database base and adds
 * case-insensitive name lookups beside the ID-keyed lookup. After awaiting base.Initialize,
 * Initialize rebuilds the name-to-ID and ID-to-name maps from lookup. TryGetStructureByString
 * resolves a name to an ID and then to data. RegisterStructureData adds runtime entries to all
 * three maps.
 */
using ZenleVia.Logging;
using System;
using System.Collections.Generic;
using ZenleVia.PlanetFactory.Databases;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new StructureDatabase", menuName = "PlanetFactory/Databases/Structures/StructureDatabase")]
    public class TileContentDatabase : Database<TileContentDatabase, TileContentID, TileContentData, TileContentDefinition>
    {
        protected override IEnumerable<UnityEngine.AddressableAssets.AssetReference> SubDatabaseReferences =>
            subDatabases;

        [SerializeField]
        private List<UnityEngine.AddressableAssets.AssetReferenceT<TileContentSubdatabase>> subDatabases;

        private Dictionary<string, TileContentID> stringToId = new(StringComparer.OrdinalIgnoreCase);
        private Dictionary<TileContentID, string> idToString = new();

        protected override TileContentID GetKeyFromValue(TileContentData value)
        {
            // A null value maps to ID 0, the ID that registration refuses.
            return value?.ID ?? 0;
        }

        protected override async System.Threading.Tasks.Task Initialize()
        {
            await base.Initialize();

            // Build fast lookup maps
            stringToId = new Dictionary<string, TileContentID>(StringComparer.OrdinalIgnoreCase);
            idToString = new Dictionary<TileContentID, string>();

            foreach (var structure in lookup.Values)
            {
                if (structure == null) continue;
                // Null entries are skipped, and a later entry whose name differs only in case
                // replaces an earlier one in stringToId.
                stringToId[structure.InternalName] = structure.ID;
                idToString[structure.ID] = structure.InternalName;
            }

            DLogger.LogDev($"Initialized TileContentDatabase with {lookup.Count} entries.");
        }

        public TileContentData GetStructureByID(TileContentID id) => GetData(id);

        public bool TryGetStructureByString(string internalName, out TileContentData data)
        {
            data = null;
            // Returns false, with data null, while either map is unset.
            if (stringToId == null || lookup == null)
                return false;
            if (stringToId.TryGetValue(internalName, out TileContentID id))
            {
                return lookup.TryGetValue(id, out data);
            }
            return false;
        }

        public string GetNameById(TileContentID id)
        {
            if (idToString != null && idToString.TryGetValue(id, out var name))
                return name;
            // Placeholder for unmapped IDs, so an ID numbered 4 gives 'UnknownStruct(4)'.
            return $"UnknownStruct({id.ID})";
        }

        public void RegisterStructureData(TileContentData data)
        {
            if (data == null || data.ID == 0)
            {
                DLogger.LogDevError("Attempted to register invalid StructureData.");
                return;
            }
            // An ID already present keeps its first data, and the new data is dropped with a
            // warning.
            if (lookup.ContainsKey(data.ID))
            {
                DLogger.LogDevWarning($"Structure with ID {data.ID} is already registered.");
                return;
            }
            lookup[data.ID] = data;
            stringToId[data.InternalName] = data.ID;
            idToString[data.ID] = data.InternalName;
        }
    }
}
