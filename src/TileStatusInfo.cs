/*
 * A per-tile health record carried in PlanetDamageManager's NetworkList: the tile ID, health
 * before and after the latest change, starting health, and the destroyed and damageable flags.
 * Equals compares all six fields, as NetworkList requires its elements to be IEquatable.
 */
using System;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public struct TileStatusInfo : INetworkSerializable, IEquatable<TileStatusInfo>
    {
        public int TileId;
        public int PreviousHealth;
        public int CurrentHealth;
        public int DefaultHealth;
        public bool IsDestroyed;
        public bool IsDamageable;
        public readonly bool Equals(TileStatusInfo other)
        {
            return TileId == other.TileId &&
                   CurrentHealth == other.CurrentHealth &&
                   PreviousHealth == other.PreviousHealth &&
                   DefaultHealth == other.DefaultHealth &&
                   IsDestroyed == other.IsDestroyed &&
                   IsDamageable == other.IsDamageable;
        }
        /// <summary>
        /// The same method both writes and reads, so the fields pass in one fixed order on every
        /// peer.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref TileId);
            serializer.SerializeValue(ref PreviousHealth);
            serializer.SerializeValue(ref CurrentHealth);
            serializer.SerializeValue(ref DefaultHealth);
            serializer.SerializeValue(ref IsDestroyed);
            serializer.SerializeValue(ref IsDamageable);
        }
    }


}
