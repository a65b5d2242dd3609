/*
 * Holds the serialized definition of an item type and, through the WeaponItemData subclass, the
 * extra combat, visual and audio settings of weapons. Unity fills the private fields from assets,
 * and read-only properties expose them. Only the ID has a setter, and it is internal, so the
 * owning database can assign it. ItemDatabase keys items by ItemID and indexes them by
 * InternalItemName, and GetAudioResource resolves a sound for a weapon event from the serialized
 * mapping list.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using ZenleVia.UnityUtils.Common;
using System;
using System.Collections.Generic;
using UnityEngine;
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine.Audio;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public class ItemData
    {
        /// <summary>
        /// Marked ReadOnlyField, so code changes it through the internal ItemID setter below.
        /// </summary>
        [SerializeField, ReadOnlyField]
        private ItemID id;
        public ItemID ItemID { get => id; internal set => id = value; }

        [Tooltip("Unique ID for commands (e.g. 'iron_ore'). Auto-formatted."), SerializeField]
        private string internalItemName;
        public string InternalItemName => internalItemName;
        [Header("Item Properties")]
        [SerializeField]
        private ItemCategories itemCategories;
        public ItemCategories Categories => itemCategories;
        [SerializeField]
        private int maxStackSize = 10;
        public int MaxStackSize => maxStackSize;

        [SerializeField]
        private string name;
        public string Name => name;
        [SerializeField, TextArea]
        private string description;
        public string Description => description;
        [Header("Visuals/FX")]
        [SerializeField]
        private Sprite icon;
        public Sprite Icon => icon;
        [SerializeField]
        private GameObject worldModelPrefab;
        public GameObject WorldModelPrefab => worldModelPrefab;

        /// <summary>
        /// Leaves the ID at 0, which ItemDatabase.RegisterItemData rejects as invalid, so an item
        /// made this way needs a real ID before registration.
        /// </summary>
        public ItemData()
        {
            ItemID = 0;
        }
        /// <summary>
        /// Sets the displayed fields but not internalItemName, which stays null, or maxStackSize,
        /// which keeps its initializer value of 10.
        /// </summary>
        public ItemData(ItemCategories categories, ItemID id, string name, string description, Sprite icon, GameObject worldModelPrefab)
        {
            itemCategories = categories;
            this.id = id;
            this.name = name;
            this.description = description;
            this.icon = icon;
            this.worldModelPrefab = worldModelPrefab;
        }
    }

    [Serializable]
    public class WeaponItemData : ItemData
    {
        [Header("Weapon Properties")]
        [SerializeField, Range(1, 10)]
        private int damage = 1;
        public int Damage => damage;
        /// <summary>
        /// Radius in tile steps from the hit tile: 0 hits only that tile, and 2 reaches the
        /// neighbours of neighbours.
        /// </summary>
        [SerializeField, Range(0, 5), Tooltip("0 = immediate tile, 1 = closest neighbors, etc")]
        private int weaponAOE = 0;
        public int WeaponAOE => weaponAOE;

        [SerializeField, Range(0, 100)]
        private float projectileSpeed = 10;
        public float ProjectileSpeed => projectileSpeed;
        [Space, SerializeField, Tooltip("Whether or not the damage falls off on further neighbors. Minimum damage = 1")]
        private bool damageFalloff = true;
        public bool DamageFalloff => damageFalloff;
        [SerializeField, Tooltip("The amount of falloff per step. Minimum damage = 1")]
        private float falloffStrength = .1f;
        public float FalloffStrength => falloffStrength;
        [Header("Weapon Visuals/FX")]
        [SerializeField]
        private GameObject projectilePrefab;
        public GameObject ProjectilePrefab => projectilePrefab;
        [SerializeField]
        private GameObject hitFXPrefab;
        public GameObject HitFXPrefab => hitFXPrefab;
        [Header("Weapon Audio")]
        [SerializeField] private WeaponAudioMapping[] weaponAudioMappings = new WeaponAudioMapping[0];

        public WeaponItemData() : base() { }
        /// <summary>
        /// Fixes the category to Weapon, while projectile speed, falloff settings, prefabs and
        /// audio keep their field defaults.
        /// </summary>
        public WeaponItemData(
            ItemID id, string name, string description, Sprite icon, GameObject worldModelPrefab, int damage, int weaponAOE
            ) : base(ItemCategories.Weapon, id, name, description, icon, worldModelPrefab)
        {
            this.damage = damage;
            this.weaponAOE = weaponAOE;
        }

        [Serializable]
        public struct WeaponAudioMapping
        {
            public WeaponAudioType resourceType;
            public AudioResource audioResource;
        }

        public enum WeaponAudioType
        {
            Fire,
            Hit,
            Cancel
        }

        /// <summary>
        /// Gathers each mapping whose type matches and hands the list to PickRandom, or returns
        /// null when none match, including when the array is empty. For example, two Fire entries
        /// and one Hit entry give a two-item list for Fire and null for Cancel.
        /// </summary>
        public AudioResource GetAudioResource(WeaponAudioType audioType)
        {
            List<AudioResource> audioResources = new();
            foreach (var mapping in weaponAudioMappings)
            {
                if (mapping.resourceType == audioType)
                {
                    audioResources.Add(mapping.audioResource);
                }
            }
            return audioResources.Count > 0 ? audioResources.PickRandom() : null;
        }
    }
}
