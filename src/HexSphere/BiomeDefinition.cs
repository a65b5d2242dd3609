/*
 * Biome asset holding its surface material, populator, neighbor constraints, tile health and
 * damage settings, height range, and the climate targets and spread that BiomeAssigner scores
 * tiles against. Equality and hashing use the lowercased asset name, so assets named alike
 * ignoring case count as the same biome as dictionary keys.
 */
using System.Collections.ObjectModel;
using ZenleVia.PlanetFactory.HexSphere.Populators;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    /// <summary>
    /// Represents a biome type in the game, containing properties for generation, population, and constraints.
    /// </summary>
    [CreateAssetMenu(fileName = "BiomeDefinition", menuName = "PlanetFactory/Biome Definition")]
    public class BiomeDefinition : ScriptableObject
    {
        [Header("Visualization")]
        [Tooltip("Material used for the submesh of this biome.")]
        [SerializeField] private Material surfaceMaterial;

        [Tooltip("Logic for populating this biome (Trees, Rocks, etc).")]
        [SerializeField] private BiomePopulator populator;

        [Header("Constraints")]
        [SerializeField] private BiomeDefinition[] allowedNeighbors;

        [Header("Gameplay")]
        [Tooltip("Default health of tiles in this biome.")]
        [SerializeField] private int tileDefaultHealth = 3;

        [Tooltip("Is this biome damageable?")]
        [SerializeField] private bool isDamageable = true;

        [Header("Generation")]
        [SerializeField] private Vector2Int biomeHeightRange = new Vector2Int(1, 2);

        [Header("Biome Conditions")]
        [field: SerializeField, Range(0f, 1f)] public float Temperature { get; private set; } = 0.5f;
        [field: SerializeField, Range(0f, 1f)] public float Moisture { get; private set; } = 0.5f;
        /// <summary>
        /// Over its 0.1–2 range, BiomeAssigner multiplies this by 4 and rounds, giving 1 to 8 seeds
        /// per biome.
        /// </summary>
        [field: SerializeField, Range(0.1f, 2f)] public float Spread { get; private set; } = 1f;

        private string _id = null;
        public int TileDefaultHealth => tileDefaultHealth;
        public bool IsDamageable => isDamageable;
        public Material SurfaceMaterial => surfaceMaterial;
        public BiomePopulator Populator => populator;
        public Vector2Int BiomeHeightRange => biomeHeightRange;
        /// <summary>
        /// Each access wraps the serialized array in a new read-only view, so callers cannot modify
        /// the array through this property.
        /// </summary>
        public ReadOnlyCollection<BiomeDefinition> AllowedNeighbors => new ReadOnlyCollection<BiomeDefinition>(allowedNeighbors);

        private string ID
        {
            get
            {
                // The lowercased name is computed on first use and cached, so a rename after that
                // is not reflected.
                if (string.IsNullOrEmpty(_id))
                {
                    _id = this.name.ToLowerInvariant();
                }
                return _id;
            }
        }

        public override bool Equals(object other) => other is BiomeDefinition b && b.ID == ID;

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
