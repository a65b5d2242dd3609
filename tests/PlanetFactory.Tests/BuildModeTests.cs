/*
 * Drives build mode on a hosted game with simulated keyboard and mouse input. The player enters
 * with B, hovers a tile to see a ghost, picks a toolbar structure and turns it with R or Shift+R.
 * Holding the left button orders a delivery that a pod carries from the hub planet and that lands
 * as a ProcessingFactory; holding the right button removes the structure or cancels the delivery.
 * EnterBuildMode sets the player, planet and tile fields that Hold, TileAt and the tests then rely
 * on. Frame counts passed to Step and Hover set how far the game runs between assertions.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory.Tests
{
    public class BuildModeTests : GameTest
    {
        /// <summary>
        /// These three fields are unset until EnterBuildMode (or BootAndHost for player) runs; Hold
        /// and TileAt read tile and planet without checks.
        /// </summary>
        NetworkPlayer player;
        NetworkPlanet planet;
        HexTile tile;

        // Hosts, lets the camera settle on the player's planet, presses the toolbar's Build key and picks the
        // buildable empty tile that faces the camera most.
        void EnterBuildMode()
        {
            player = BootAndHost();
            planet = PlayerManager.Instance.GetPlayerPlanet(player.OwnerClientId);
            // 60 frames let the orbit camera settle on the player's planet before tiles are ranked
            // by how they face it.
            Step(60);
            Tap("<Keyboard>/b");
            Vector3 cam = Camera.main.transform.position;
            // Candidates are empty, non-ocean tiles, ranked by the dot product of their normal
            // with the direction to the camera (1 means facing it head on). First(PointedAt) takes
            // the best ranked tile that a ray really hits, skipping ones hidden behind another
            // planet, and throws if there is none.
            tile = planet.HexSphere.Tiles.Where(t => !t.HasContent && t.Data.Biome.name != "Ocean")
                .OrderByDescending(t => Vector3.Dot(t.Normal, (cam - t.WorldPosition).normalized)).First(PointedAt);
        }

        // True when the mouse put on the tile points at that tile (no other planet in the way).
        bool PointedAt(HexTile t)
        {
            Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(Aim(t)));
            // The mask ~0 tests every layer. The hit counts only if it lands on this planet's
            // collider and the closest tile to the hit point is t itself.
            return Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, ~0) && hit.collider.gameObject == planet.gameObject
                && planet.HexSphere.GetClosestTile(hit.point) == t;
        }

        static void Tap(string control)
        {
            // The control is held for one frame, then two frames run after release so its effects
            // are in place before the caller asserts.
            InputDevice.Press(control);
            Step();
            InputDevice.Release(control);
            Step(2);
        }

        // Keeps the mouse on the tile's centre for some frames, as a user pointing at it.
        static void Hover(HexTile target, int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                // The screen point is recomputed every frame, so the pointer stays on the tile
                // while the camera or planet moves.
                Mouse.current.position.SetValue(Camera.main.WorldToScreenPoint(Aim(target)));
                Step();
            }
        }

        void Hold(ButtonControl button, int frames)
        {
            // Hovering continues while the button is held, and for one frame after release, so the
            // hold is made over the chosen tile.
            button.Press();
            Hover(tile, frames);
            button.Release();
            Hover(tile);
        }

        /// <summary>
        /// Only objects active in the hierarchy count, so closed toolbars, popups or markers are
        /// not found.
        /// </summary>
        static GameObject[] Named(string name) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .Select(t => t.gameObject).Where(g => g.name == name && g.activeInHierarchy).ToArray();

        /// <summary>
        /// Uses the first active object named Toolbar and throws if none is active.
        /// </summary>
        static ToolbarButton[] ToolbarButtons() => Named("Toolbar")[0].GetComponentsInChildren<ToolbarButton>();

        /// <summary>
        /// Single throws when the button is absent or appears twice, which also guards against
        /// duplicated toolbar buttons.
        /// </summary>
        static void Click(string button) => ToolbarButtons().Single(b => b.name == "ToolbarButton_" + button).Click();

        // The hover ghost: the renderers carrying a ghost material.
        static Renderer Ghost() => UnityEngine.Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None)
            .FirstOrDefault(r => r.sharedMaterial != null && r.sharedMaterial.name.StartsWith("Ghost"));

        /// <summary>
        /// Maps an object to a tile by the nearest tile to its world position.
        /// </summary>
        HexTile TileAt(GameObject go) => planet.HexSphere.GetClosestTile(go.transform.position);

        [Fact]
        public void BuildKeyHoverRotateAndHoldDeliverTheSelectedStructureOntoTheTile()
        {
            EnterBuildMode();
            Assert.IsType<BuildMode>(player.ActionStack.CurrentAction);
            var buttons = ToolbarButtons().Select(b => b.name).ToArray();
            Assert.Equal(13, buttons.Length); // exit + 12 structures
            Assert.Equal("ToolbarButton_Exit Build Mode", buttons[0]);

            // The first structure, the drill, is refused without a deposit; the processing factory is allowed, and
            // picked while hovering it shows its input marker opposite the output.
            Hover(tile, 2);
            // The material name ends in " (Instance)" because the renderer holds its own copy of
            // the ghost material.
            Assert.Equal("GhostInvalid (Instance)", Ghost().sharedMaterial.name);
            Click("Processing Factory");
            Hover(tile, 2);
            Assert.Equal("Ghost (Instance)", Ghost().sharedMaterial.name);
            Assert.Same(tile, TileAt(Ghost().transform.root.gameObject));
            int n = tile.Neighbors.Count;
            // The output marker starts at neighbour 0 and the input sits n/2 along; with 6
            // neighbours that is neighbour 3, with 5 it is neighbour 2.
            Assert.Same(tile.Neighbors[n / 2], TileAt(Named("InputDebugSphere_0")[0]));

            // Rotate: the output marker moves to neighbour 1 and the input marker to the opposite side.
            Tap("<Keyboard>/r");
            Hover(tile);
            Assert.Same(tile.Neighbors[1], TileAt(Named("OutputDebugSphere_0")[0]));
            // After one turn, for n = 6 the input is at (1 + 3) % 6 = 4; for n = 5 it is at (1 +
            // 2) % 5 = 3.
            Assert.Same(tile.Neighbors[(1 + n / 2) % n], TileAt(Named("InputDebugSphere_0")[0]));

            // Seven more turns with the mouse off the planet: back on the tile, the ghost and the marker face
            // neighbour 8 mod n.
            Mouse.current.position.SetValue(Vector2.zero);
            Step();
            // With the pointer off the planet no ghost is shown, yet the turns tapped below still
            // change the rotation.
            Assert.Null(Ghost());
            for (int i = 0; i < 7; i++) Tap("<Keyboard>/r");
            // One earlier turn plus seven makes eight, wrapped by the neighbour count: 8 % 6 = 2
            // and 8 % 5 = 3.
            int r = 8 % n;
            Hover(tile);
            Vector3 facing = Vector3.ProjectOnPlane(tile.Neighbors[r].WorldPosition - tile.WorldPosition, tile.Normal).normalized;
            // A dot product above 0.99 keeps the ghost's forward within about 8 degrees of the
            // direction to that neighbour, flattened onto the tile's plane.
            Assert.True(Vector3.Dot(Ghost().transform.root.forward, facing) > 0.99f);
            Assert.Same(tile.Neighbors[r], TileAt(Named("OutputDebugSphere_0")[0]));

            // Nine turns back with Shift, off the planet again: the marker and the landed structure face neighbour
            // -1 mod n.
            Mouse.current.position.SetValue(Vector2.zero);
            Step();
            InputDevice.Press("<Keyboard>/leftShift");
            for (int i = 0; i < 9; i++) Tap("<Keyboard>/r");
            InputDevice.Release("<Keyboard>/leftShift");
            // From 8, nine turns back give -1, and -1 mod n is index n - 1 whatever n is.
            r = n - 1;
            Hover(tile);
            Assert.Same(tile.Neighbors[r], TileAt(Named("OutputDebugSphere_0")[0]));

            // Holding for 30 frames completes the hold and orders the delivery: a pending proxy
            // fills the tile and the ghost stays as a hologram.
            Hold(Mouse.current.leftButton, 30);
            Assert.Single(tile.Contents.OfType<PendingStructureProxy>());
            Assert.Equal("Hologram (Instance)", Assert.Single(Named("Ghost(Clone)")).GetComponent<Renderer>().sharedMaterial.name);
            var pod = Assert.Single(Named("Pod(Clone)")).transform;
            float ToHub() => Vector3.Distance(pod.position, PlanetManager.Instance.HubPlanet.transform.position);
            float ToTile() => Vector3.Distance(pod.position, tile.WorldPosition);
            // The pod starts nearer the hub planet than the tile; after 30 more frames it must
            // have moved closer to the tile.
            Assert.True(ToHub() < ToTile());
            float before = ToTile();
            Hover(tile, 30);
            Assert.True(ToTile() < before);

            // Seventy frames after the order the pod has landed, and the proxy, pod and hologram
            // are replaced by a spawned factory.
            Hover(tile, 40);
            var factory = Assert.Single(tile.Contents.OfType<ProcessingFactory>());
            Assert.Empty(tile.Contents.OfType<PendingStructureProxy>());
            Assert.Empty(Named("Pod(Clone)"));
            Assert.Empty(Named("Ghost(Clone)"));
            Assert.True(factory.IsSpawned);
            Assert.Same(planet.transform, factory.transform.parent);
            // The factory is parented to the planet at the tile's local position and scaled by the
            // tile's radius.
            Assert.Equal(tile.LocalPosition, factory.transform.localPosition);
            Assert.Equal(Vector3.one * tile.GetRadius(), factory.transform.localScale);
            facing = Vector3.ProjectOnPlane(tile.Neighbors[r].WorldPosition - tile.WorldPosition, tile.Normal).normalized;
            Assert.True(Vector3.Dot(factory.transform.forward, facing) > 0.99f);
            Assert.Same(tile.Neighbors[r], Assert.Single(factory.OutputTiles));
            // The factory's input uses the same opposite-side formula as the ghost's markers, so
            // what was previewed is what gets built.
            Assert.Same(tile.Neighbors[(r + n / 2) % n], Assert.Single(factory.InputTiles));
            Assert.Contains(factory, planet.ContentManager.AllContents);

            // Escape returns to DefaultMode, whose toolbar holds just the three buttons checked
            // below, and the ghost and markers disappear.
            Tap("<Keyboard>/escape");
            Assert.IsType<DefaultMode>(player.ActionStack.CurrentAction);
            Assert.Equal(new[] { "ToolbarButton_Build", "ToolbarButton_Attack", "ToolbarButton_Camera" }, ToolbarButtons().Select(b => b.name));
            Assert.Null(Ghost());
            Assert.Empty(Named("OutputDebugSphere_0"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ToolbarEnabledAgainRebuildsItsButtonsOnceAndOnceDestroyedLeavesTheKeys()
        {
            player = BootAndHost();
            Tap("<Keyboard>/b");
            Tap("<Keyboard>/escape");
            var toolbar = Named("Toolbar")[0].GetComponent<ToolbarUI>();
            // The toolbar is disabled for a frame and then enabled; five frames give it time to
            // rebuild before build mode is entered.
            toolbar.enabled = false;
            Step();
            toolbar.enabled = true;
            Step(5);

            Tap("<Keyboard>/b");
            Assert.IsType<BuildMode>(player.ActionStack.CurrentAction);
            // Still 13 buttons, not twice as many, after the disable and enable cycle.
            Assert.Equal(13, ToolbarButtons().Length);
            Tap("<Keyboard>/escape");

            UnityEngine.Object.Destroy(toolbar.gameObject);
            Step();
            Tap("<Keyboard>/b");
            // With the toolbar destroyed, B no longer switches to BuildMode, and nothing is logged
            // as an error.
            Assert.IsType<DefaultMode>(player.ActionStack.CurrentAction);
            Assert.Empty(Errors);
        }

        [Fact]
        public void HoldingSecondaryRemovesTheStructureOrCancelsItsDelivery()
        {
            EnterBuildMode();
            Click("Processing Factory");
            Hover(tile, 2);
            Hold(Mouse.current.leftButton, 30);
            // As in the delivery test, 30 frames of holding plus 70 of waiting are enough for the
            // factory to land.
            Hover(tile, 70);
            var factory = Assert.Single(tile.Contents.OfType<ProcessingFactory>());

            Hold(Mouse.current.rightButton, 30);
            // Assert.False uses UnityEngine.Object's bool conversion, which is false once the
            // object is destroyed.
            Assert.False(factory);
            Assert.False(tile.HasContent);
            Assert.Empty(planet.ContentManager.AllContents.OfType<ProcessingFactory>());

            // A second delivery, removed while the pod is on its way: proxy, pod and hologram go, nothing lands.
            Hold(Mouse.current.leftButton, 30);
            Assert.Single(tile.Contents.OfType<PendingStructureProxy>());
            // The right-button hold cancels the delivery mid-flight; 90 more frames, longer than a
            // landing takes, then prove nothing arrives.
            Hold(Mouse.current.rightButton, 30);
            Assert.False(tile.HasContent);
            Assert.Empty(Named("Pod(Clone)"));
            Assert.Empty(Named("Ghost(Clone)"));
            Hover(tile, 90);
            Assert.False(tile.HasContent);

            // The toolbar's exit button leaves build mode just as Escape does.
            Click("Exit Build Mode");
            Step(2);
            Assert.IsType<DefaultMode>(player.ActionStack.CurrentAction);
            Assert.Empty(Errors);
        }

        [Fact]
        public void HoldBarFillsAtTheMouseAndHidesWhenReleasedEarlyOrCompleted()
        {
            EnterBuildMode();
            Click("Processing Factory");
            Hover(tile, 2);
            var group = Named("ActionBar")[0].GetComponent<CanvasGroup>();
            var fill = Named("Fill")[0].GetComponent<Image>();
            // The bar is hidden (alpha 0) before any hold starts.
            Assert.Equal(0f, group.alpha);

            // Released after half the hold time: the bar shows at the mouse, half full, then drains and hides.
            Hover(tile);
            Vector3 mouse = Mouse.current.position.ReadValue();
            Mouse.current.leftButton.Press();
            Step();
            // One frame after the press the bar sits at the mouse's screen position.
            Assert.Equal(mouse, group.transform.position);
            Hover(tile, 11);
            Assert.Equal(1f, group.alpha);
            // The button has been held for 12 frames (1 + 11), about half the hold time; the wide
            // range absorbs frame timing.
            Assert.InRange(fill.fillAmount, 0.35f, 0.65f);
            Mouse.current.leftButton.Release();
            Hover(tile, 10);
            // Ten frames after an early release the fill has drained to 0, the bar is hidden and
            // nothing was ordered.
            Assert.Equal(0f, fill.fillAmount);
            Assert.Equal(0f, group.alpha);
            Assert.False(tile.HasContent);

            // Held through: the bar fills, and hides on completion.
            Mouse.current.leftButton.Press();
            float most = 0f;
            // The highest fill over 22 frames is kept, because the bar hides on completion and a
            // single late read could be 0.
            for (int i = 0; i < 22; i++) { Hover(tile); most = Math.Max(most, fill.fillAmount); }
            Assert.True(most > 0.85f);
            // Twelve more frames make sure the hold completes, so a proxy is on the tile when the
            // bar is checked as hidden.
            Hover(tile, 12);
            Mouse.current.leftButton.Release();
            Hover(tile);
            Assert.Equal(0f, group.alpha);
            Assert.Single(tile.Contents.OfType<PendingStructureProxy>());
            Assert.Empty(Errors);
        }
    }
}
