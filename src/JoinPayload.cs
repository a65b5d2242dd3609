/*
 * Holds the join data a client sends for approval, a user ID and a name; NetworkSerialize writes
 * and reads the fields in one order, so both ends must use the same layout.
 */
using Unity.Collections;
using Unity.Netcode;
using ZenleVia.Util.Networking;

namespace ZenleVia.PlanetFactory {
    /// <summary>
    /// Struct to hold join payload data.
    /// </summary>
    public struct JoinPayload : INetworkSerializable {
        public NetworkGuid UserID;
        public FixedString64Bytes Username;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter {
            serializer.SerializeValue(ref UserID);
            serializer.SerializeValue(ref Username);
        }
    }
}
