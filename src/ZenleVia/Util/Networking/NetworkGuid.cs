/*
 * Wraps a Guid so it can travel in Netcode messages and variables, writing exactly 16 raw bytes
 * and reading them back into a new value. It converts implicitly to and from Guid and compares
 * equal to either one by its Guid.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.Util.Networking
{
    [Serializable]
    public struct NetworkGuid : INetworkSerializable, IEquatable<NetworkGuid>, IEquatable<Guid>
    {
        /// <summary>
        /// Equal to default(NetworkGuid), since a default struct holds Guid.Empty.
        /// </summary>
        public static readonly NetworkGuid Empty = new(Guid.Empty);

        public Guid Value { get; }

        public NetworkGuid(Guid guid)
        {
            Value = guid;
        }

        /// <summary>
        /// Guid.Parse throws on malformed text.
        /// </summary>
        public NetworkGuid(string guid) : this(Guid.Parse(guid))
        {
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsWriter)
            {
                FastBufferWriter writer = serializer.GetFastBufferWriter();
                // WriteByte and ReadByte do no bounds checks of their own, so the 16 bytes are
                // reserved here first.
                if (!writer.TryBeginWrite(16))
                {
                    throw new OverflowException("Failed to write NetworkGuid: Not enough space in the buffer.");
                }

                Span<byte> bytes = stackalloc byte[16];
                // Guid.TryWriteBytes and the Guid span constructor share one byte layout, so the
                // value round-trips unchanged.
                Value.TryWriteBytes(bytes);

                foreach (byte b in bytes)
                {
                    writer.WriteByte(b);
                }
            }
            else
            {
                FastBufferReader reader = serializer.GetFastBufferReader();
                if (!reader.TryBeginRead(16))
                {
                    throw new OverflowException("Failed to read NetworkGuid: Not enough data in the buffer.");
                }

                Span<byte> bytes = stackalloc byte[16];
                for (int i = 0; i < 16; i++)
                {
                    reader.ReadByte(out bytes[i]);
                }

                // Assigning to this replaces the whole struct, since Value has no setter.
                this = new NetworkGuid(new Guid(bytes));
            }
        }

        public override string ToString() => Value.ToString();

        public bool Equals(NetworkGuid other) => Value.Equals(other.Value);
        public bool Equals(Guid other) => Value.Equals(other);

        public override bool Equals(object obj)
        {
            return obj switch
            {
                NetworkGuid other => Equals(other),
                Guid otherGuid => Equals(otherGuid),
                _ => false
            };
        }

        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(NetworkGuid a, NetworkGuid b) => a.Equals(b);
        public static bool operator !=(NetworkGuid a, NetworkGuid b) => !a.Equals(b);

        public static implicit operator Guid(NetworkGuid networkGuid) => networkGuid.Value;
        public static implicit operator NetworkGuid(Guid guid) => new(guid);
    }
}
