/*
 * A 16-bit item identifier whose single ushort field alone decides equality, hashing, ToString and
 * what goes over the network. 0 is None and is the only value IsValid rejects. Ints convert
 * implicitly, so id == 0 compares against ItemID 0.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Item identifier; 0 is None, the unassigned ID. Integers convert to it, so `id == 0` and
    /// `ItemID id = 3` work directly.
    /// </summary>
    [Serializable]
    public struct ItemID : INetworkSerializable, IEquatable<ItemID>
    {
        [SerializeField] private ushort id;

        public static readonly ItemID None = new(0);

        public readonly ushort ID => id;

        public ItemID(ushort id)
        {
            this.id = id;
        }

        public readonly bool IsValid() => id != 0;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref id);
        }

        public readonly bool Equals(ItemID other) => id == other.id;
        public override readonly bool Equals(object obj) => obj is ItemID other && Equals(other);
        public override readonly int GetHashCode() => id.GetHashCode();
        public override readonly string ToString() => id.ToString();

        public static bool operator ==(ItemID a, ItemID b) => a.id == b.id;
        public static bool operator !=(ItemID a, ItemID b) => a.id != b.id;

        /// <summary>
        /// The checked cast throws OverflowException outside 0 to 65535, so ItemID x = 70000 or -1
        /// fails instead of wrapping to 4464 or 65535.
        /// </summary>
        public static implicit operator ItemID(int value) => new(checked((ushort)value));
        public static explicit operator ushort(ItemID itemId) => itemId.id;
    }
}
