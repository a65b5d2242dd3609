/*
 * Holds serializable parameters for Noise.Evaluate, which multiplies frequency by lacunarity and
 * amplitude by persistence at each octave. For example, scale 1, lacunarity 2, persistence 0.5 and
 * 4 octaves sample at frequencies 1, 2, 4 and 8 with weights 1, 0.5, 0.25 and 0.125.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [System.Serializable]
    public class NoiseSettings
    {
        [Tooltip("An offset for the noise sampling, allowing you to get different noise patterns (like a world seed).")]
        public Vector3 offset;

        [Tooltip("Controls the overall scale of the noise features. Larger values = smaller, more frequent features.")]
        public float scale = 1.0f;

        [Tooltip("How many layers of noise to stack. More octaves add more detail.")]
        [Range(1, 8)] public int octaves = 4;

        [Tooltip("How much detail is added with each octave. (Frequency multiplier)")]
        [Range(1f, 4f)] public float lacunarity = 2f;

        [Tooltip("How much each octave contributes to the overall shape. (Amplitude multiplier)")]
        [Range(0f, 1f)] public float persistence = 0.5f;

        [Tooltip("A multiplier for the final noise value to control the height of mountains and depth of canyons.")]
        public float strength = 0.5f;

        public NoiseSettings() { }
        /// <summary>
        /// Copies all six fields; Vector3 is a struct, so the offset is copied as a value.
        /// </summary>
        public NoiseSettings(NoiseSettings source)
        {
            this.scale = source.scale;
            this.octaves = source.octaves;
            this.lacunarity = source.lacunarity;
            this.persistence = source.persistence;
            this.strength = source.strength;
            this.offset = source.offset;
        }
    }
}
