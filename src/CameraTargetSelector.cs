/*
 * Draws one button per player from the player manager; clicking it finds the NetworkPlanet on or
 * above that player's planet object and makes it the interaction manager's selected planet.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory {
    public class CameraTargetSelector : MonoBehaviour {
        private void OnSelectCameraTarget(Transform transform) {
            NetworkPlanet targetPlanet = transform.GetComponentInParent<NetworkPlanet>();
            InteractionManager.Instance.SelectedPlanet = targetPlanet;
        }

        private void OnGUI() {
            var players = PlayerManager.Instance.GetAllPlayerInfo();

            foreach (var p in players) {
                // Buttons stack 30 pixels apart by client ID, so client 2 sits at y = 70.
                if (GUI.Button(
                    new Rect(10f, 10 + 30 * (int)p.ClientId, 200f, 25f),
                        $"Focus {p.Username}"
                    )
                ) {
                    if (p.PlanetObject.TryGet(out var planetObject)) {
                        OnSelectCameraTarget(planetObject.transform);
                    }
                }
            }
        }
    }
}
