/*
 * Structure subtype with no behaviour of its own. Its overrides only call the base initializers
 * and return its type name.
 */
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class Reinforcement : Structure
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
			return nameof(Reinforcement);
		}
	}
}
