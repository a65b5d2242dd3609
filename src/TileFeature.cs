/*
 * Tile content type with nothing beyond NetworkTileContentBase. Its overrides call the base
 * initializers and return its type name.
 */
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class TileFeature : NetworkTileContentBase
	{
		protected override void __initializeVariables()
		{
			base.__initializeVariables();
		}

		protected override void __initializeRpcs()
		{
			base.__initializeRpcs();
		}

		protected internal override string __getTypeName()
		{
			return nameof(TileFeature);
		}
	}
}
