/*
 * Junction merging three input neighbors into one output.
 */
namespace ZenleVia.PlanetFactory
{
    public class ConveyorMerger : ConveyorJunction
    {
        public override int InputTileCount => 3;
        public override int OutputTileCount => 1;
    }
}
