/*
 * Toolbar button behaviour that toggles the camera manager's mode on each click. Its Setup only
 * adds the base click listener.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
	public class CameraModeAction : ToolbarButtonAction
	{
		public override void Setup(ToolbarButton button)
		{
			base.Setup(button);
		}

		public override void PerformAction()
		{
			CameraManager.Instance.ToggleMode();
		}
	}
}
