/*
 * Runs server-side missile attacks between player planets and defines the network-serializable
 * data they use. RequestAttack checks the weapon and both players, and unless validation is
 * bypassed it also checks the target planet and looks for a silo holding that weapon. It then
 * spends one rocket and assigns an attack id. InitiateAttackOnTile starts ProcessAttackCoroutine,
 * which simulates the flight along a ProjectilePath, watches a per-attack cancel flag in
 * ongoingAttacks, and on arrival spreads damage with falloff over neighbouring tiles. Clients
 * animate a visual against the shared server start time and remove it in ClientDestroyVisual,
 * while console commands toggle the bypass flag and fire test attacks through the same request
 * path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.Util.UniTerminal;
using ZenleVia.UnityUtils.Runtime;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Outcome of an attack request or flight, made of a success flag and a message; the static
    /// instances are the predefined outcomes used by WeaponManager.
    /// </summary>
    public struct AttackResult : INetworkSerializable
    {
        public static readonly AttackResult Success = new AttackResult(true, "Attack launched successfully.");
        public static readonly AttackResult Failure = new AttackResult(false, "Attack failed due to an unknown error.");
        public static readonly AttackResult Unknown = new AttackResult(false, "Attack result is unknown.");
        public static readonly AttackResult InvalidWeapon = new AttackResult(false, "The specified weapon is invalid.");
        public static readonly AttackResult InvalidTargetPlayer = new AttackResult(false, "The target player is invalid.");
        public static readonly AttackResult InvalidTile = new AttackResult(false, "The target tile is invalid.");
        public static readonly AttackResult NoRockets = new AttackResult(false, "No rockets available in the silo.");
        public static readonly AttackResult CannotAttackOwnPlanet = new AttackResult(false, "Cannot attack your own planet.");
        public static readonly AttackResult Canceled = new AttackResult(false, "Attack was cancelled.");
        public static readonly AttackResult Hit = new AttackResult(true, "Attack hit the target!");

        public readonly bool IsSuccess => _isSuccess;
        public readonly string Message => _message.ToString();

        private bool _isSuccess;
        private string _message;

        public AttackResult(bool isSuccess, string message)
        {
            _isSuccess = isSuccess;
            _message = message;
        }

        /// <summary>
        /// Writes or reads the flag and then the message, in that order; the message travels as a
        /// FixedString128Bytes, so it is bounded by that type's 128-byte capacity and becomes a
        /// managed string again on read.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref _isSuccess);
            if (serializer.IsReader)
            {
                var messageTemp = new FixedString128Bytes();
                serializer.SerializeValue(ref messageTemp);
                _message = messageTemp.ToString();
            }
            else
            {
                var messageTemp = new FixedString128Bytes(_message);
                serializer.SerializeValue(ref messageTemp);
            }
        }

        public override readonly string ToString()
        {
            return Message;
        }

        #region Struct Boiler Plate

        /// <summary>
        /// Equality compares the flag and the message text, so a deserialized copy still equals the
        /// matching static instance, e.g. a received Hit compares equal to AttackResult.Hit.
        /// </summary>
        public static bool operator ==(AttackResult a, AttackResult b) => a.IsSuccess == b.IsSuccess && a.Message == b.Message;
        public static bool operator !=(AttackResult a, AttackResult b) => !(a == b);

        public override readonly bool Equals(object obj) => obj is AttackResult other && this == other;
        public override readonly int GetHashCode() => System.HashCode.Combine(IsSuccess, Message);

        #endregion
    }

    public partial class WeaponManager : NetworkBehaviour
    {
        public static readonly DLogCategory LogCategory = new DLogCategory("WeaponManager", Color.cyan);

        /// <summary>
        /// Set by the first Awake; any later instance removes itself, so this keeps pointing at the
        /// earliest one.
        /// </summary>
        public static WeaponManager Instance { get; private set; }

        public delegate void AttackDelegate(AttackArguments args, WeaponItemData weaponData);
        public static event AttackDelegate OnAttackStarted;
        public static event AttackDelegate OnAttackHit;
        public static event AttackDelegate OnAttackCancelled;

        /// <summary>
        /// Per-attack record held by reference: setting isCancelled on the stored object is seen by
        /// the flight coroutine on its next frame.
        /// </summary>
        public class OngoingAttack
        {
            public bool isCancelled;
            public AttackArguments args;
            public WeaponItemData weaponData;
        }

        /// <summary>
        /// Keyed by attack id; an entry exists from the start of a server flight until its
        /// coroutine ends, and ClientDestroyVisual also removes it.
        /// </summary>
        private readonly Dictionary<ulong, OngoingAttack> ongoingAttacks = new Dictionary<ulong, OngoingAttack>();
        private readonly Dictionary<ulong, GameObject> attackVisuals = new Dictionary<ulong, GameObject>();

        /// <summary>
        /// Starts at 1 and is post-incremented for each accepted request, so the first attack gets
        /// id 1 and the next gets id 2.
        /// </summary>
        private ulong nextAttackId = 1;

        #region MonoBehaviour
        private void Awake()
        {
            // Destroy(this) removes only this component, leaving the GameObject and the existing
            // Instance untouched.
            if (Instance != null)
            {
                Debug.LogError("Multiple instances of WeaponManager detected! This should never happen.");
                Destroy(this);
                return;
            }

            Instance = this;
        }
        #endregion

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned before anything changes; a
        /// rocket is removed only after every check passes, so a rejected request never spends
        /// ammunition. With bypassValidation set, the own-planet check and the silo search are
        /// skipped and tile 0 of the sender's planet is the launch point. attackUpdate is handed to
        /// the flight coroutine, which later calls it with Canceled or Hit.
        /// </summary>
        public AttackResult RequestAttack(ulong senderPlayerId, ItemID weaponId, NetworkPlanet targetPlanet, int targetTileId, System.Action<AttackResult> attackUpdate = null)
        {
            // Callers that are neither server nor owner are rejected, reported as InvalidWeapon
            // rather than a dedicated result.
            if (!IsServer && !IsOwner)
            {
                return AttackResult.InvalidWeapon;
            }

            var weaponData = ItemDatabase.Instance.GetItemByID(weaponId) as WeaponItemData;
            if (weaponData == null)
            {
                return AttackResult.InvalidWeapon;
            }

            var sourcePlayerObjs = PlayerManager.Instance.GetPlayerObjects(senderPlayerId);
            if (!sourcePlayerObjs.HasValue)
            {
                return AttackResult.InvalidWeapon; // Should not happen, but just in case.
            }

            // The target player is taken from the planet's network owner, so a planet whose owner
            // has no player objects yields InvalidTargetPlayer.
            var targetPlayerObjs = PlayerManager.Instance.GetPlayerObjects(targetPlanet.OwnerClientId);

            if (!targetPlayerObjs.HasValue)
            {
                return AttackResult.InvalidTargetPlayer;
            }

            // Verify that the target planet is not the sender's own planet (can't attack yourself... yet that is...)
            if (!bypassValidation && targetPlanet == PlayerManager.Instance.GetPlayerPlanet(senderPlayerId))
            {
                return AttackResult.CannotAttackOwnPlanet;
            }

            RocketSilo rocketSilo = null;
            HexTile sourceTile = null;
            // ResolveSourceTile also outputs the chosen silo, which the rocket check and removal
            // below depend on.
            if (!bypassValidation)
            {
                sourceTile = ResolveSourceTile(weaponId, sourcePlayerObjs.Value.planet, targetPlanet, out rocketSilo);
            }
            else
            {
                sourceTile = sourcePlayerObjs.Value.planet.HexSphere.GetTile(0);
            }

            if (sourceTile == null)
            {
                // A null tile means no silo with rockets in normal mode, but a missing tile 0 when
                // validation is bypassed.
                return bypassValidation ? AttackResult.InvalidTile : AttackResult.NoRockets;
            }
            
            var sourceTileId = sourceTile.Data.ID;

            // Repeats the stock lookup on the silo chosen by ResolveSourceTile before any rocket
            // is taken from it.
            if (!bypassValidation)
            {
                // Verify that the source planet has the specified weapon (i.e., rockets in a rocket silo).
                if (rocketSilo == null || !rocketSilo.TryGetRockets(weaponId, out var rockets))
                {
                    return AttackResult.NoRockets;
                }
            }

            if (!bypassValidation)
            {
                // Exactly one rocket of this weapon is spent per launch, before the attack id is
                // taken.
                rocketSilo.RemoveRockets(weaponId, 1);
            }

            var attackId = nextAttackId++;

            // From this point on, we can initiate the attack on the target tile.
            InitiateAttackOnTile(sourcePlayerObjs.Value.player.OwnerClientId, weaponData.ItemID, targetPlanet, targetTileId, sourceTileId, attackId, attackUpdate);

            // Success means the request passed its checks; how the flight ends reaches the caller
            // only through attackUpdate.
            return AttackResult.Success;
        }

        /// <summary>
        /// Builds the AttackArguments for the flight, resolves weapon and players again through
        /// ValidateAttack, then starts the flight coroutine and raises OnAttackStarted; on a client
        /// or after failed validation nothing starts and no event fires.
        /// </summary>
        private void InitiateAttackOnTile(ulong senderPlayerId, ItemID weaponId, NetworkPlanet targetPlanet, int targetTileId, int sourceTileId, ulong attackId, System.Action<AttackResult> attackUpdate)
        {
            if (!IsServer)
            {
                // Only process attack requests on the server.
                return;
            }
            
            var targetPlayerId = targetPlanet.OwnerClientId;

            AttackArguments args = new AttackArguments
            {
                AttackId = attackId,
                WeaponItemID = weaponId,
                SourcePlayerId = senderPlayerId,
                SourceTileId = sourceTileId,
                TargetPlayerId = targetPlayerId,
                TargetTileId = targetTileId,
            };

            // Initial validation
            if (!ValidateAttack(args, out var weaponData, out var sourcePlayerObjs, out var targetPlayerObjs))
            {
                return;
            }

            // StartCoroutine runs the iterator up to its first yield at once, so by the time
            // OnAttackStarted handlers run, the visual RPC has been sent and the attack is
            // registered in ongoingAttacks, unless the flight already ended.
            StartCoroutine(ProcessAttackCoroutine(args, weaponData, sourcePlayerObjs, targetPlayerObjs, attackUpdate));
            OnAttackStarted?.Invoke(args, weaponData);
        }

        /// <summary>
        /// Paths of flights in progress, drawn by OnDrawGizmos; each is added when its flight
        /// starts and removed in that flight's finally block.
        /// </summary>
        private readonly List<ProjectilePath> projectilePathsDebug = new List<ProjectilePath>();
        
        /// <summary>
        /// Among the planet's rocket silos with a non-empty stock of this weapon, picks the one
        /// whose forward direction points most toward the target planet, judged by the dot product
        /// with the unit direction between planet centres (1 means facing it, -1 facing away). Ties
        /// keep the earlier silo because the comparison is strict; with no suitable silo both the
        /// tile and the silo come back null.
        /// </summary>
        private HexTile ResolveSourceTile(ItemID weaponItemId, NetworkPlanet sourcePlanet, NetworkPlanet targetPlanet, out RocketSilo rocketSilo)
        {
            rocketSilo = null;
            HexTile sourceTile = null;
            // Get the tile of the source planet content that has the specified weapon item.
            var contents = sourcePlanet.ContentManager.GetContentsOfType<RocketSilo>();

            var targetDir = (targetPlanet.transform.position - sourcePlanet.transform.position).normalized;


            float bestDot = float.NegativeInfinity;
            foreach (var rs in contents)
            {
                float dot = Vector3.Dot(rs.transform.forward, targetDir);


                // dot > bestDot is tested first, so the stock lookup is skipped for silos that
                // cannot win: after a silo with dot 0.8, one with 0.3 is never queried.
                if (dot > bestDot && rs.TryGetRockets(weaponItemId, out var rockets) && !rockets.IsEmpty)
                {
                    bestDot = dot;
                    // Find what tile the RocketSilo's at
                    sourceTile = rs.ParentTile;
                    rocketSilo = rs;
                }
            }

            return sourceTile;
        }

        /// <summary>
        /// Server-side flight: checks both tile ids, builds a path with 15 subdivisions and arc
        /// height 7.5 (the same numbers sent to clients), and runs until travelTime has passed or
        /// the attack is cancelled.
        /// </summary>
        private IEnumerator ProcessAttackCoroutine(AttackArguments args, WeaponItemData weaponData, (NetworkPlayer, NetworkPlanet) sourcePlayerObjs, (NetworkPlayer, NetworkPlanet) targetPlayerObjs, System.Action<AttackResult> attackUpdate)
        {
            if (!IsServer)
            {
                // Only assume because this CR should be booted from Coroutine Runner when requested.
                yield break;
            }

            NetworkPlanet sourcePlanet = sourcePlayerObjs.Item2;
            NetworkPlanet targetPlanet = targetPlayerObjs.Item2;

            if (!sourcePlanet.HexSphere.TryGetTile(args.SourceTileId, out var sourceTile) || !targetPlanet.HexSphere.TryGetTile(args.TargetTileId, out var targetTile))
            {
                // Invalid tiles, abort attack.
                yield break;
            }

            ProjectilePath projectilePath = new ProjectilePath(sourcePlanet, sourceTile, targetPlanet, targetTile)
                .WithSubdivisions(15)
                .WithArcHeight(7.5f);

            projectilePathsDebug.Add(projectilePath);

            // Compared below against summed Time.deltaTime, so it counts seconds; e.g. a path
            // length of 30 at speed 10 gives 3 seconds.
            float travelTime = projectilePath.Length / weaponData.ProjectileSpeed;

            // The start time comes from the network server clock and is sent to clients, which
            // measure progress against that same clock rather than their own frame time.
            float serverTime = NetworkManager.Singleton.ServerTime.TimeAsFloat;
            RunVisualClientRpc(args, travelTime, 15, 7.5f, serverTime);

            // Registered before the loop because the loop reads this entry by key every frame, and
            // the dictionary indexer throws if the key is missing.
            ongoingAttacks[args.AttackId] = new OngoingAttack
            {
                args = args,
                weaponData = weaponData
            };

            // The finally block removes the attack record and the debug path whether the flight
            // hits or is cancelled.
            try
            {
                float elapsedTime = 0f;
                while (elapsedTime < travelTime)
                {
                    // Cancellation is polled once per frame before time advances, so a cancel
                    // takes effect on the next frame and skips damage entirely.
                    if (ongoingAttacks[args.AttackId].isCancelled)
                    {
                        OnAttackCancelledClientRpc(args);
                        attackUpdate?.Invoke(AttackResult.Canceled);
                        yield break;
                    }

                    elapsedTime += Time.deltaTime;

                    projectilePath.UpdatePath();

                    yield return null;
                }

                // Damage is applied on the server before clients are told of the hit and before
                // attackUpdate receives Hit.
                DealDamageToTiles(args, weaponData, targetPlanet);

                OnAttackHitClientRpc(args);
                attackUpdate?.Invoke(AttackResult.Hit);
            }
            finally
            {
                ongoingAttacks.Remove(args.AttackId);
                projectilePathsDebug.Remove(projectilePath);
            }
        }

        /// <summary>
        /// All out values are defaulted first so every return path assigns them; the result is true
        /// only when the weapon resolves to WeaponItemData and both players have player objects.
        /// </summary>
        private bool ValidateAttack(AttackArguments args, out WeaponItemData weapon, out (NetworkPlayer, NetworkPlanet) sourcePlayerObjs, out (NetworkPlayer, NetworkPlanet) targetPlayerObjs)
        {
            weapon = ItemDatabase.Instance.GetItemByID(args.WeaponItemID) as WeaponItemData;

            sourcePlayerObjs = default;
            targetPlayerObjs = default;

            if (weapon == null)
            {
                return false;
            }

            var sObjs = PlayerManager.Instance.GetPlayerObjects(args.SourcePlayerId);
            var tObjs = PlayerManager.Instance.GetPlayerObjects(args.TargetPlayerId);

            if (!sObjs.HasValue || !tObjs.HasValue)
            {
                return false;
            }

            sourcePlayerObjs = sObjs.Value;
            targetPlayerObjs = tObjs.Value;

            return true;
        }

        /// <summary>
        /// Damages the target tile and every tile that GetNeighborsWithDepth returns within
        /// WeaponAOE rings, each through its own AttackArguments with TargetTileId and DamageAmount
        /// set for that tile. An unknown target tile id damages nothing.
        /// </summary>
        private void DealDamageToTiles(AttackArguments args, WeaponItemData weaponData, NetworkPlanet targetPlanet)
        {
            if (!targetPlanet.HexSphere.TryGetTile(args.TargetTileId, out var targetTile))
            {
                return;
            }

            var aoe = weaponData.WeaponAOE;

            Dictionary<HexTile, int> tilesToDamage = targetPlanet.HexSphere.GetNeighborsWithDepth(targetTile, aoe);
            // Dictionary.Add throws on a duplicate key, so this relies on the neighbour map not
            // already containing the target tile.
            tilesToDamage.Add(targetTile, 0); // Include the target tile itself with depth 0.
            foreach (var kvp in tilesToDamage)
            {
                var dmg = weaponData.Damage;

                // The factor is (1 - depth/(aoe+1)) raised to FalloffStrength, then the damage is
                // rounded. With aoe 2, strength 2 and Damage 100, depth 0 gives 100, depth 1 gives
                // (2/3)^2 → 44 and depth 2 gives (1/3)^2 → 11. Dividing by aoe+1 keeps the
                // outermost ring above zero.
                if (weaponData.DamageFalloff)
                {
                    float factor = 1f - ((float)kvp.Value / (aoe + 1));
                    factor = Mathf.Pow(factor, weaponData.FalloffStrength);
                    dmg = Mathf.RoundToInt(dmg * factor);
                }


                var damageArgs = new AttackArguments
                {
                    AttackId = args.AttackId,
                    WeaponItemID = args.WeaponItemID,
                    SourcePlayerId = args.SourcePlayerId,
                    SourceTileId = args.SourceTileId,
                    TargetPlayerId = args.TargetPlayerId,
                    TargetTileId = kvp.Key.Data.ID,
                    DamageAmount = dmg
                };

                targetPlanet.DamageManager.ApplyDamageToTile(damageArgs);
            }
        }

        /// <summary>
        /// Plays the fire sound at the path start, then each frame places the visual at the point
        /// for the fraction of travelTime elapsed on the server clock; e.g. with travelTime 4 and 1
        /// second elapsed, t is 0.25. It stops once the visual is destroyed (Unity's overloaded
        /// null check) or the elapsed time exceeds travelTime.
        /// </summary>
        private IEnumerator ClientRunVisualCoroutine(AttackArguments args, WeaponItemData weaponData, GameObject visual, ProjectilePath pPath, float travelTime, float serverStartTime)
        {
            AudioManager.Instance.PlayAudioAtPoint(weaponData.GetAudioResource(WeaponItemData.WeaponAudioType.Fire), pPath.SamplePoint(0f), AudioManager.AudioType.SFX);

            while (visual != null)
            {
                float elapsed = NetworkManager.Singleton.ServerTime.TimeAsFloat - serverStartTime;
                if (elapsed > travelTime) yield break;

                float t = Mathf.Clamp01(elapsed / travelTime);
                Vector3 pos = pPath.SamplePoint(t);
                // Direction is approximated by sampling 0.01 further along the path; a zero vector
                // is skipped because Quaternion.LookRotation needs a non-zero direction.
                Vector3 direction = pPath.SamplePoint(t + 0.01f) - pos;

                if (direction != Vector3.zero)
                    visual.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(direction));

                pPath.UpdatePath();
                yield return null;
            }
        }
        
        /// <summary>
        /// Needs entries for the id in both attackVisuals and ongoingAttacks; an id missing from
        /// attackVisuals returns with no effect. Spawns hit particles when the weapon's HitFXPrefab
        /// has a ParticleSystem, plays the Cancel or Hit sound according to isCancelled, then
        /// destroys the visual and drops both entries.
        /// </summary>
        private void ClientDestroyVisual(ulong attackId)
        {
            if (!attackVisuals.TryGetValue(attackId, out var visual))
            {
                return;
            }

            // Attempt to play a hit effect at the moment of destruction.
            GameObject hitFXPrefab = this.ongoingAttacks[attackId].weaponData.HitFXPrefab;

            if (hitFXPrefab.TryGetComponent<ParticleSystem>(out var hitFX))
            {
                var hitPos = visual.transform.position;
                var tile = PlayerManager.Instance.GetPlayerPlanet(this.ongoingAttacks[attackId].args.TargetPlayerId).HexSphere.GetTile(this.ongoingAttacks[attackId].args.TargetTileId);
                // Turns the effect's up axis onto the target tile's normal so it stands upright on
                // the sphere surface.
                var rot = Quaternion.FromToRotation(Vector3.up, tile.Normal);
                ParticleManager.Instance.Play(hitFX, hitPos, rot, null);
            }

            AudioManager.Instance.PlayAudioAtPoint(this.ongoingAttacks[attackId].weaponData.GetAudioResource(this.ongoingAttacks[attackId].isCancelled ? WeaponItemData.WeaponAudioType.Cancel : WeaponItemData.WeaponAudioType.Hit), visual.transform.position, AudioManager.AudioType.SFX);
            
            Destroy(visual);
            attackVisuals.Remove(attackId);
            ongoingAttacks.Remove(attackId);
        }

        #region Rendering & Debugging

        private void OnDrawGizmos()
        {
            foreach (var path in projectilePathsDebug.ToList())
            {
                path.DrawPath();
            }
        }

#endregion

        #region UniTerminal Commands

        /// <summary>
        /// Finds the weapon by name and the target by username, then calls RequestAttack with
        /// validation bypassed. The shot therefore leaves tile 0 of the local client's planet,
        /// spends no rockets and may target any planet, including the sender's own, and the result
        /// message goes back to the console.
        /// </summary>
        [ConsoleCommand("test_attack", "Tests an attack from the local player to a target player on a specified tile.", Flags = CommandFlags.ServerOnly, AutoCompleteProvider = nameof(TestAttackAutoComplete))]
        private void TestAttackCommand(CommandResponseDelegate response, string weaponName, string targetPlayerName, int targetTileId)
        {
            var weapon = ItemDatabase.Instance.GetItemByName(weaponName) as WeaponItemData;
            if (weapon == null)
            {
                response.Invoke($"Weapon '{weaponName}' not found.", false);
                return;
            }

            // Usernames match ignoring case.
            var targetPlayer = PlayerManager.Instance.GetPlayerInfoByName(targetPlayerName);
            if (targetPlayer == null)
            {
                response.Invoke($"Target player '{targetPlayerName}' not found.", false);
                return;
            }
            var targetPlayerId = targetPlayer.Value.ClientId;

            var targetPlanet = PlayerManager.Instance.GetPlayerPlanet(targetPlayerId);
            // A player can be found by name yet have no planet, so this is checked separately from
            // the name lookup.
            if (targetPlanet == null)
            {
                response.Invoke($"Target player '{targetPlayerName}' has no planet loaded.", false);
                return;
            }

            // The toggle's own setting is put back afterwards, also when the request throws.
            bool previousBypassValidation = bypassValidation;
            bypassValidation = true;
            try
            {
                var result = RequestAttack(NetworkManager.Singleton.LocalClientId, weapon.ItemID, targetPlanet, targetTileId);
                response.Invoke(result.Message, result.IsSuccess);
            }
            finally
            {
                bypassValidation = previousBypassValidation;
            }
        }

        /// <summary>
        /// While true, RequestAttack skips the own-planet check, the silo search and rocket
        /// spending; the value persists until toggled again, except in TestAttackCommand, which
        /// sets it only for its own call.
        /// </summary>
        private bool bypassValidation = false;

        [ConsoleCommand("weaponmanager_toggle_bypass_validation", "Toggles bypassing attack validation for testing purposes.", Flags = CommandFlags.ServerOnly)]
        private void ToggleBypassValidationCommand(CommandResponseDelegate response)
        {
            // Checked again at run time so the flag is only flipped on the server.
            if (!IsServer)
            {
                response.Invoke("Only the server can toggle bypass validation.", false);
                return;
            }

            bypassValidation = !bypassValidation;
            response.Invoke($"Bypass validation is now {(bypassValidation ? "enabled" : "disabled")}.", true);
        }


        /// <summary>
        /// Argument 0 suggests weapon internal names and argument 1 player usernames; the tile id
        /// at argument 2 and any later index get no suggestions.
        /// </summary>
        private static IEnumerable<string> TestAttackAutoComplete(int argIndex) => argIndex switch
        {
            0 => ItemDatabase.Instance.AllData.Where(i => i is WeaponItemData).Select(i => i.InternalItemName),
            1 => PlayerManager.Instance.GetAllPlayerInfo().Select(p => p.Username.ToString()),
            _ => Enumerable.Empty<string>()
        };

        private static IEnumerable<string> NukeAutoComplete(int argIndex) => argIndex switch
        {
            0 => ItemDatabase.Instance.AllData.Where(i => i is WeaponItemData).Select(i => i.InternalItemName),
            1 => PlayerManager.Instance.GetAllPlayerInfo().Select(p => p.Username.ToString()),
            _ => Enumerable.Empty<string>()
        };

        #endregion
    }

    /// <summary>
    /// Data for one attack or one tile hit, sent over the network; DamageAmount stays 0 until
    /// DealDamageToTiles sets it for each tile.
    /// </summary>
    [System.Serializable]
    public struct AttackArguments : INetworkSerializable
    {
        public ulong AttackId;
        public ItemID WeaponItemID;

        public int DamageAmount;

        public ulong SourcePlayerId;
        public int SourceTileId;

        public ulong TargetPlayerId;
        public int TargetTileId;

        /// <summary>
        /// Both ends write and read the fields through this one method in this fixed sequence, so a
        /// reorder changes the wire layout and breaks exchange with peers still using the old
        /// order.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref AttackId);
            serializer.SerializeValue(ref WeaponItemID);
            serializer.SerializeValue(ref DamageAmount);
            serializer.SerializeValue(ref SourcePlayerId);
            serializer.SerializeValue(ref SourceTileId);
            serializer.SerializeValue(ref TargetPlayerId);
            serializer.SerializeValue(ref TargetTileId);
        }
    }
}
