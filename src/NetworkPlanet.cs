/*
 * Networked planet that gathers its planet components (those on the GameObject, followed by two
 * built in code), indexes them by concrete type and initializes each one in Awake. On spawn the
 * server picks a random seed into a synced NetworkVariable. Generation then runs from the change
 * callback, or directly on a client that finds the seed already set. One RNG per component is
 * derived from the seed in array order, so peers get matching streams only while their component
 * order matches.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using ZenleVia.PlanetFactory.HexSphere;
using Unity.Netcode;
using UnityEngine;
using ZenleVia.Logging;

namespace ZenleVia.PlanetFactory {
    [RequireComponent(typeof(HexSphere.HexSphere), typeof(PlanetDamageManager))]
    public class NetworkPlanet : NetworkBehaviour {
        /// <summary>
        /// Zero stands for no seed yet, so a client spawning before the seed arrives leaves
        /// generation to the change callback.
        /// </summary>
        private readonly NetworkVariable<int> seed = new(0);

        // Initialized components
        [SerializeField] private PlanetResourceGenerator.ResourceConfig[] resourceConfigs;
        private IPlanetComponent[] planetComponents;
        /// <summary>
        /// Keyed by exact runtime type, so GetPlanetComponent&lt;T&gt; finds a component only when
        /// T is its concrete class, and a second component of the same type replaces the first.
        /// </summary>
        private readonly Dictionary<Type, IPlanetComponent> planetComponentsLookup = new();

        // Seeding
        private System.Random rootRng;
        private System.Random[] componentRngs;

        public HexSphere.HexSphere HexSphere { get; private set; }
        public PlanetContentManager ContentManager { get; private set; }
        public PlanetDamageManager DamageManager { get; private set; }

        public T GetPlanetComponent<T>() where T : IPlanetComponent {
            if (!planetComponentsLookup.TryGetValue(typeof(T), out IPlanetComponent component))
                throw new KeyNotFoundException($"Planet component of type {typeof(T)} not found.");

            return (T)component;
        }

        private void Awake() {
            planetComponents = GetComponents<IPlanetComponent>().Concat(CreateRuntimeComponents()).ToArray();
            foreach (var c in planetComponents) {
                planetComponentsLookup[c.GetType()] = c;
            }

            // These properties are filled before any InitializeComponent call, so components such
            // as PlanetResourceGenerator can read planet.HexSphere while initializing.
            HexSphere = GetPlanetComponent<HexSphere.HexSphere>();
            ContentManager = GetPlanetComponent<PlanetContentManager>();
            DamageManager = GetPlanetComponent<PlanetDamageManager>();

            foreach (var c in planetComponents) {
                c.InitializeComponent(this);
            }
        }

        private IPlanetComponent[] CreateRuntimeComponents() {
            return new IPlanetComponent[] {
                new PlanetContentManager(),
                new PlanetResourceGenerator(resourceConfigs)
            };
        }

        protected override void OnNetworkPostSpawn() {
            base.OnNetworkPostSpawn();

            // Subscribe
            seed.OnValueChanged += OnSeedChanged;

            // Server-side planet generation
            if (IsServer) {
                // The subscription above comes first, so this assignment's change event runs
                // generation on the server too.
                seed.Value = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            }
            else {
                // Client-side generation (seed already synced)
                if (seed.Value != 0) {
                    GenerateWithSeed(seed.Value);
                }
                // A client may spawn this planet after the player manager, so the lookup is rebuilt.
                PlayerManager.Instance.BuildPlayerLookup();
            }
        }
        
        public override void OnNetworkDespawn() {
            base.OnNetworkDespawn();
            
            seed.OnValueChanged -= OnSeedChanged;
        }

        private void OnSeedChanged(int previous, int current) { // Handles OnValueChanged event for seed NetworkVariable
            GenerateWithSeed(current);
        }

        private void GenerateWithSeed(int s) {
            rootRng = new System.Random(s);
            componentRngs = new System.Random[planetComponents.Length];

            // Pre-generate RNGs for each component to ensure consistent generation across server and clients
            for (int i = 0; i < planetComponents.Length; i++) {
                // All seeds are drawn from the root before any component generates, so draws made
                // inside one component never shift another's seed.
                componentRngs[i] = new System.Random(rootRng.Next());
            }

            for (int i = 0; i < planetComponents.Length; i++) {
                planetComponents[i].GenerateComponent(componentRngs[i], IsServer);
                DLogger.LogDev($"Generated component {planetComponents[i].GetType().Name} with seed {componentRngs[i].Next()}");
            }
        }
    }
}
