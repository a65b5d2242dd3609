/*
 * Toolbar button behaviour that enters or leaves attack mode through the local player's AttackMode
 * component. It does nothing when there is no local player yet.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
	public class AttackModeAction : ToolbarButtonAction
	{
		public override void PerformAction()
		{
			NetworkPlayer player = PlayerManager.Instance.GetLocalPlayer();
			if (player == null) return;

			if (player.TryGetComponent(out AttackMode attackMode))
			{
				attackMode.PushOrExit(null);
			}
		}
	}
}
