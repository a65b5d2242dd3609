/*
 * Keeps a per-planet registry of tile contents, with counts by exact runtime type and sets of
 * networked contents keyed by content ID. InitializeComponent binds the planet and empties all
 * three collections. RegisterContent and UnregisterContent then keep the collections in step,
 * using allContents as the gate, so duplicate adds and unknown removes change nothing. The
 * type-filtered queries scan allContents or one tile's Contents rather than the indexes. A console
 * command shows every tile's contents on the local player's planet in a popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.Util.UniTerminal;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PlanetContentManager : IPlanetComponent
    {
        NetworkPlanet planet;

        // General registry
        readonly HashSet<ITileContent> allContents = new();

        // Fast lookups by type
        readonly Dictionary<Type, int> typeCounts = new();

        // Specialized lookups
        readonly Dictionary<TileContentID, HashSet<INetworkedTileContent>> byContentID = new();

        /// <summary>Read-only view of all tile contents</summary>
        public IReadOnlyCollection<ITileContent> AllContents => allContents;


        /// <summary>Returns how many contents of type T exist.</summary>
        public int GetContentCount<T>() where T : ITileContent
        {
            // Counts are keyed by exact runtime type, so asking for a base class or interface
            // returns 0 unless that exact type was registered; GetContentsOfType matches subtypes
            // too.
            return typeCounts.TryGetValue(typeof(T), out var count) ? count : 0;
        }

        /// <summary>Returns all networked contents of a specific ID.</summary>
        public IEnumerable<INetworkedTileContent> GetContentById(TileContentID id)
        {
            if (byContentID.TryGetValue(id, out var set)) return set;
            // A missing ID yields an empty sequence, not null.
            return Array.Empty<INetworkedTileContent>();
        }

        /// <summary>Enumerate all contents of a given type.</summary>
        public IEnumerable<T> GetContentsOfType<T>() where T : ITileContent
        {
            foreach (var content in allContents)
                if (content is T t) yield return t;
        }

        /// <summary>Enumerate contents of a given type within a tile.</summary>
        public IEnumerable<T> GetContentsOfType<T>(int tileId) where T : ITileContent
        {
            // Reads the tile's own Contents, not allContents, so this needs InitializeComponent to
            // have set planet; a null tile yields nothing.
            HexTile tile = planet.HexSphere.GetTile(tileId);
            if (tile == null) yield break;

            foreach (var content in tile.Contents)
                if (content is T t) yield return t;
        }

          

        public void InitializeComponent(NetworkPlanet planet)
        {
            this.planet = planet;

            allContents.Clear();
            typeCounts.Clear();
            byContentID.Clear();
        }

        public void RegisterContent(ITileContent content)
        {
            if (!allContents.Add(content)) return; // already registered

            var type = content.GetType();
            typeCounts[type] = typeCounts.TryGetValue(type, out var c) ? c + 1 : 1;

            if (content is INetworkedTileContent networked)
            {
                // The set is created on first use of an ID. UnregisterContent looks the set up by
                // the ID it reads then, so a content's ID must not change while it is registered.
                if (!byContentID.TryGetValue(networked.ID, out var set))
                    byContentID[networked.ID] = set = new HashSet<INetworkedTileContent>();
                set.Add(networked);
            }
        }

        public void UnregisterContent(ITileContent content)
        {
            if (!allContents.Remove(content)) return; // wasn't registered

            var type = content.GetType();
            if (typeCounts.TryGetValue(type, out var count))
            {
                count--;
                // The key is dropped at zero, so GetContentCount falls back to 0 and typeCounts
                // holds only types that still have contents.
                if (count <= 0) typeCounts.Remove(type);
                else typeCounts[type] = count;
            }

            if (content is INetworkedTileContent networked &&
                byContentID.TryGetValue(networked.ID, out var set))
            {
                set.Remove(networked);
                // Empty sets are removed so GetContentById returns the empty array for that ID
                // again.
                if (set.Count == 0) byContentID.Remove(networked.ID);
            }
        }


        [ConsoleCommand("ListTileContents", "Lists all tile contents on the planet.")]
        static void PopupTileContentsCommand()
        {
            var planet = PlayerManager.Instance.GetLocalPlayerPlanet();
            if (planet == null) return;

            var sb = new StringBuilder();

            // Tiles print in ascending ID order, and a tile whose Contents is null prints as
            // empty.
            foreach (var tile in planet.HexSphere.Tiles.OrderBy(t => t.Data.ID))
            {
                int tileId = tile.Data.ID;
                IEnumerable<ITileContent> contents = tile.Contents ?? Enumerable.Empty<ITileContent>();

                sb.AppendLine($"Tile {tileId}:");

                bool any = false;
                foreach (var content in contents)
                {
                    any = true;

                    string id = "not networked";
                    string name = "not networked";
                    string typeName = content.GetType().Name;

                    if (content is INetworkedTileContent networked)
                    {
                        id = networked.ID.ToString();
                        // The name falls back to "unknown" when the database has no entry for the
                        // ID.
                        name = TileContentDatabase.Instance.GetData(networked.ID)?.DisplayName ?? "unknown";
                    }

                    sb.AppendLine($"  - {typeName} (ID: {id}, Name: {name})");
                }

                if (!any)
                    sb.AppendLine("  (empty)");

                sb.AppendLine("--------------------------");
            }

            PopupHelper.ShowPopup("Tile Contents", sb.ToString());
        }
    }
}
