/*
 * Creates planets on the server and keeps a registry of them around the origin. On network spawn,
 * the server creates and spawns the hub planet at the minimum orbit distance and publishes it
 * through a network variable, which HubPlanet resolves on any peer. Each new planet gets a random
 * orbit radius that keeps clear of every registered planet's orbit, along with a random orbit
 * duration and a starting angle, all handed to its PlanetMotion. Because registered planets feed
 * the clearance check, later planets avoid earlier ones. The registry is emptied on despawn.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections.Generic;

namespace ZenleVia.PlanetFactory
{
    public class PlanetManager : NetworkBehaviour
    {
        public static PlanetManager Instance { get; private set; }

        [Header("Planet Prefabs")]
        [SerializeField] private NetworkPlanet hubPlanetPrefab;
        [SerializeField] private NetworkPlanet playerPlanetPrefab;

        [Header("Planet Orbit Settings")]
        [SerializeField] private float planetOrbitMinDistance = 30f;
        [SerializeField] private float planetOrbitMaxDistance = 250f;
        [SerializeField] private float planetOrbitDistanceBuffer = 10f;

        [Space, Tooltip("Orbit time in seconds")]
        [SerializeField] private Vector2 planetOrbitDurationRange = new(400, 600);

        /// <summary>
        /// Only planets in this set count toward orbit clearance, and CreatePlanet adds each planet
        /// it makes.
        /// </summary>
        private readonly HashSet<NetworkPlanet> managedPlanets = new();

        private readonly NetworkVariable<NetworkObjectReference> hubPlanetNetObj = new();
        private NetworkPlanet _hubPlanet;
        public NetworkPlanet HubPlanet
        {
            get
            {
                // Resolves lazily and caches the result. Because of the Unity null check, a
                // destroyed planet is looked up again from the network variable. The getter
                // returns null until the referenced object exists on this peer.
                if (!_hubPlanet && hubPlanetNetObj.Value.TryGet(out NetworkObject netObj))
                {
                    if (netObj.TryGetComponent(out NetworkPlanet planet))
                    {
                        _hubPlanet = planet;
                    }
                }

                return _hubPlanet;
            }
        }

        private void Awake()
        {
            // A second manager destroys its own GameObject and leaves the existing Instance in
            // place.
            if (Instance != null && Instance != this)
                Destroy(gameObject);
            else
                Instance = this;
        }

        private Vector3 GetValidOrbitPosition()
        {
            Vector3 position = Vector3.zero;

            List<(float orbit, float radius)> planetMetadata = new();
            foreach (NetworkPlanet planet in managedPlanets)
            {
                PlanetMotion planetMotion = planet.GetComponent<PlanetMotion>();
                ZenleVia.PlanetFactory.HexSphere.HexSphere hexSphere = planet.GetComponent<ZenleVia.PlanetFactory.HexSphere.HexSphere>();

                planetMetadata.Add((planetMotion.OrbitDistance, hexSphere.Radius));
            }

            bool isValid = false;
            int iterationCap = 100;
            int i = 0;

            // Tries up to 100 random radii. If none of them clears every existing orbit, the
            // returned position stays at Vector3.zero.
            while (!isValid && i < iterationCap)
            {
                float orbitDistance = Random.Range(planetOrbitMinDistance, planetOrbitMaxDistance);

                isValid = true;
                foreach ((float orbit, float radius) in planetMetadata)
                {
                    // A candidate must differ from each existing orbit by at least twice that
                    // planet's radius plus the buffer. With radius 5 and buffer 10, an existing
                    // orbit at 100 rejects 115 (gap 15 < 20) but accepts 125.
                    if (Mathf.Abs(orbitDistance - orbit) < (radius * 2) + planetOrbitDistanceBuffer)
                    {
                        isValid = false;
                        break;
                    }
                }

                if (isValid)
                {
                    float randomAngle = Random.Range(0f, 360f);
                    position = new Vector3(
                        orbitDistance * Mathf.Cos(randomAngle * Mathf.Deg2Rad),
                        0f,
                        orbitDistance * Mathf.Sin(randomAngle * Mathf.Deg2Rad)
                    );
                }

                i += 1;
            }

            return position;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (IsServer)
            {
                // Clean up any old hub planet reference
                hubPlanetNetObj.Reset(default);
                // Clients never create the hub; they learn of it through hubPlanetNetObj.
                CreateCorePlanet();
            }
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();

            managedPlanets.Clear();

            _hubPlanet = null;
        }

        public NetworkPlanet CreatePlayerPlanet()
        {
            // Unlike the hub, the returned planet is not spawned on the network here.
            return CreatePlanet(playerPlanetPrefab, -1);
        }

        private void CreateCorePlanet()
        {
            NetworkPlanet hubPlanet = CreatePlanet(hubPlanetPrefab, planetOrbitMinDistance);

            hubPlanet.NetworkObject.Spawn();
            hubPlanetNetObj.Value = hubPlanet.NetworkObject;
        }

        private NetworkPlanet CreatePlanet(NetworkPlanet prefab, float orbitDistance = -1)
        {
            if (!IsServer)
            {
                Debug.LogError("Only the server can create planets.");
                return null;
            }

            NetworkPlanet planet = Instantiate(prefab);

            PlanetMotion planetMotion = planet.GetComponent<PlanetMotion>();
            Vector3 startingPosition = GetValidOrbitPosition();

            // A negative distance means the random radius is used. The hub passes the minimum
            // distance instead, so only its starting angle comes from the random position.
            if (orbitDistance < 0)
            {
                orbitDistance = startingPosition.magnitude;
            }

            // Atan2 gives the start angle in radians, which is the unit PlanetMotion samples in.
            float standardAngle = Mathf.Atan2(startingPosition.z, startingPosition.x);
            float orbitDuration = Random.Range(planetOrbitDurationRange.x, planetOrbitDurationRange.y);
            // One full turn per orbit duration: a 500-second orbit gives 2π/500 ≈ 0.0126 radians
            // per second.
            float orbitSpeed = Mathf.PI * 2 / orbitDuration;

            planetMotion.InitializeOrbit(orbitDistance, orbitSpeed, standardAngle);

            RegisterPlanet(planet);

            return planet;
        }

        public void RegisterPlanet(NetworkPlanet planet)
        {
            managedPlanets.Add(planet);
        }

        public void UnregisterPlanet(NetworkPlanet planet)
        {
            managedPlanets.Remove(planet);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            DrawGizmoCircle(planetOrbitMinDistance);

            Gizmos.color = Color.red;
            DrawGizmoCircle(planetOrbitMaxDistance);
        }

        private void DrawGizmoCircle(float radius)
        {
            Vector3 v0 = Vector3.zero, v1 = Vector3.zero;

            // Fifty-one points, the last equal to the first, draw fifty segments that close the
            // circle.
            for (int i = 0; i <= 50; i += 1)
            {
                float angle = ((float)i / 50) * Mathf.PI * 2;
                v0 = (new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle))) * radius;

                if (i > 0)
                {
                    Gizmos.DrawLine(v1, v0);
                }

                v1 = v0;
            }
        }
    }
}
