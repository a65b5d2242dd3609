/*
 * Tile feature exposing which item a deposit yields and its richness, both set in the inspector,
 * as read-only properties.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ResourceFeature : TileFeature
    {
        [SerializeField] private ItemDefinition resourceType;
        public ItemDefinition ResourceItem => resourceType;

        [SerializeField] private float richness = 1f;
        public float Richness => richness;
    }
}
