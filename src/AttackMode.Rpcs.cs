using ZenleVia.PlanetFactory.Databases;
using ZenleVia.Logging;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public partial class AttackMode
    {
        [Rpc(SendTo.Server)]
        private void SetWeaponServerRpc(ItemID weaponId, RpcParams rpcParams = default)
        {
            // Only the owning client may change this player's weapon.
            if (rpcParams.Receive.SenderClientId != OwnerClientId) return;

            // Only weapons are accepted, so the variable never holds another kind of item.
            if (!itemDatabase.TryGetItemByID(weaponId, out ItemData item) || item is not WeaponItemData) return;

            // Writing the variable raises OnWeaponChanged on the server and owner, which sets
            // currentWeapon.
            weaponID.Value = weaponId;
        }

        /// <summary>
        /// Reports the server's answer to a fire request to the attacking player.
        /// </summary>
        [Rpc(SendTo.Owner)]
        private void AttackResultClientRpc(AttackResult result)
        {
            if (result.IsSuccess)
                DLogger.Log($"Attack: {result.Message}", this);
            else
                DLogger.LogWarning($"Attack refused: {result.Message}", this);
        }
    }
}
