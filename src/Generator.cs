/*
 * Produces only while its single fuel input holds items, and uses up one unit of that buffer per
 * Produce call.
 */
namespace ZenleVia.PlanetFactory
{
    public class Generator : Factory
    {
        public override int InputTileCount => 1; // Fuel input

        protected override bool CanProduce()
        {
            return inputBuffers[0].quantity > 0 && base.CanProduce();
        }

        protected override void Produce()
        {
            ConsumeFromInput(0, 1);
        }
    }
}
