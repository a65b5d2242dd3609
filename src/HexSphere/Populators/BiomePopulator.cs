/*
 * Base for assets that fill a tile with objects; subclasses spawn their objects, then pass the
 * root object to RegisterToPlanet, which wraps it as planet foliage.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere.Populators
{
    public abstract class BiomePopulator : ScriptableObject
    {
        public abstract void Populate(HexTile tile, NetworkPlanet planet, System.Random rng);

        protected void RegisterToPlanet(GameObject foliage, HexTile tile)
        {
            var planetFoliage = new PlanetFoliage(foliage);
            planetFoliage.Place(planetFoliage.MakePlacementContext(tile, 0));
        }
    }
}
