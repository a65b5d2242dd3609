using System.Collections.Generic;

namespace ZenleVia.PlanetFactory {
    /// <summary>
    /// Cache for storing approved connection data.
    /// </summary>
    public static class ApprovedConnectionsCache {
        /// <summary>
        /// Keyed by client network id and filled during approval; it is emptied when the server
        /// stops or the handler is destroyed.
        /// </summary>
        public static Dictionary<ulong, JoinPayload> Approved = new();
    }
}
