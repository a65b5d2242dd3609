/*
 * Tracks players on the server and mirrors them to clients. When a client connects, the server
 * spawns a player and a planet owned by it, adds a PlayerInfo to the synchronized connectedClients
 * list and drops the client's approval cache entry. On disconnect it despawns both objects and
 * removes the list entry. Every list change, on the server and on clients, rebuilds playerLookup
 * from the list, raises OnPlayerLookupRebuilt and fires any pending local-player-ready handlers.
 */
using ZenleVia.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	[RequireComponent(typeof(AdminManager))]
	public partial class PlayerManager : NetworkBehaviour
	{
		[SerializeField] private NetworkPlayer playerPrefab;

		public static PlayerManager Instance { get; private set; }

		private PlanetManager planetManager;

		private NetworkList<PlayerInfo> connectedClients = new();
		private Dictionary<ulong, (NetworkPlayer player, NetworkPlanet planet)> playerLookup = new();

		/// <summary>
		/// Wraps the live dictionary rather than copying it, so later rebuilds show through an
		/// instance held by a caller.
		/// </summary>
		public ReadOnlyDictionary<ulong, (NetworkPlayer player, NetworkPlanet planet)> PlayerLookup => new(playerLookup);
		public IReadOnlyList<ulong> ConnectedClientIDs => NetworkManager.ConnectedClientsIds;

		public event Action OnPlayerLookupRebuilt;

		public AdminManager AdminManager { get; private set; }

		private event Action<NetworkPlayer> _onLocalPlayerReady;
		public event Action<NetworkPlayer> OnLocalPlayerReady
		{
			// If the local player already resolves, the new handler runs immediately and is not
			// stored. Otherwise it is queued until BuildPlayerLookup finds the locally owned
			// player.
			add
			{
				NetworkPlayer localPlayer = GetLocalPlayer();
				if (localPlayer != null)
				{
					value.Invoke(localPlayer);
				}
				else
				{
					_onLocalPlayerReady += value;
				}
			}
			remove
			{
				_onLocalPlayerReady -= value;
			}
		}

		private void Awake()
		{
			if (Instance != null)
			{
				DLogger.LogError("Multiple PlayerManager instances detected! This is not supported.", LogCategory);
				// Removes only this component, not its GameObject.
				Destroy(this);
			}
			else
			{
				Instance = this;
				planetManager = FindFirstObjectByType<PlanetManager>();
				AdminManager = GetComponent<AdminManager>();

				// Subscribed in Awake, before spawning, so list changes synchronized during spawn
				// also trigger a rebuild.
				connectedClients.OnListChanged += HandleConnectedClientsUpdated;
			}
		}

		private void HandleConnectedClientsUpdated(NetworkListEvent<PlayerInfo> changeEvent)
		{
			BuildPlayerLookup();
		}

		/// <summary>
		/// Rebuilds the dictionary from scratch. Entries whose player or planet reference does not
		/// yet resolve to a spawned object are skipped, and the next list change rebuilds again.
		/// </summary>
		internal void BuildPlayerLookup()
		{
			playerLookup.Clear();

			foreach (var info in connectedClients)
			{
				if (info.PlayerObject.TryGet(out NetworkObject playerObj) &&
					info.PlanetObject.TryGet(out NetworkObject planetObj))
				{
					playerLookup[info.ClientId] = (
						playerObj.GetComponent<NetworkPlayer>(),
						planetObj.GetComponent<NetworkPlanet>()
					);
				}
			}

			OnPlayerLookupRebuilt?.Invoke();  // notify listeners

			// Check if local player now exists
			if (playerLookup.TryGetValue(NetworkManager.Singleton.LocalClientId, out var localPlayerData))
			{
				var localPlayer = localPlayerData.player;
				// The ownership check keeps the ready handlers for the local client's own player.
				if (localPlayer != null && localPlayer.IsOwner)
				{
					_onLocalPlayerReady?.Invoke(localPlayer);
					// Clearing the queue makes each queued handler run at most once.
					_onLocalPlayerReady = null;
				}
			}
		}

		#region Network Spawn
		public override void OnNetworkSpawn()
		{
			if (IsServer)
			{
				// The server starts from an empty list each time it spawns this manager.
				connectedClients.Clear();

				NetworkManager.OnClientConnectedCallback += OnClientConnected;
				NetworkManager.OnClientDisconnectCallback += OnClientDisconnect;
			}

			// Clients build from whatever list state arrived with the spawn.
			BuildPlayerLookup();
		}

		public override void OnNetworkDespawn()
		{
			if (IsServer)
			{
				NetworkManager.OnClientConnectedCallback -= OnClientConnected;
				NetworkManager.OnClientDisconnectCallback -= OnClientDisconnect;
			}

			playerLookup.Clear();
		}

		#endregion

		#region Client Connections
		protected static DLogCategory LogCategory = new("PlayerManager", Color.green);

		private void OnClientConnected(ulong clientId)
		{
			// A client with no cached approval data gets no player, planet or list entry.
			if (!ApprovedConnectionsCache.Approved.TryGetValue(clientId, out var info))
			{
				Debug.LogError("Client joined without approval data!");
				return;
			}

			var (player, planet) = CreatePlayer(clientId);
			// The player becomes the client's player object, while the planet is only given to the
			// client as owner.
			player.SpawnAsPlayerObject(clientId);
			planet.SpawnWithOwnership(clientId);
			DLogger.Log($"Spawned Player and Planet for playerID: {clientId}", LogCategory);

			var playerInfo = new PlayerInfo
			{
				ClientId = clientId,
				UserID = info.UserID,
				Username = info.Username,
				PlayerObject = player,
				PlanetObject = planet,
			};

			connectedClients.Add(playerInfo);

			DLogger.Log($"Added player data for playerID: {clientId}, Username: {info.Username}", LogCategory);

			// remove info from approval cache
			ApprovedConnectionsCache.Approved.Remove(clientId);
		}

		private void OnClientDisconnect(ulong clientID)
		{
			// The lookup entry is dropped here directly. Removing the list entry below then
			// triggers a full rebuild anyway.
			if (playerLookup.TryGetValue(clientID, out var entry))
			{
				planetManager.UnregisterPlanet(entry.planet);

				if (entry.player.IsSpawned) entry.player.NetworkObject.Despawn(true);
				if (entry.planet.IsSpawned) entry.planet.NetworkObject.Despawn(true);

				playerLookup.Remove(clientID);

				DLogger.Log("Removed tracked player and planet for playerID: " + clientID, LogCategory);
			}

			// Only the first entry with this id is removed.
			for (int i = 0; i < connectedClients.Count; i++)
			{
				if (connectedClients[i].ClientId == clientID)
				{
					connectedClients.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Creates the new player's planet and player object. Returns the network objects of both.
		/// </summary>
		private (NetworkObject player, NetworkObject planet) CreatePlayer(ulong clientID)
		{
			// Create new planet
			Quaternion rotation = Quaternion.Lerp(Quaternion.identity, Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0), UnityEngine.Random.value);
			var newPlanet = planetManager.CreatePlayerPlanet();

			// The planet and the player share one rotation: a random whole-degree yaw from 0 to
			// 359, scaled toward identity by a random fraction. For example, a yaw of 180 with a
			// fraction of 0.5 gives about 90 degrees.
			newPlanet.transform.rotation = rotation;
			newPlanet.gameObject.name = $"Planet (ID:{clientID})";

			// The player is instantiated at the planet's position; spawning happens in
			// OnClientConnected.
			var player = Instantiate(playerPrefab, newPlanet.transform.position, rotation);
			player.name = $"Player (ID:{clientID})";

			return (player.NetworkObject, newPlanet.NetworkObject);
		}
		#endregion
	}
}
