/*
 * Has one input and no outputs, and its PushItem accepts and discards every stack by returning an
 * empty one.
 */
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory
{
    public class ItemSink : IOStructure
    {
        public override int InputTileCount => 1;
        public override int OutputTileCount => 0;

        public override ItemStack PushItem(ItemStack incomingStack)
        {
            // Destroys the item
            return ItemStack.Empty();
        }
    }
}
