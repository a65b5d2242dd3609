/*
 * Tests planet hovering, highlighting and selection with a second joined player, using simulated
 * mouse and keyboard input over real frames. HostWithBob sets up the host and Bob's planet and
 * starts counting selection changes. FlyTo steers the camera toward a planet by feeding mouse
 * deltas each frame. Click and Focus then select planets through the world or the on-screen focus
 * buttons.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ZenleVia.PlanetFactory.Tests
{
    public class SelectionTests : GameTest
    {
        static InteractionManager Interaction => InteractionManager.Instance;
        static Transform View => Camera.main.transform;
        NetworkPlanet own, bob;
        /// <summary>
        /// Counts OnSelectedPlanetChanged events raised after Bob has joined.
        /// </summary>
        int selections;

        // Hosts, lets a second player (Bob, client 1) join and counts the selection events from then on.
        void HostWithBob()
        {
            own = BootAndHost().PlayerPlanet;
            var client = JoinTests.JoinClient("Bob", Guid.NewGuid());
            // Sixty frames let the join complete before Bob's planet is looked up by client id.
            Step(60);
            bob = PlayerManager.Instance.GetPlayerPlanet(client.LocalClientId);
            Interaction.OnSelectedPlanetChanged += _ => selections++;
        }

        static void Click(Vector2 at)
        {
            Mouse.current.position.SetValue(at);
            // Press and release each get their own frame so the input system reports a full click.
            Mouse.current.leftButton.Press();
            Step();
            Mouse.current.leftButton.Release();
            Step();
        }

        static Vector2 OnScreen(NetworkPlanet planet) => Camera.main.WorldToScreenPoint(planet.transform.position);

        // The focus button of a client: GUI rect (10, 10 + 30 * id, 200, 25), top-left origin.
        static void Focus(int clientId) => Click(new Vector2(110, Screen.height - (22 + 30 * clientId)));

        static Transform Frame => UnityEngine.Object.FindFirstObjectByType<PlanetHighlightUI>().transform.Find("Frame");
        static string Text(string name) => Frame.Find(name).GetComponent<TextMeshProUGUI>().text;

        // The user turns the free camera to the planet (right button held, mouse moved) and flies at it (W, boosted)
        // until it fills the view.
        void FlyTo(NetworkPlanet planet)
        {
            InputDevice.Press("<Keyboard>/c");
            Step();
            InputDevice.Release("<Keyboard>/c");
            InputDevice.Press("<Mouse>/rightButton");
            InputDevice.Press("<Keyboard>/leftShift");
            InputDevice.Press("<Keyboard>/w");
            static float Yaw(Vector3 d) => MathF.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            static float Pitch(Vector3 d) => -MathF.Asin(d.normalized.y) * Mathf.Rad2Deg;
            // The loop stops within 15 units of the planet or after 3000 frames.
            for (int i = 0; i < 3000 && Vector3.Distance(View.position, planet.transform.position) > 15f; i++)
            {
                Vector3 to = planet.transform.position - View.position;
                // Wraps the yaw error into [−180, 180) so the camera turns the short way; for a
                // target yaw of 170 and a view yaw of −170 it gives −20.
                float yaw = (Yaw(to) - Yaw(View.forward) + 540f) % 360f - 180f;
                // For a target above a level view, Pitch(to) is negative, so the y delta is
                // positive.
                InputDevice.SetValue("<Mouse>/delta", new Vector2(yaw, Pitch(View.forward) - Pitch(to)) / (120f * EngineLoop.DeltaTime));
                Step();
            }
            InputDevice.Release("<Keyboard>/w");
            InputDevice.Release("<Keyboard>/leftShift");
            InputDevice.Release("<Mouse>/rightButton");
            Step();
        }

        [Fact]
        public void HoveringAnotherPlanetHighlightsItAndAClickSelectsIt()
        {
            HostWithBob();
            NetworkPlanet hovered = null, unhovered = null;
            Interaction.OnPlanetHovered += p => hovered = p;
            Interaction.OnPlanetUnhovered += p => unhovered = p;
            FlyTo(bob);
            Mouse.current.position.SetValue(OnScreen(bob));
            Step(2);
            Assert.Same(bob, hovered);
            Assert.True(Frame.gameObject.activeSelf, "no highlight");
            // The highlight frame must sit within 30 pixels of the planet's screen position.
            Assert.InRange(((Vector2)Frame.position - OnScreen(bob)).magnitude, 0f, 30f);
            Assert.Equal("Bob", Text("Name"));
            int tiles = bob.HexSphere.Tiles.Count();
            Assert.StartsWith($"Tiles: {tiles} / {tiles}", Text("Info"));
            bob.DamageManager.DestroyTile(0);
            Step();
            // Destroying one tile lowers the first count on the next frame, while the total stays
            // the same.
            Assert.StartsWith($"Tiles: {tiles - 1} / {tiles}", Text("Info"));

            Click(OnScreen(bob));
            Assert.Same(bob, Interaction.SelectedPlanet);
            Assert.Equal(1, selections);
            Assert.IsType<OrbitCameraState>(CameraManager.Instance.CurrentAction);
            Assert.Same(bob.transform, CameraManager.Instance.TargetTransform);
            Step(90);
            Assert.InRange(Vector3.Distance(View.position, bob.transform.position), 8f, 12f);

            // The selected planet under the mouse is not highlighted; leaving it unhovers it.
            Mouse.current.position.SetValue(new Vector2(5, 5));
            Step();
            hovered = null;
            Mouse.current.position.SetValue(OnScreen(bob));
            Step(2);
            Assert.Same(bob, hovered);
            Assert.False(Frame.gameObject.activeSelf, "selected planet highlighted");
            Mouse.current.position.SetValue(new Vector2(5, 5));
            Step();
            Assert.Same(bob, unhovered);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FocusButtonSelectsThatPlayersPlanetOnlyOnce()
        {
            HostWithBob();
            Focus(1);
            Assert.Same(bob, Interaction.SelectedPlanet);
            Assert.Equal(1, selections);
            Step(90);
            Assert.Same(bob.transform, CameraManager.Instance.TargetTransform);
            Assert.InRange(Vector3.Distance(View.position, bob.transform.position), 8f, 12f);

            // (Once the camera has settled: the click also reaches the world behind the button, here empty sky.)
            Focus(1);
            // Focusing the planet that is already selected raises no further selection event.
            Assert.Equal(1, selections);
            Focus(0);
            Assert.Same(own, Interaction.SelectedPlanet);
            Assert.Equal(2, selections);
            Assert.Empty(Errors);
        }
    }
}
