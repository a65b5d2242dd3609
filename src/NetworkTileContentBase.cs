using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public abstract class NetworkTileContentBase : NetworkBehaviour, INetworkedTileContent
	{
		/// <summary>
		/// The id is only synced once the object spawns; _id holds it until then.
		/// </summary>
		private NetworkVariable<TileContentID> _netID = new();
		private TileContentID _id;

		[field: SerializeField]
		public PlacementRules PlacementRules { get; protected set; }

		/// <summary>
		/// Setting this writes the NetworkVariable, which only the server may do.
		/// </summary>
		public TileContentID ID { get => _netID.Value; private set => _netID.Value = value; }
		public HexTile ParentTile { get; protected set; }
		public int FacingNeighborIndex { get; protected set; } = -1;

		public void Initialize(TileContentID id)
		{
			_id = id;
		}

		public virtual void Place(PlacementContext ctx)
		{
			// A null context returns without placing anything.
			if (ctx == null) return;

			ParentTile = ctx.Tile;

			// Spawn the network object under the planet
			if (ctx.Tile.Planet != null)
			{
				// The object has to be spawned before TrySetParent can reparent it under the
				// network planet.
				NetworkObject.Spawn(false);
				NetworkObject.TrySetParent(ctx.Tile.Planet.transform);
				ID = _id; // Sync tile data for getting it later
			}

			transform.localPosition = ctx.Tile.LocalPosition;

			float radius = ctx.Tile.GetRadius();

			// Scale the content
			transform.localScale = Vector3.one * radius;

			// Face towards a neighbor index (default -1 falls back to tile rotation)
			int neighborCount = ctx.Tile.Neighbors != null ? ctx.Tile.Neighbors.Count : 0;
			// The modulo wraps large indices, for example 7 with 6 neighbors gives 1; a negative
			// index stays negative and falls back to the tile rotation.
			int faceIndex = neighborCount > 0 ? (ctx.FacingNeighborIndex % neighborCount) : 0;
			RotateToNeighbor(faceIndex);

			OnPlaced(ctx);

			// Add this content to the tile
			ParentTile.AddContent(this);

			//Tell the clients to do the same
			SetParentClientRpc(ctx.Tile.Data.ID, ctx.Tile.Planet.OwnerClientId, transform.localPosition, transform.localRotation, radius);
		}

		/// <summary>
		/// Clients get the final transform from the server instead of recomputing it.
		/// </summary>
		[Rpc(SendTo.NotServer)]
		private void SetParentClientRpc(int tileID, ulong ownerID, Vector3 localPosition, Quaternion localRotation, float scale)
		{
			StartCoroutine(WaitAndSetParent(tileID, ownerID, localPosition, localRotation, scale));
		}

		private IEnumerator WaitAndSetParent(int tileID, ulong ownerID, Vector3 localPosition, Quaternion localRotation, float scale)
		{
			NetworkPlanet planet;

			// Polls once per frame until the owner's planet and enough tiles exist locally,
			// because the RPC can arrive before the planet has replicated.
			do
			{
				planet = PlayerManager.Instance.GetPlayerPlanet(ownerID);

				// Stops if this content is destroyed while waiting.
				if (this == null) yield break;

				yield return null;
			} while (planet == null || planet.HexSphere.Tiles == null || planet.HexSphere.Tiles.Count() <= tileID);

			if (planet.HexSphere.TryGetTile(tileID, out HexTile tile))
			{
				ParentTile = tile;
				ParentTile.AddContent(this);

				transform.SetLocalPositionAndRotation(localPosition, localRotation);
				transform.localScale = Vector3.one * scale;
			}
		}

		protected virtual void OnPlaced(PlacementContext ctx) { }

		public virtual void OnRemove() { }

		public virtual void OnNeighborTileChanged(HexTile neighborTile) { }

		/// <summary>
		/// Rotates this tile content to face the neighbor at the given index. An index without a neighbor aligns it to the tile rotation.
		/// </summary>
		/// <param name="index"></param>
		public virtual void RotateToNeighbor(int index)
		{
			FacingNeighborIndex = index; //Save what the neighbor index is for saving later

			if (ParentTile == null)
				return;

			if (ParentTile.Neighbors != null && index >= 0 && index < ParentTile.Neighbors.Count)
			{
				HexTile neighbor = ParentTile.Neighbors[index];

				Vector3 normal = ParentTile.Normal;                    // planet up / surface normal
				Vector3 dir = (neighbor.WorldPosition - ParentTile.WorldPosition).normalized;

				// Project onto the tangent plane so roll stays stable
				dir = Vector3.ProjectOnPlane(dir, normal).normalized;

				// A neighbor lying straight along the normal projects to zero length, so the
				// current rotation is kept.
				if (dir != Vector3.zero)
					transform.rotation = Quaternion.LookRotation(dir, normal);
			}
			else
			{
				// fallback: align to tile rotation
				transform.rotation = ParentTile.WorldRotation;
			}
		}

		public virtual bool CanPlace(HexTile tile)
		{
			if (this.PlacementRules == null)
				return true;

			//Creates a context with this tiles currently "facing" neighbor index
			return PlacementRules.CanPlace(new (tile, this, FacingNeighborIndex)) && tile.CanHoldContent(this);
		}

		public virtual bool CanPlace(PlacementContext ctx)
		{
			if (this.PlacementRules == null)
				return true;

			// Uses ctx.Content rather than this, so the check covers whatever the context carries.
			return PlacementRules.CanPlace(ctx) && ctx.Tile.CanHoldContent(ctx.Content);
		}

		public virtual bool CanCoexist(ITileContent self, ITileContent other)
		{
			if (this.PlacementRules == null)
				return true;

			return PlacementRules.CanCoexist(self, other);
		}

		public virtual PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
		{
			return new PlacementContext(tile, this, rotationIndex);
		}

		public override void OnNetworkDespawn()
		{
			base.OnNetworkDespawn();
			//When this gets despawned it means the host/server has removed this content from the planet
			ParentTile?.RemoveContent(this);
		}
	}
}
