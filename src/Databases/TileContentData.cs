/*
 * Holds the serialized definition of a placeable tile content type: its identity, display text and
 * category, and the prefabs used for network spawning, drop-pod delivery and placement preview.
 * TileContentDatabase keys these by ID and indexes them by InternalName. Only the ID can be
 * changed after loading, through an internal setter.
 */
using System;
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public class TileContentData
    {
        [Header("Identity")]
        [SerializeField, ReadOnlyField] 
        private TileContentID id;
        public TileContentID ID { get => id; internal set => id = value; }
        
        [SerializeField] 
        private string internalName;
        public string InternalName => internalName;

        [Header("Display")]
        [SerializeField] 
        private string displayName;
        public string DisplayName => displayName;
        
        [SerializeField] 
        private string description;
        public string Description => description;

        [SerializeField] 
        private TileContentCategory category;
        public TileContentCategory Category => category;

        [SerializeField] 
        private Sprite icon;
        public Sprite Icon => icon;

        [Header("Placement & Network")]
        [Tooltip("Time in seconds it take to deliver this building"), SerializeField]
        private float deliveryTime = 5.0f;
        public float DeliveryTime => deliveryTime;

        [Tooltip("The actual object to spawn over the network"), SerializeField]
        private NetworkTileContentBase prefab;
        public NetworkTileContentBase Prefab => prefab;
        [SerializeField]
        private GameObject dropPodPrefab;
        /// <summary>
        /// Falls back to the network prefab's GameObject when no separate drop-pod prefab is set.
        /// </summary>
        public GameObject DropPodPrefab => dropPodPrefab == null ? prefab.gameObject : dropPodPrefab;

        [Tooltip("The transparent/hologram visual used while choosing location"), SerializeField]
        private GameObject placementGhostPrefab;
        public GameObject PlacementGhostPrefab => placementGhostPrefab;

        /// <summary>
        /// Starts at ID 0, which TileContentDatabase.RegisterStructureData rejects, so a real ID
        /// must be assigned before registering.
        /// </summary>
        public TileContentData()
        {
            ID = 0;
        }
    }
}
