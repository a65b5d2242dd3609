// Stand-in for UnityEngine.GUI (Unity engine): immediate-mode buttons that react to the mouse stand-in.
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class GUI
    {
        // True when the left mouse button went down this frame inside the rect (GUI space: top-left origin).
        public static bool Button(Rect position, string text)
        {
            var mouse = Mouse.current;
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame) return false;
            Vector2 p = mouse.position.ReadValue();
            return position.Contains(new Vector2(p.x, Screen.height - p.y));
        }
    }
}
