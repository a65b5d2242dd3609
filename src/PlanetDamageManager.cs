/*
 * Keeps the health and destroyed state of every tile on a planet's hex sphere in a NetworkList
 * that the server writes and all peers receive. InitializeComponent has to run first, because
 * GenerateComponent calls Setup, which reads the hex sphere. The server fills the list, lowers
 * health in ApplyDamageToTile and destroys tiles through DestroyTileInternal, which also despawns
 * the tile's networked contents. Each write to an entry raises the list's change event;
 * OnTileInfoChanged then raises the damage and destroyed events, marks the tile destroyed, lowers
 * the remaining count and refreshes the visuals. A console command can destroy a tile on a named
 * player's planet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.Util.UniTerminal;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(HexSphere.HexSphere))]
    public class PlanetDamageManager : NetworkBehaviour, IPlanetComponent
    {
        public delegate void TileDamageEventDelegate(int tileId, NetworkPlanet planet, int oldHealth, int newHealth);
        public event TileDamageEventDelegate OnTileDamaged;
        public event System.Action<int, NetworkPlanet> OnTileDestroyed;

        /// <summary>
        /// Maps a tile ID to its index in tileInfo. It is filled only in the server's Setup, so
        /// FindTileIndex gives -1 everywhere else.
        /// </summary>
        private readonly Dictionary<int, int> tileIndexLookup = new();
        private readonly NetworkList<TileStatusInfo> tileInfo = new();
        NetworkPlanet planet;
        HexSphere.HexSphere hexSphere;

        /// <summary>
        /// Stays -1 until Setup has counted the tiles that are not destroyed.
        /// </summary>
        private int remainingTiles = -1;

        public int RemainingTiles => remainingTiles;
        public int TotalTiles => tileInfo.Count;
        /// <summary>
        /// For example, 80 remaining tiles out of 100 gives 0.8; an empty list reports 1.
        /// </summary>
        public float RemainingTileFraction => tileInfo.Count > 0 ? (float)remainingTiles / tileInfo.Count : 1f;

        #region Setup

        public void InitializeComponent(NetworkPlanet planet)
        {
            this.planet = planet;
            hexSphere = planet.HexSphere;
        }

        public void GenerateComponent(System.Random rng, bool isServer)
        {
            // Clients run Setup too: it fills the list only on the server, and every peer copies
            // the destroyed flags, counts the remaining tiles and hooks the change event.
            Setup();
        }

        private void Setup()
        {
            if (IsServer)
            {
                tileInfo.Clear();
                // Entry i mirrors TilesLookup[i], so the lookup maps each tile ID to its position
                // in the list.
                for (int i = 0; i < hexSphere.TilesLookup.Count; i++)
                {
                    var tile = hexSphere.TilesLookup[i];
                    int defaultHealth = tile.Data.Biome.TileDefaultHealth;
                    bool isDamageable = tile.Data.Biome.IsDamageable;

                    var newTileStatus = new TileStatusInfo
                    {
                        TileId = tile.Data.ID,
                        PreviousHealth = defaultHealth,
                        CurrentHealth = defaultHealth,
                        DefaultHealth = defaultHealth,
                        IsDestroyed = false,
                        IsDamageable = isDamageable
                    };
                    tileInfo.Add(newTileStatus);
                    tileIndexLookup[tile.Data.ID] = i;
                }
            }

            // Copies the replicated destroyed flags onto the tiles, which matters on a client that
            // receives a list with tiles already destroyed. Only tiles whose flag differs are
            // refreshed.
            foreach(var info in tileInfo)
            {
                var tile = hexSphere.Tiles.FirstOrDefault(t => t.Data.ID == info.TileId);

                if (tile == null) { continue; }

                bool destroyed = info.IsDestroyed;
                if (tile.IsDestroyed != destroyed)
                {
                    tile.IsDestroyed = destroyed;
                    hexSphere.RefreshTileVisuals(tile);
                }
            }

            int counter = 0;
            foreach(var tileStatus in tileInfo)
            {
                if (!tileStatus.IsDestroyed) { counter++; }
            }
            remainingTiles = counter;

            // Hook the change notification so we're notified when tileInfo is updated
            tileInfo.OnListChanged += OnTileInfoChanged;
        }

        public override void OnNetworkDespawn()
        {
            tileInfo.OnListChanged -= OnTileInfoChanged;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Resolves the player name to a planet and then to this component, stopping with a message
        /// at the first miss. An omitted ID (-1) or one outside the tile count is replaced by a
        /// random valid index; with 100 tiles, 150 becomes a value from 0 to 99.
        /// </summary>
        [ConsoleCommand("destroy_tile", "Destroys a specific tile on a player's planet. Usage: destroy_tile <playerName> <tileId>", AutoCompleteProvider = nameof(AutoComplete_DestroyTileCommand))]
        private static void DestroyTileCommand(CommandResponseDelegate response, string playerName, int tileId = -1)
        {
            var player = PlayerManager.Instance.GetPlayerInfoByName(playerName);
            if (player == null)
            {
                response($"Player '{playerName}' not found.", true);
                return;
            }
            var planet = PlayerManager.Instance.GetPlayerPlanet(player.Value.ClientId);
            if (planet == null)
            {
                response?.Invoke($"Player '{playerName}' does not have a planet.", true);
                return;
            }
            var damageManager = planet.GetComponent<PlanetDamageManager>();
            if (damageManager == null)
            {
                response?.Invoke($"PlanetDamageController not found on player '{playerName}' planet.", true);
                return;
            }

            if(tileId < 0 || tileId > (damageManager.hexSphere.TilesLookup.Count - 1))
            {
                tileId = UnityEngine.Random.Range(0, damageManager.hexSphere.TilesLookup.Count);
            }
            damageManager.DestroyTile(tileId);
            response?.Invoke($"Tile {tileId} destroyed on player '{playerName}' planet.", true);
        }

        private static IEnumerable<string> AutoComplete_DestroyTileCommand(int argIndex)
        {
            // Only the first argument, the player name, is completed, using every player's
            // username.
            if (argIndex == 0)
                return PlayerManager.Instance.GetAllPlayerInfo().Select(p => p.Username.ToString());
            return System.Array.Empty<string>();
        }

        #endregion

        #region Damage

        /// <summary>
        /// Called when any modifications occur on tileInfo. Raises the damage event when a tile's health changed,
        /// and syncs the tile's destroyed state, raising the destroyed event and refreshing visuals when it differs.
        /// </summary>
        /// <param name="change">The change event containing the updated value.</param>
        private void OnTileInfoChanged(NetworkListEvent<TileStatusInfo> change)
        {
            var updatedTile = change.Value;

            // A killing hit first writes health 0 while the tile is still alive, so 10 health hit
            // for 15 raises a damage event from 10 to 0. The destroy write that follows keeps both
            // health values at 0 and sets IsDestroyed, so it raises only the destroyed event.
            if (updatedTile.PreviousHealth != updatedTile.CurrentHealth && !updatedTile.IsDestroyed)
            {
                OnTileDamaged?.Invoke(updatedTile.TileId, planet, updatedTile.PreviousHealth, updatedTile.CurrentHealth);
            }

            var tile = hexSphere.GetTile(updatedTile.TileId);
            // Only a change of the destroyed flag counts here, so writes that keep the flag leave
            // remainingTiles unchanged.
            if (tile != null && updatedTile.IsDestroyed != tile.IsDestroyed)
            {
                tile.IsDestroyed = updatedTile.IsDestroyed;
                OnTileDestroyed?.Invoke(updatedTile.TileId, planet);
                remainingTiles--;
                hexSphere.RefreshTileVisuals(tile);
            }

            return;
        }

        /// <summary>
        /// Server-side method to destroy a tile instantly.
        /// This method marks the tile as destroyed (and zero health), updates visuals, and replicates the change.
        /// </summary>
        /// <param name="tileId">The identifier of the tile to destroy.</param>
        public void DestroyTile(int tileId)
        {
            // Ensure this runs on the server.
            if (!IsServer)
            {
                // Clients only log and return, because the list is written by the server.
                DLogger.LogWarning($"DestroyTile called on client for tileId {tileId}. This should only be called on the server.");
                return;
            }

            if (!hexSphere.TryGetTile(tileId, out var tile)) return;
            if (tile.IsDestroyed) return; // Already destroyed.
            DestroyTileInternal(tileId);
        }

        public void ApplyDamageToTile(AttackArguments args)
        {
            if (!IsServer)
            {
                DLogger.LogDevWarning($"ApplyDamageToTile called on client for tileId {args.TargetTileId}. This should only be called on the server.");
                return;
            }

            // Uses the server-only lookup; an unknown ID logs a warning and returns.
            var tileIndex = FindTileIndex(args.TargetTileId);

            if (tileIndex == -1)
            {
                DLogger.LogWarning($"Tile ID {args.TargetTileId} not found in tile index lookup. Cannot apply damage.");
                return;
            }

            var tileStatus = tileInfo[tileIndex];
            // Undamageable and already destroyed tiles ignore damage.
            if (!tileStatus.IsDamageable || tileStatus.IsDestroyed) { return; }

            #region Calculate Damage

            // Clamped at zero, so 30 health hit for 45 becomes 0, not -15.
            int newHealth = Mathf.Max(0, tileStatus.CurrentHealth - args.DamageAmount);
            tileStatus.PreviousHealth = tileStatus.CurrentHealth;
            tileStatus.CurrentHealth = newHealth;
            // The indexer returns a copy of the struct, so the changed copy has to be written back
            // for it to replicate.
            tileInfo[tileIndex] = tileStatus; // Update the tile status in the network list

            #endregion

            #region Apply Damage

            // A tile left with health above zero survives the hit.
            if (newHealth > 0) { return; }

            DestroyTileInternal(args.TargetTileId);

            #endregion
        }

        private void DestroyTileInternal(int tileId)
        {
            if (!hexSphere.TryGetTile(tileId, out var tile)) return;
            if (tile.IsDestroyed) return; // Already destroyed.

            // Iterates over a snapshot, because RemoveContent changes Contents during the loop.
            foreach (var content in tile.Contents.ToArray())
            {
                if (content is NetworkBehaviour networkContent)
                {
                    if (IsServer)
                    {
                        if (networkContent.NetworkObject != null && networkContent.NetworkObject.IsSpawned)
                        {
                            DLogger.LogWarning($"Despawning {networkContent.name} on tile {tileId} for client {NetworkManager.Singleton.LocalClientId}");
                            // Despawn(true) removes the object on clients and destroys it on the
                            // server.
                            networkContent.NetworkObject.Despawn(true);
                        }
                    }
                }
                tile.RemoveContent(content);
            }

            // Update the corresponding TileStatusInfo.
            int index = FindTileIndex(tileId);
            if (index == -1) return;

            var info = tileInfo[index];
            if (info.IsDestroyed) return; // Already destroyed.

            info.PreviousHealth = info.CurrentHealth;
            info.CurrentHealth = 0;
            info.IsDestroyed = true;
            // The entry is written before tile.IsDestroyed is set below. If the list raises
            // OnTileInfoChanged at this point, the handler still sees the flags differ, so it
            // raises the destroyed event and lowers the count.
            tileInfo[index] = info;

            tile.IsDestroyed = true;
            hexSphere.RefreshTileVisuals(tile);
        }

        private int FindTileIndex(int tileId) =>
            tileIndexLookup != null && tileIndexLookup.TryGetValue(tileId, out int index) ? index : -1;

        #endregion
    }

}
