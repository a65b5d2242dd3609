using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    /// <summary>
    /// Fractal noise built from Unity's 2D Perlin noise.
    /// </summary>
    public static class Noise
    {
        /// <summary>
        /// Evaluates a point in 3D space using 2 separate 2D Perlin noise functions.
        /// </summary>
        public static float Evaluate(Vector3 point, NoiseSettings settings)
        {
            float noiseValue = 0;
            float frequency = settings.scale; // Initial frequency based on the overall scale
            float amplitude = 1;
            // Sum of amplitudes; with 4 octaves and persistence 0.5 it is 1 + 0.5 + 0.25 + 0.125 =
            // 1.875.
            float maxValue = 0; // Used to normalize the result

            // Each octave samples at lacunarity times the previous frequency and persistence times
            // the previous amplitude.
            for (int i = 0; i < settings.octaves; i++)
            {
                // Sample two orthogonal 2D planes
                float xy = Mathf.PerlinNoise((point.x + settings.offset.x) * frequency, (point.y + settings.offset.y) * frequency);
                float yz = Mathf.PerlinNoise((point.y + settings.offset.y) * frequency, (point.z + settings.offset.z) * frequency);

                // Combine the results. We average them and remap them to -1 to 1.
                float value = ((xy + yz) / 2.0f) * 2.0f - 1.0f;

                noiseValue += value * amplitude;
                maxValue += amplitude; // Keep track of the maximum possible value

                frequency *= settings.lacunarity;
                amplitude *= settings.persistence;
            }

            // Normalize the noise value to the -1 to 1 range
            float normalizedResult = noiseValue / maxValue;

            // Apply a final strength multiplier
            return normalizedResult * settings.strength;
        }
    }
}
