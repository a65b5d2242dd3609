// The host's part, as the Unity player and the project's scenes would hold it: builds the boot scene and the game
// scene in code, steps frames, and hosts or serves once the game scene is up.
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime;

namespace ZenleVia.PlanetFactory.Example
{
    /// <summary>
    /// Add parks every new root object, inactive, in the static roots list, and ActivateAll wakes
    /// and empties that list. Each scene builder must therefore end with ActivateAll, or its roots
    /// stay hidden until the next scene's builder activates them.
    /// </summary>
    public static class GameHost
    {
        /// <summary>Registers the game scene's builder and opens the boot scene.</summary>
        public static void Boot()
        {
            // Both builders are registered before the boot scene loads, so a builder exists for
            // whichever index is loaded; nothing here loads the game scene.
            SceneManager.RegisterSceneBuilder((int)SceneIndexes.Boot, BuildBootScene);
            SceneManager.RegisterSceneBuilder((int)SceneIndexes.Game, BuildGameScene);
            SceneManager.LoadScene((int)SceneIndexes.Boot);
        }

        public static void BuildBootScene()
        {
            // The action asset is set while the InputManager's object is still inactive, so the
            // field is filled before ActivateAll turns it on.
            Set(Add<InputManager>("InputManager"), "inputActions", Load<InputActionAsset>("InputActions"));
            Add<UserCredentials>("UserCredentials");
            Add<Bootstrapper>("Bootstrapper");
            ActivateAll();
        }

        public static void BuildGameScene()
        {
            var network = Add<NetworkManager>("NetworkManager");
            // With ConnectionApproval on, Netcode asks for an approval decision for each
            // connecting client; the transport and the three handlers all sit on the
            // NetworkManager's own object.
            network.NetworkConfig.NetworkTransport = network.gameObject.AddComponent<UnityTransport>();
            network.NetworkConfig.ConnectionApproval = true;
            network.gameObject.AddComponent<ClientConnectionHandler>();
            network.gameObject.AddComponent<ConnectionApprovalHandler>();
            network.gameObject.AddComponent<NetworkShutdownHandler>();

            var planets = AddNetworked<PlanetManager>("PlanetManager");
            // The prefab's root GameObject is loaded and its NetworkPlanet taken, since the field
            // holds the component, not the object.
            Set(planets, "hubPlanetPrefab", Load<GameObject>("Prefabs/HubPlanet").GetComponent<NetworkPlanet>());
            Set(planets, "playerPlanetPrefab", Load<GameObject>("Prefabs/PlayerPlanet").GetComponent<NetworkPlanet>());
            Set(AddNetworked<PlayerManager>("PlayerManager"), "playerPrefab", Load<GameObject>("Prefabs/Player").GetComponent<NetworkPlayer>());
            AddNetworked<WeaponManager>("WeaponManager");
            Set(AddNetworked<StructureDeliveryManager>("StructureDeliveryManager"), "hologramMaterial", Load<Material>("Materials/Hologram"));

            Add<InteractionManager>("InteractionManager");
            var camera = Add<Camera>("Main Camera");
            // With no rotation the camera looks along +z, so from z = -60 it faces the origin from
            // 60 units away.
            camera.transform.position = new Vector3(0, 0, -60);
            camera.gameObject.AddComponent<CameraManager>();
            Add<AudioManager>("AudioManager");
            Add<ParticleManager>("ParticleManager");

            // Binding stores each behaviour as an assembly-qualified type name string.
            Set(Add<ToolbarUI>("Toolbar"), "defaultToolbarBindings", new[]
            {
                Binding("Build", "Build", typeof(BuildModeAction)),
                Binding("Attack", "Attack", typeof(AttackModeAction)),
                Binding("Camera", "CameraMode", typeof(CameraModeAction)),
            });

            var actionBar = Add<ActionBar>("ActionBar");
            // Fill hangs under ActionBar and Icon under Fill; children are not listed as roots and
            // become active along with their root.
            var actionImage = Add<Image>("Fill", actionBar);
            Add<Image>("Icon", actionImage);
            Set(actionBar, "actionImage", actionImage);

            var highlight = Add<PlanetHighlightUI>("PlanetHighlight");
            var frame = Add<Image>("Frame", highlight);
            Set(highlight, "highlightContainer", frame.GetComponent<RectTransform>());
            Set(highlight, "highlightImage", frame);
            Set(highlight, "planetNameText", Add<TextMeshProUGUI>("Name", frame));
            Set(highlight, "planetInfoText", Add<TextMeshProUGUI>("Info", frame));

            Add<UniTerminalInputMapSwitcher>("UniTerminalInputMapSwitcher");
            ActivateAll();
        }

        /// <summary>Starts a host as the menu's Host button does, or a dedicated server.</summary>
        public static void Start(bool server)
        {
            // Finds the handler in the game scene, so this must only run once GameSceneUp is true;
            // before that the handler is null and the call throws.
            var handler = UnityEngine.Object.FindFirstObjectByType<ClientConnectionHandler>();
            if (server) handler.StartServer();
            else handler.StartHost();
        }

        /// <summary>Steps frames until the condition holds; false when maxFrames pass first.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames = 600)
        {
            // The condition is checked before every step. With the default of 600, at most 600
            // frames run and the condition is read up to 601 times; with maxFrames 0 it is read
            // once.
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                EngineLoop.Step();
            }
            return condition();
        }

        /// <summary>
        /// Only the game scene builds a ClientConnectionHandler, so its presence marks that scene
        /// as built.
        /// </summary>
        public static bool GameSceneUp => UnityEngine.Object.FindFirstObjectByType<ClientConnectionHandler>() != null;

        public static T Load<T>(string key) => Addressables.LoadAssetAsync<T>(key).Result;

        /// <summary>
        /// Writes the member by name through AssetJson.SetField, private fields included. A ready
        /// value is stored as given, and an unknown name only logs a warning.
        /// </summary>
        public static void Set(object target, string field, object value) => AssetJson.SetField(target, field, value);

        static ToolbarUI.DefaultToolbarBinding Binding(string name, string action, Type behaviour) => new()
        {
            name = name,
            inputActionName = action,
            behaviourType = behaviour.AssemblyQualifiedName,
        };

        static readonly List<GameObject> roots = new();

        /// <summary>Adds a component on a new object; root objects wait inactive until the scene is laid out, as a
        /// loading scene's objects get their serialized fields before Awake.</summary>
        static T Add<T>(string name, Component parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            else { go.SetActive(false); roots.Add(go); }
            // Reuses a component the new object already has, such as its Transform, rather than
            // adding a second one.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static T AddNetworked<T>(string name) where T : Component
        {
            var component = Add<T>(name);
            component.gameObject.AddComponent<NetworkObject>();
            return component;
        }

        static void ActivateAll()
        {
            foreach (var go in roots) go.SetActive(true);
            roots.Clear();
        }
    }
}
