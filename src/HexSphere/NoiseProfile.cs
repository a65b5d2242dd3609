/*
 * Holds three serialized noise settings for height, temperature and moisture. Each property
 * returns a fresh copy, so callers can change the returned settings without altering the asset.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [CreateAssetMenu(fileName = "NoiseProfile", menuName = "Scriptable Objects/NoiseProfile")]
    public class NoiseProfile : ScriptableObject
    {
        [SerializeField] private NoiseSettings heightNoise;
        [SerializeField] private NoiseSettings temperatureNoise;
        [SerializeField] private NoiseSettings moistureNoise;

        public NoiseSettings HeightNoise => new(heightNoise);
        public NoiseSettings TemperatureNoise => new(temperatureNoise);
        public NoiseSettings MoistureNoise => new(moistureNoise);
    }
}
