/*
 * Network payload describing one structure delivery: its id, the structure's content id, target
 * player, target tile and rotation index. NetworkSerialize handles both reading and writing, so
 * the fields must stay in the same order on every peer.
 */
using System;
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Serializable network payload containing delivery targeting specs.
    /// </summary>
    [Serializable]
    public struct StructureDeliveryArgs : INetworkSerializable
    {
        public ulong DeliveryId;
        public TileContentID StructureId;
        public ulong TargetPlayerId;
        public int TargetTileId;
        public int RotationIndex;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref DeliveryId);
            serializer.SerializeValue(ref StructureId);
            serializer.SerializeValue(ref TargetPlayerId);
            serializer.SerializeValue(ref TargetTileId);
            serializer.SerializeValue(ref RotationIndex);
        }
    }
}
