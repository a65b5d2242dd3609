using System;

namespace ZenleVia.PlanetFactory
{
    public interface IPlanetComponent
    {
        /// <summary>
        /// Called with the owning planet so the component can hold on to it.
        /// </summary>
        void InitializeComponent(NetworkPlanet planet);

        /// <summary>
        /// Default no-op, so implementers only override this when they generate content from the
        /// shared rng.
        /// </summary>
        public void GenerateComponent(Random rng, bool isServer)
        {
            // Default implementation can be empty if no generation logic is needed
        }
    }
}
