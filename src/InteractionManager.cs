/*
 * Casts the mouse ray from the chosen camera and caches the hit and the hovered tile, so every
 * caller in the same frame shares them; LateUpdate clears both for the next frame. Update uses the
 * hit to track which planet is under the cursor. It raises the unhovered event for the old planet
 * before the hovered event for the new one, and selects a planet on a left click. The instance is
 * a singleton that is found on first use.
 */
using UnityEngine;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine.InputSystem;
using ZenleVia.UnityUtils.Input;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Handles mouse and world interaction with hex tiles and structures.
    /// </summary>
    public class InteractionManager : MonoBehaviour
    {
        public event System.Action<NetworkPlanet> OnSelectedPlanetChanged;
        public NetworkPlanet SelectedPlanet
        {
            get => _selectedPlanet;
            set
            {
                if (_selectedPlanet != value)
                {
                    _selectedPlanet = value;
                    OnSelectedPlanetChanged?.Invoke(_selectedPlanet);
                }
            }
        }

        public event System.Action<NetworkPlanet> OnPlanetHovered;
        public event System.Action<NetworkPlanet> OnPlanetUnhovered;

        private static InteractionManager _instance;
        /// <summary>
        /// Defaults to every layer.
        /// </summary>
        [SerializeField] private LayerMask interactionLayerMask = ~0;

        private HexTile lastHoveredTile;
        private NetworkPlanet lastHoveredPlanet;
        /// <summary>
        /// Null before the frame's first cast and after a miss, so a miss is cast again on the next
        /// call within the same frame.
        /// </summary>
        private RaycastHit? lastHit;
        private Camera cam;
        private NetworkPlanet _selectedPlanet;

        public static InteractionManager Instance
        {
            get
            {
                // Outside play mode this returns null, so callers at editor time get no instance.
                if (!Application.isPlaying) return null;

                if (_instance == null)
                    _instance = FindFirstObjectByType<InteractionManager>();

                return _instance;
            }
        }

        void Awake()
        {
            // A second instance destroys its whole GameObject and leaves the first one in place.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
        }

        void Start()
        {
            // Keeps a camera that was given through SetCamera before Start; otherwise uses the
            // main camera.
            if (cam == null)
                cam = Camera.main;
        }

        void Update()
        {
            NetworkPlanet currentHoveredPlanet = null;

            if (GetHit(out var hit))
            {
                if (hit.collider.TryGetComponent<NetworkPlanet>(out var planet))
                {
                    currentHoveredPlanet = planet;
                    // Clicking the planet that is already selected changes nothing.
                    if (planet != SelectedPlanet)
                    {
                        if (Mouse.current.leftButton.wasPressedThisFrame)
                            SelectedPlanet = planet;
                    }
                }
            }

            if (currentHoveredPlanet != lastHoveredPlanet)
            {
                if (lastHoveredPlanet != null) OnPlanetUnhovered?.Invoke(lastHoveredPlanet);
                if (currentHoveredPlanet != null) OnPlanetHovered?.Invoke(currentHoveredPlanet);
                lastHoveredPlanet = currentHoveredPlanet;
            }
        }

        void LateUpdate()
        {
            lastHoveredTile = null;
            lastHit = null;
        }

        public bool GetHoveredTile(HexSphere.HexSphere activeSphere, out HexTile tile)
        {
            if (!GetHit(out RaycastHit hit))
            {
                tile = null;
                return false;
            }
            // The tile is cached for the rest of the frame, so later calls return it whichever
            // sphere they pass.
            return (tile = lastHoveredTile ??= activeSphere.GetClosestTile(hit.point)) != null;
        }

        public bool GetHit(out RaycastHit hit)
        {
            lastHit ??= RaycastFromMouse();

            if (lastHit == null)
            {
                hit = default;
                return false;
            }

            hit = lastHit.Value;
            return true;
        }

        public void SetCamera(Camera camera) => cam = camera;

        private RaycastHit? RaycastFromMouse()
        {
            // Without a camera no ray is cast, so every query reports no hit.
            if (cam == null) return null;

            Vector2 mousePosition = Mouse.current.position.ReadValue();
            Ray ray = cam.ScreenPointToRay(mousePosition);

            return Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, interactionLayerMask) ? hit : null;
        }
    }
}
