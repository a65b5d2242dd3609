/*
 * Declares a factory variant that takes input from two tiles.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class AssemblingFactory : Factory
    {
        public override int InputTileCount => 2;
    }
}
