/*
 * Switches the input action map while the terminal console is open: opening it selects the "UI"
 * map, and closing it restores the map that InputManager reports as previous. The handler is
 * subscribed only while this component is enabled.
 */
using ZenleVia.UnityUtils.Input;
using ZenleVia.Util.UniTerminal;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class UniTerminalInputMapSwitcher : MonoBehaviour
    {
        private void OnEnable()
        {
            UniTerminal.OnConsoleToggled += OnConsoleToggled;
        }

        private void OnDisable()
        {
            UniTerminal.OnConsoleToggled -= OnConsoleToggled;
        }

        private void OnConsoleToggled(bool open)
        {
            if (open)
            {
                InputManager.Instance.SwitchActionMap("UI");
            }
            else
            {
                InputManager.Instance.SwitchActionMap(InputManager.Instance.PreviousActionMap.name);
            }
        }
    }
}
