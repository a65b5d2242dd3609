/*
 * Holds a tile on behalf of a structure that is still being delivered. Placement rules,
 * coexistence checks and placement contexts all come from the structure prefab, while placing,
 * rotating and neighbour changes do nothing. Removing the proxy cancels its delivery on the
 * server.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public class PendingStructureProxy : ITileContent
    {
        private readonly Structure prefab;
        private readonly StructureDeliveryArgs args;

        public TileContentID StructureID { get; }

        public HexTile ParentTile { get; }

        public PlacementContext Context { get; }

        public StructureDeliveryArgs DeliveryArgs => args;
        public PlacementRules PlacementRules => prefab.PlacementRules;

        public PendingStructureProxy(TileContentID id, HexTile tile, Structure prefab, PlacementContext ctx, StructureDeliveryArgs args)
        {
            StructureID = id;
            ParentTile = tile;
            this.prefab = prefab;
            Context = ctx;
            this.args = args;
        }

        /// <summary>
        /// The prefab is passed as the self argument, so the check runs as if the finished
        /// structure already stood here.
        /// </summary>
        public bool CanCoexist(ITileContent self, ITileContent other) => prefab.CanCoexist(prefab, other);
        public bool CanPlace(PlacementContext ctx) => prefab.CanPlace(ctx);

        public void Place(PlacementContext ctx)
        {

        }

        public void OnRemove()
        {
            // Clients skip this step, so only the server calls the delivery manager.
            if (NetworkManager.Singleton.IsServer)
                StructureDeliveryManager.Instance.CancelDelivery(args.DeliveryId);
        }

        public void RotateToNeighbor(int index) { }

        public PlacementContext MakePlacementContext(HexTile tile, int rotationIndex) => prefab.MakePlacementContext(tile, rotationIndex);

        public void OnNeighborTileChanged(HexTile neighborTile)
        {
        }
    }
}
