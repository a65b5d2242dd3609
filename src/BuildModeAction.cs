/*
 * Toolbar button behaviour that enters or leaves build mode through the local player's BuildMode
 * component. It does nothing when there is no local player.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
	public class BuildModeAction : ToolbarButtonAction
	{
		public override void PerformAction()
		{
			NetworkPlayer player = PlayerManager.Instance.GetLocalPlayer();
			if (player == null) return;

			if (player.TryGetComponent(out BuildMode buildMode))
			{
				buildMode.PushOrExit(null);
			}
		}
	}
}
