/*
 * Identifies a tile content entry by one ushort, used alone for equality, hashing, text and
 * network serialization; 0 is None and fails IsValid. NetworkSerialize reads and writes through
 * the same ref field, so one method serves both directions.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Tile content identifier; 0 is None, the unassigned ID. Integers convert to it, so `id == 0` and
    /// `TileContentID id = 3` work directly.
    /// </summary>
    [Serializable]
    public struct TileContentID : INetworkSerializable, IEquatable<TileContentID>
    {
        [SerializeField] private ushort id;

        public static readonly TileContentID None = new(0);

        public readonly ushort ID => id;

        public TileContentID(ushort id)
        {
            this.id = id;
        }

        public readonly bool IsValid() => id != 0;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref id);
        }

        public readonly bool Equals(TileContentID other) => id == other.id;
        public override readonly bool Equals(object obj) => obj is TileContentID other && Equals(other);
        public override readonly int GetHashCode() => id.GetHashCode();
        public override readonly string ToString() => id.ToString();

        public static bool operator ==(TileContentID a, TileContentID b) => a.id == b.id;
        public static bool operator !=(TileContentID a, TileContentID b) => a.id != b.id;

        /// <summary>
        /// A checked cast, so an int such as 65536 or -5 throws OverflowException instead of
        /// becoming 0 or 65531.
        /// </summary>
        public static implicit operator TileContentID(int value) => new(checked((ushort)value));
        public static explicit operator ushort(TileContentID contentId) => contentId.id;
    }
}
