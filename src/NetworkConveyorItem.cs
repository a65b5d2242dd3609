/*
 * Describes one item on a conveyor as a value Netcode can send and compare: its stack, how far
 * along it is, and where it entered.
 */
using System;
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [Serializable]
    public struct NetworkConveyorItem : INetworkSerializable, IEquatable<NetworkConveyorItem>
    {
        public ItemStack Stack;
        public float Progress;
        public Vector3 EntryOffset;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Reading and writing use this same call sequence, so the field order here is the wire
            // layout on both sides.
            serializer.SerializeValue(ref Stack);
            serializer.SerializeValue(ref Progress);
            serializer.SerializeValue(ref EntryOffset);
        }

        public bool Equals(NetworkConveyorItem other)
        {
            // Only the stacks' itemID is compared, so stacks with different quantities count as
            // equal; Progress matches within Mathf.Approximately tolerance.
            return Stack.itemID == other.Stack.itemID &&
                   Mathf.Approximately(Progress, other.Progress) &&
                   EntryOffset == other.EntryOffset;
        }
    }
}
