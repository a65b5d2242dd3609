/*
 * Previews and triggers placing or removing tile structures on a hex sphere. UpdateHover runs each
 * frame: it asks InteractionManager for the hovered tile and rebuilds the selected prefab's
 * placement context when the tile, the rotation or the prefab changes. It then moves a stripped,
 * tinted ghost of the prefab onto the tile, facing the neighbor picked by the rotation index, and
 * puts debug spheres on the context's inputs and outputs. The input callbacks read that hover
 * state: starting an action opens a hold on the action bar, performing it calls the BuildMode
 * controller to place or remove on the same tile, and leaving the tile cancels the hold.
 */
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    public class HexPlacementSystem
    {
        private readonly BuildMode controller;
        private readonly Material ghostMaterial;
        private readonly Material ghostInvalidMaterial;

        private NetworkTileContentBase selectedStructurePrefab;
        private GameObject ghost = null;

        private HexTile hoveredTile = null;
        /// <summary>
        /// Built by the prefab for the hovered tile and rotation index. It is null when no tile is
        /// hovered or no prefab is selected, which makes IsValidPlacement false.
        /// </summary>
        private PlacementContext hoveredContext = null;

        private bool actionInProgress = false;
        /// <summary>
        /// The tile on which the current hold began; the hold is dropped once the hovered tile
        /// differs from it.
        /// </summary>
        private HexTile actionTile = null;

        /// <summary>
        /// Five reused markers of each kind, so a context with more than five outputs or inputs
        /// shows only the first five.
        /// </summary>
        private readonly System.Collections.Generic.List<GameObject> outputDebugSpheres = new System.Collections.Generic.List<GameObject>();
        private readonly System.Collections.Generic.List<GameObject> inputDebugSpheres = new System.Collections.Generic.List<GameObject>();

        private int CurrentRotationIndex
        {
            get => _currentRotationIndex;
            set
            {
                // Wraps the index into the hovered tile's neighbor range; with 6 neighbors, -1
                // becomes 5 and 6 becomes 0. With no hovered tile the value is stored as given and
                // wrapped once a tile is hovered.
                _currentRotationIndex = hoveredTile != null && hoveredTile.Neighbors != null && hoveredTile.Neighbors.Count > 0
                    ? (value + hoveredTile.Neighbors.Count) % hoveredTile.Neighbors.Count
                    : value;
            }
        }
        private int _currentRotationIndex;

        /// <summary>
        /// The rotation index the current hoveredContext was built with, compared each frame to
        /// spot a rotation change.
        /// </summary>
        int lastRotationIndex = 0;

        private bool IsValidPlacement => selectedStructurePrefab != null && hoveredContext != null && selectedStructurePrefab.CanPlace(hoveredContext);

        public HexPlacementSystem(BuildMode controller, Material ghostMat, Material ghostInvalidMat)
        {
            this.controller = controller;
            ghostMaterial = ghostMat;
            ghostInvalidMaterial = ghostInvalidMat;
            CurrentRotationIndex = 0;

            for (int i = 0; i < 5; i++)
            {
                var out_sphere = CreateDebugSphere(Color.red, .25f);
                out_sphere.name = $"OutputDebugSphere_{i}";
                out_sphere.SetActive(false);
                outputDebugSpheres.Add(out_sphere);
            }
            for (int i = 0; i < 5; i++)
            {
                var in_sphere = CreateDebugSphere(Color.green, .25f);
                in_sphere.name = $"InputDebugSphere_{i}";
                in_sphere.SetActive(false);
                inputDebugSpheres.Add(in_sphere);
            }
        }

        public void Clear()
        {
            ClearGhost();
            foreach (var sphere in outputDebugSpheres)
                if (sphere) Object.Destroy(sphere);
            foreach (var sphere in inputDebugSpheres)
                if (sphere) Object.Destroy(sphere);
        }

        public void SetSelectedPrefab(NetworkTileContentBase prefab)
        {
            // Selecting the same prefab again keeps the existing ghost. Passing null clears the
            // ghost and leaves it null, because MakeGhost returns null in that case.
            if (selectedStructurePrefab == prefab) return;
            selectedStructurePrefab = prefab;
            ghost = MakeGhost(selectedStructurePrefab);
        }

        private GameObject CreateDebugSphere(Color color, float diameter)
        {
            var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Without its collider the marker cannot be hit by the mouse raycast that picks the
            // hovered tile.
            Object.Destroy(sphere.GetComponent<Collider>());

            var renderer = sphere.GetComponent<Renderer>();
            // Reading renderer.material gives this sphere its own copy of the material, so setting
            // the color does not affect other renderers.
            renderer.material.color = color;

            sphere.transform.localScale = Vector3.one * diameter;

            return sphere;
        }


        /// <summary>
        /// The input callbacks act on hoveredTile and hoveredContext as this method last left them.
        /// </summary>
        public void UpdateHover(HexSphere.HexSphere activeSphere)
        {
            // hoveredTile still holds the previous frame's tile here, so a hold started on a tile
            // is canceled once the cursor has moved off it.
            if (actionInProgress && actionTile != hoveredTile)
                OnActionCanceled(default);

            if (!InteractionManager.Instance.GetHoveredTile(activeSphere, out var tile))
            {
                // Nothing is under the cursor, so the hover state is cleared and every visual is
                // hidden to keep a stale ghost off the screen.
                hoveredTile = null;
                hoveredContext = null;
                if (ghost != null) ghost.SetActive(false);
                foreach (var sphere in outputDebugSpheres) sphere.SetActive(false);
                foreach (var sphere in inputDebugSpheres) sphere.SetActive(false);
                return;
            }

            // A newly hovered tile wraps the stored rotation to its neighbor count, so the ghost, the
            // placement context and the delivery request all use the same neighbor.
            if (tile != hoveredTile && tile.Neighbors?.Count > 0) _currentRotationIndex = (_currentRotationIndex % tile.Neighbors.Count + tile.Neighbors.Count) % tile.Neighbors.Count;

            // The placement context is only rebuilt when the tile, the rotation or the selected
            // prefab changes, not every frame.
            if (tile != hoveredTile || CurrentRotationIndex != lastRotationIndex || !ReferenceEquals(hoveredContext?.Content, selectedStructurePrefab))
            {
                hoveredContext = tile != null && selectedStructurePrefab != null
                    ? selectedStructurePrefab.MakePlacementContext(tile, CurrentRotationIndex)
                    : null;
                lastRotationIndex = CurrentRotationIndex;
            }


            // Assigned only after the comparisons above, because they need the previous frame's
            // tile.
            hoveredTile = tile;

            // With no ghost nothing is drawn, but the hover state and context above are still kept
            // current for the input callbacks.
            if (ghost == null) return;

            // A tile that cannot hold the prefab hides the ghost and markers instead of showing
            // the ghost as invalid.
            if (!tile.CanHoldContent(selectedStructurePrefab))
            {
                ghost.SetActive(false);
                foreach (var sphere in outputDebugSpheres) sphere.SetActive(false);
                foreach (var sphere in inputDebugSpheres) sphere.SetActive(false);
                return;
            }

            ghost.SetActive(true);
            ghost.transform.position = hoveredTile.WorldPosition;

            // The fallback orientation, used when the tile has no neighbors or the direction to
            // the neighbor is degenerate.
            Quaternion worldRotation = hoveredTile.WorldRotation;

            if (hoveredTile.Neighbors != null && hoveredTile.Neighbors.Count > 0)
            {
                // The stored index is wrapped to this tile's neighbor count when the tile becomes
                // hovered, so the modulo leaves it as it is.
                int index = CurrentRotationIndex % hoveredTile.Neighbors.Count;
                var neighbor = hoveredTile.Neighbors[index];

                Vector3 normal = hoveredTile.Normal;
                // The direction to the chosen neighbor is taken in the sphere's local space,
                // turned into world space and flattened onto the tile's tangent plane. The ghost
                // then faces that neighbor while its up axis follows the tile normal.
                Vector3 localDir = (neighbor.LocalPosition - hoveredTile.LocalPosition).normalized;

                Vector3 baseDir = activeSphere.transform.TransformDirection(localDir);
                Vector3 tangentDir = Vector3.ProjectOnPlane(baseDir, normal).normalized;

                // A neighbor lying straight along the normal projects to zero, and LookRotation
                // needs a nonzero forward vector, so the fallback rotation is kept in that case.
                if (tangentDir != Vector3.zero)
                    worldRotation = Quaternion.LookRotation(tangentDir, normal);
            }

            ghost.transform.rotation = worldRotation;

            UpdateGhostMaterial(IsValidPlacement);
            ghost.transform.localScale = Vector3.one * hoveredTile.GetRadius();

            // Markers follow the context's output (red) and input (green) world positions. Unused
            // markers are hidden, and a context that is not an IOPlacementContext hides them all.
            if (hoveredContext is IOPlacementContext io)
            {
                for (int i = 0; i < outputDebugSpheres.Count; i++)
                {
                    if (i < io.Outputs.Count)
                    {
                        outputDebugSpheres[i].SetActive(true);
                        outputDebugSpheres[i].transform.position = io.Outputs[i].WorldPosition;
                    }
                    else
                    {
                        outputDebugSpheres[i].SetActive(false);
                    }
                }
                for (int i = 0; i < inputDebugSpheres.Count; i++)
                {
                    if (i < io.Inputs.Count)
                    {
                        inputDebugSpheres[i].SetActive(true);
                        inputDebugSpheres[i].transform.position = io.Inputs[i].WorldPosition;
                    }
                    else
                    {
                        inputDebugSpheres[i].SetActive(false);
                    }
                }
            }
            else
            {
                foreach (var sphere in outputDebugSpheres) sphere.SetActive(false);
                foreach (var sphere in inputDebugSpheres) sphere.SetActive(false);
            }
        }

        /// <summary>
        /// Any action whose name contains "secondary", ignoring case, removes content; other
        /// actions place. A second press while a hold is running cancels it instead of starting
        /// another.
        /// </summary>
        public void OnActionStarted(InputAction.CallbackContext context)
        {
            if (hoveredTile == null) return;

            if (actionInProgress)
            {
                OnActionCanceled(context);
                return;
            }

            // The action bar's hold lasts for the Input System's default hold time.
            float holdTime = InputSystem.settings.defaultHoldTime;

            bool remove = context.action.name.ToLower().Contains("secondary");
            // Placement needs a valid context and removal needs existing content; otherwise no
            // hold starts.
            if (!remove && !IsValidPlacement) return;
            if (remove && !hoveredTile.HasContent) return;

            actionInProgress = true;
            actionTile = hoveredTile;

            var icon = remove ? controller.RemoveIcon : controller.BuildIcon;
            var color = remove ? Color.red : Color.green;
            ActionBarEvents.RequestHold(holdTime, icon, color);
        }

        /// <summary>
        /// Also called from UpdateHover with a default context, which this method never reads.
        /// </summary>
        public void OnActionCanceled(InputAction.CallbackContext context)
        {
            ActionBarEvents.CancelHold();
            actionInProgress = false;
            actionTile = null;
        }

        public void OnActionPerformed(InputAction.CallbackContext context)
        {
            if (!actionInProgress) return;

            // The cursor left the starting tile between start and perform, so nothing is built or
            // removed.
            if (actionTile != hoveredTile)
            {
                actionInProgress = false;
                actionTile = null;
                ActionBarEvents.CancelHold();
                return;
            }

            // The tile may have changed since the hold began, so its content and the placement's
            // validity are checked again.
            bool remove = context.action.name.ToLower().Contains("secondary");

            if (remove)
            {
                if (hoveredTile != null && hoveredTile.HasContent)
                {
                    controller.RemoveAt(hoveredTile);
                }
            }
            else
            {
                if (hoveredTile != null && IsValidPlacement)
                {
                    // Uses the same rotation index that the ghost and the context were built with.
                    controller.PlaceCurrent(hoveredTile, CurrentRotationIndex);
                }
            }

            actionInProgress = false;
            actionTile = null;
            // The bar is completed only after acting; the early exits above cancel it instead.
            ActionBarEvents.CompleteHold();
        }

        public void OnRotate(InputAction.CallbackContext context)
        {
            // The axis value is truncated, so 1.0 gives 1, -1.0 gives -1 and 0.5 gives 0; the
            // setter then wraps the sum.
            int direction = (int)context.ReadValue<float>();
            // Shift reverses the step for keyboard and mouse input but not for a gamepad.
            if (!InputManager.Instance.IsGamepad && Keyboard.current.shiftKey.isPressed)
            {
                direction = -direction;
            }
            CurrentRotationIndex += direction;
        }

        public void ClearGhost()
        {
            if (ghost != null)
            {
                Object.Destroy(ghost);
                ghost = null;
            }
        }

        /// <summary>
        /// Instantiates the prefab and strips every MonoBehaviour and Collider so the copy is
        /// visual only. It then applies the valid tint and leaves the ghost hidden until
        /// UpdateHover shows it on a tile.
        /// </summary>
        private GameObject MakeGhost(NetworkTileContentBase structurePrefab)
        {
            ClearGhost();
            if (structurePrefab == null) return null;

            GameObject instance = Object.Instantiate(structurePrefab.gameObject);

            // Gather all MonoBehaviours (Components)
            var componentsToStrip = new System.Collections.Generic.List<Object>();
            componentsToStrip.AddRange(instance.GetComponentsInChildren<MonoBehaviour>());

            // Gather all Colliders
            componentsToStrip.AddRange(instance.GetComponentsInChildren<Collider>());

            // Destroy each component, including colliders
            foreach (Object obj in componentsToStrip)
            {
                Object.Destroy(obj);
            }

            // Update the ghost's material
            UpdateGhostMaterial(true, instance);

            // Set ghost GameObject reference
            ghost = instance;

            // Disable the ghost GameObject
            ghost.SetActive(false);

            return instance; // return the reference
        }

        private void UpdateGhostMaterial(bool isValid) => UpdateGhostMaterial(isValid, ghost);

        /// <summary>
        /// Swaps the material on every renderer under the instance; a null instance is ignored.
        /// </summary>
        private void UpdateGhostMaterial(bool isValid, GameObject ghostInstance)
        {
            if (ghostInstance == null) return;
            var mat = isValid ? ghostMaterial : ghostInvalidMaterial;

            Renderer[] renderers = ghostInstance.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
                r.material = mat;
        }
    }

}
