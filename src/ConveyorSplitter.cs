/*
 * Junction passing one input out to three output neighbors in turn.
 */
namespace ZenleVia.PlanetFactory
{
    public class ConveyorSplitter : ConveyorJunction
    {
        public override int InputTileCount => 1;
        public override int OutputTileCount => 3;
    }
}
