/*
 * Keeps an admin flag per user GUID. IsAdmin maps a network client ID to that player's user ID and
 * reads the flag, and SetAdmin writes it but throws unless running on the server.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class AdminManager : NetworkBehaviour
    {
        readonly Dictionary<Guid, bool> adminStatus = new();

        public bool IsAdmin(ulong clientID)
        {
            var playerInfo = PlayerManager.Instance.GetPlayerInfo(clientID);
            // Clients with no player info, and users whose flag was never set, both give false.
            if (playerInfo != null && adminStatus.TryGetValue(playerInfo.Value.UserID, out bool isAdmin))
            {
                return isAdmin;
            }

            return false;
        }

        public void SetAdmin(Guid userId, bool isAdmin)
        {
            if (!IsServer) { throw new InvalidOperationException("Only the server can set admin status."); }

            adminStatus[userId] = isAdmin;
        }

    }
}
