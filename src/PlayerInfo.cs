/*
 * Defines the per-player record that the server keeps in the synchronized connectedClients list,
 * and the PlayerManager getters over it. The info getters scan that list linearly, while the
 * object getters read playerLookup, the dictionary rebuilt from the list. They return null until a
 * client is listed and its player and planet references resolve.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using ZenleVia.Util.Networking;

namespace ZenleVia.PlanetFactory
{
	/// <summary>
	/// Stores the current known information for a player
	/// </summary>
	public struct PlayerInfo : INetworkSerializable, IEquatable<PlayerInfo>
	{
		public ulong ClientId;
		public NetworkGuid UserID;
		public FixedString64Bytes Username;
		public NetworkObjectReference PlayerObject;
		public NetworkObjectReference PlanetObject;

		/// <summary>
		/// Only the client id and the two object references are compared, so records that differ
		/// only in UserID or Username count as equal.
		/// </summary>
		public bool Equals(PlayerInfo other) =>
			ClientId == other.ClientId &&
			PlayerObject.Equals(other.PlayerObject) &&
			PlanetObject.Equals(other.PlanetObject);

		/// <summary>
		/// The same serializer both writes and reads, so field order here is the wire format and
		/// must stay identical on both ends.
		/// </summary>
		public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
		{
			serializer.SerializeValue(ref ClientId);
			serializer.SerializeValue(ref UserID);
			serializer.SerializeValue(ref Username);

			serializer.SerializeNetworkSerializable(ref PlayerObject);
			serializer.SerializeNetworkSerializable(ref PlanetObject);
		}

		/// <summary>
		/// A default record: ClientId 0, empty id and name, and unset object references.
		/// </summary>
		public static PlayerInfo INVALID = new();
	}

	public partial class PlayerManager
	{
		#region Public Getter Methods
		/// <summary>
		/// Returns the first entry with a matching id, or null when that client is not in the list.
		/// </summary>
		public PlayerInfo? GetPlayerInfo(ulong clientId)
		{
			foreach (PlayerInfo client in connectedClients)
			{
				if (client.ClientId == clientId)
				{
					return client;
				}
			}

			return null;
		}

		/// <summary>
		/// Copies into a new array, so callers cannot change the network list through the result.
		/// </summary>
		public PlayerInfo[] GetAllPlayerInfo()
		{
			PlayerInfo[] clientInfo = new PlayerInfo[connectedClients.Count];
			for (int i = 0; i < connectedClients.Count; i++)
			{
				clientInfo[i] = connectedClients[i];
			}
			return clientInfo;
		}

		public (NetworkPlayer player, NetworkPlanet planet)? GetPlayerObjects(ulong clientId)
			=> playerLookup.TryGetValue(clientId, out var pair) ? pair : null;

		public NetworkPlayer GetNetworkPlayer(ulong clientId)
		{
			return playerLookup.TryGetValue(clientId, out var p) ? p.player : null;
		}
		public NetworkPlanet GetPlayerPlanet(ulong clientId)
		{
			return playerLookup.TryGetValue(clientId, out var p) ? p.planet : null;
		}

		/// <summary>
		/// The comparison is ordinal and ignores case, so "Bob" matches "bob", and the first such
		/// entry in list order wins.
		/// </summary>
		public PlayerInfo? GetPlayerInfoByName(string playerName)
		{
			if (string.IsNullOrEmpty(playerName))
				return null;

			foreach (var client in connectedClients)
			{
				if (client.Username.ToString().Equals(playerName, StringComparison.OrdinalIgnoreCase))
				{
					return client;
				}
			}

			return null;
		}

		/// <summary>
		/// These resolve through the singleton's LocalClientId, so they return null until the local
		/// client's entry has been built into the lookup.
		/// </summary>
		public NetworkPlayer GetLocalPlayer() => GetNetworkPlayer(NetworkManager.Singleton.LocalClientId);
		public NetworkPlanet GetLocalPlayerPlanet() => GetPlayerPlanet(NetworkManager.Singleton.LocalClientId);
		public PlayerInfo? GetLocalPlayerInfo() => GetPlayerInfo(NetworkManager.Singleton.LocalClientId);

		#endregion
	}
}
