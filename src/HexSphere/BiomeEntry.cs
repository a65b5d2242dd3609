using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    /// <summary>
    /// A biome on a planet and its share of the tiles, in percent.
    /// </summary>
    [Serializable]
    public class BiomeEntry
    {
        public BiomeDefinition Biome;
        [Range(0f, 100f)] public float Percentage;
    }
}
