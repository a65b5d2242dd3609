using ZenleVia.PlanetFactory.Databases;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Example factory that converts one item into another.
    /// Extend from this class to create recipe-based factories.
    /// </summary>
    public class ProcessingFactory : Factory
    {
        /// <summary>
        /// Exactly one input tile must hold an item before a recipe is looked up.
        /// </summary>
        public override int InputTileCount => 1;

        /// <summary>
        /// Production is left entirely to the base recipe behaviour.
        /// </summary>
        protected override void Produce() => base.Produce();
    }
}
