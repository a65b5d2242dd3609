using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public partial class WeaponManager
    {
        /// <summary>
        /// Sent to everyone, the server included. Each peer builds the same arc from the arguments
        /// and flies its own projectile visual along it by server time.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void RunVisualClientRpc(AttackArguments args, float travelTime, int subdivisions, float arcHeight, float serverStartTime)
        {
            if (ItemDatabase.Instance.GetItemByID(args.WeaponItemID) is not WeaponItemData weaponData || weaponData.ProjectilePrefab == null)
                return;

            NetworkPlanet sourcePlanet = PlayerManager.Instance.GetPlayerPlanet(args.SourcePlayerId);
            NetworkPlanet targetPlanet = PlayerManager.Instance.GetPlayerPlanet(args.TargetPlayerId);
            if (sourcePlanet == null || targetPlanet == null) return;
            if (!sourcePlanet.HexSphere.TryGetTile(args.SourceTileId, out var sourceTile) || !targetPlanet.HexSphere.TryGetTile(args.TargetTileId, out var targetTile))
                return;

            ProjectilePath path = new ProjectilePath(sourcePlanet, sourceTile, targetPlanet, targetTile)
                .WithSubdivisions(subdivisions)
                .WithArcHeight(arcHeight);

            // ClientDestroyVisual reads the weapon from ongoingAttacks, so clients keep their own
            // record; on the server the flight coroutine writes its record right after this call.
            if (!ongoingAttacks.ContainsKey(args.AttackId))
                ongoingAttacks[args.AttackId] = new OngoingAttack { args = args, weaponData = weaponData };

            GameObject visual = Instantiate(weaponData.ProjectilePrefab, path.SamplePoint(0f), Quaternion.identity);
            attackVisuals[args.AttackId] = visual;
            StartCoroutine(ClientRunVisualCoroutine(args, weaponData, visual, path, travelTime, serverStartTime));
        }

        [Rpc(SendTo.Everyone)]
        private void OnAttackHitClientRpc(AttackArguments args)
        {
            var weaponData = ItemDatabase.Instance.GetItemByID(args.WeaponItemID) as WeaponItemData;
            ClientDestroyVisual(args.AttackId);
            OnAttackHit?.Invoke(args, weaponData);
        }

        [Rpc(SendTo.Everyone)]
        private void OnAttackCancelledClientRpc(AttackArguments args)
        {
            // Marks the local record so ClientDestroyVisual plays the cancel sound, not the hit.
            if (ongoingAttacks.TryGetValue(args.AttackId, out OngoingAttack attack))
                attack.isCancelled = true;

            var weaponData = ItemDatabase.Instance.GetItemByID(args.WeaponItemID) as WeaponItemData;
            ClientDestroyVisual(args.AttackId);
            OnAttackCancelled?.Invoke(args, weaponData);
        }
    }
}
