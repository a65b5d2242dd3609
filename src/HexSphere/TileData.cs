/*
 * A mutable per-tile record filled by HexSphereGenerator, whose ReassignTileIds renumbers ID and
 * NeighbourIds; the constructor creates the empty lists the generator fills.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class TileData
    {
        public int ID;
        public Vector3 CenterPosition;
        public List<Vector3> CornerVertices;
        public List<int> NeighbourIds;
        public float Height;
        public BiomeDefinition Biome;

        public TileData()
        {
            CornerVertices = new();
            NeighbourIds = new();
            Height = 0;
        }
    }
}
