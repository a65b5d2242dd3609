// Stand-in for Unity.Netcode RPC declarations (Netcode for GameObjects): [Rpc(SendTo...)] is a marker; a call runs in place with default RpcParams.
using System;

namespace Unity.Netcode
{
    public enum SendTo { Server, NotServer, Everyone, Owner }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo defaultTarget) { }
    }

    public struct RpcReceiveParams
    {
        ulong? sender;
        // Unset (default RpcParams): the stand-in's NetworkManager.RpcSenderClientId, 0 (the host) unless a test sets it.
        public ulong SenderClientId { get => sender ?? NetworkManager.RpcSenderClientId; set => sender = value; }
    }

    public struct RpcParams
    {
        public RpcReceiveParams Receive;
    }
}
