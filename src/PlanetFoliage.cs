/*
 * Wraps an existing foliage GameObject as plain, non-networked tile content. Placing it only
 * records the tile and registers with it, removing it deactivates the object, and every placement
 * and coexistence check passes.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class PlanetFoliage : ITileContent
	{
		private readonly GameObject foliageInstance;

		public HexTile ParentTile { get; private set; }

		/// <summary>
		/// Never assigned in this class, so it stays null.
		/// </summary>
		public PlacementRules PlacementRules { get; private set; }

		public PlanetFoliage(GameObject foliageInstance)
		{
			this.foliageInstance = foliageInstance;
		}

		public void Place(PlacementContext ctx)
		{
			ParentTile = ctx.Tile;
			ParentTile.AddContent(this);
		}

		public void OnRemove()
		{
			// The object is hidden only once Place has set a tile; removal before placement leaves
			// it active.
			if (ParentTile != null)
				foliageInstance.SetActive(false);
		}

		// Foliage doesn't need to rotate itself to neighbours
		public void RotateToNeighbor(int index) { }

		public void OnNeighborTileChanged(HexTile neighborTile) { }

		public bool CanPlace(PlacementContext ctx) => true; // Foliage can always be placed

		public bool CanCoexist(ITileContent self, ITileContent other) => true; //Foliage can always overlap with other content

		public PlacementContext MakePlacementContext(HexTile tile, int rotationIndex) => new PlacementContext(tile, this, rotationIndex);
	}
}
