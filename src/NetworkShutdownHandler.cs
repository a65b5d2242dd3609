using UnityEngine;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory {
    /// <summary>
    /// Shuts down the network when this component is disabled, e.g. when the application is quit.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class NetworkShutdownHandler : MonoBehaviour {
        private void OnDisable() {
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening) {
                // Only shuts down while the network is running; false means the shutdown does not
                // discard pending messages.
                NetworkManager.Singleton.Shutdown(false);
            }
        }
    }
}
