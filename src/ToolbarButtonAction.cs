/*
 * Base class for click behaviours added to toolbar buttons. Setup wires PerformAction to the
 * button's click event when a button is given.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
	public abstract class ToolbarButtonAction : MonoBehaviour
	{
		public abstract void PerformAction();

		public virtual void Setup(ToolbarButton button)
		{
			if (button != null)
				button.onClick.AddListener(PerformAction);
		}
	}
}
