/*
 * Resource collector that can be placed on any tile. While it is working, it spins its arm at 180
 * degrees per second and its saw three times faster, at 540, both around their local up axes. Its
 * remaining overrides only call the base initializers and return its type name.
 */
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class WoodCutter : ResourceCollector
	{
		[SerializeField] private Transform armTransform;
		[SerializeField] private Transform sawTransform;

		protected override bool IsOnValidTile()
		{
			return true;	// Can be placed on any tile
		}

		protected override void Update()
		{
			base.Update();

			if (!IsWorking) return;

			float speed = 180.0f;
			
			armTransform.Rotate(Vector3.up, speed * Time.deltaTime, Space.Self);
			sawTransform.Rotate(Vector3.up, speed * 3.0f * Time.deltaTime, Space.Self);
		}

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
			return nameof(WoodCutter);
		}
	}
}
