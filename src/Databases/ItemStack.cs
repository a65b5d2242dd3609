/*
 * Pairs an item ID with a count as a value type that Netcode can send and that compares field by
 * field.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public struct ItemStack : INetworkSerializable, IEquatable<ItemStack>
    {
        public ItemID itemID;
        public int quantity;

        /// <summary>
        /// A count of 0 or less, or an ID whose IsValid is false, makes the stack empty.
        /// </summary>
        public readonly bool IsEmpty => quantity <= 0 || !itemID.IsValid();

        public ItemStack(ItemID itemID, int quantity)
        {
            this.itemID = itemID;
            this.quantity = quantity;
        }

        public static ItemStack Empty() => new(0, 0);
        /// <summary>
        /// Keeps the ID while zeroing the count, so IsEmpty is true even when IsValid is true.
        /// </summary>
        public static ItemStack Empty(ItemID itemID) => new(itemID, 0);
        public readonly ItemStack WithQuantity(int newQuantity) => new(itemID, newQuantity);

        public readonly bool IsValid() => itemID.IsValid();

        public readonly bool Equals(ItemStack other) =>
            itemID == other.itemID && quantity == other.quantity;

        /// <summary>
        /// Reads and writes the same two fields in the same order, itemID then quantity, so both
        /// ends of the network stay aligned.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref itemID);
            serializer.SerializeValue(ref quantity);
        }

    }

}
