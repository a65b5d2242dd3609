// Stand-in for UnityEngine.InputSystem.InputBinding (Input System package): a control path (or composite with parts) and its display string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding
    {
        // A control path ("<Keyboard>/b") or, with parts, a composite name ("2DVector", "1DAxis").
        [field: SerializeField] public string path { get; set; }
        [field: SerializeField] public string name { get; set; }
        /// <summary>
        /// Unity keeps composite parts as separate bindings that follow the composite in a flat
        /// list, not nested here.
        /// </summary>
        [field: SerializeField] public List<InputBinding> parts { get; set; }

        internal bool isComposite => parts != null && parts.Count > 0;

        // "<Keyboard>/b" shows "B"; a composite joins its parts (a 2D vector as up/left/down/right: "W/A/S/D").
        public string ToDisplayString()
        {
            if (!isComposite) return ControlDisplayName(path);
            var order = new[] { "up", "left", "down", "right", "negative", "positive" };
            return string.Join("/", parts.OrderBy(p => { int i = Array.IndexOf(order, p.name?.ToLowerInvariant()); return i < 0 ? order.Length : i; })
                .Select(p => p.ToDisplayString()));
        }

        /// <summary>
        /// Builds the name from the path's last segment, while Unity takes control display names
        /// from device layouts.
        /// </summary>
        internal static string ControlDisplayName(string controlPath)
        {
            if (string.IsNullOrEmpty(controlPath)) return "";
            string last = controlPath.Substring(controlPath.LastIndexOf('/') + 1);
            switch (last.ToLowerInvariant())
            {
                case "leftbutton": return "LMB";
                case "rightbutton": return "RMB";
                case "middlebutton": return "MMB";
                case "escape": return "Esc";
            }
            if (last.Length == 1) return last.ToUpperInvariant();
            var sb = new StringBuilder();
            for (int i = 0; i < last.Length; i++)
            {
                char c = last[i];
                if (i == 0) sb.Append(char.ToUpperInvariant(c));
                else if (char.IsUpper(c)) sb.Append(' ').Append(c);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        // The binding's current value from the device stand-in.
        internal InputValue Read()
        {
            if (!isComposite) return InputDevice.ReadPath(path);
            string kind = (path ?? "").Split('(')[0].Trim().ToLowerInvariant();
            var all = parts;
            float Part(string partName) => all.Where(p => string.Equals(p.name, partName, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Read().Magnitude).DefaultIfEmpty(0f).Max();
            switch (kind)
            {
                case "2dvector":
                case "vector2":
                case "dpad":
                {
                    var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                    return new InputValue(v.sqrMagnitude > 1f ? v.normalized : v, true);
                }
                case "1daxis":
                case "axis":
                    return new InputValue(new Vector2(Part("positive") - Part("negative"), 0f), false);
                default:
                    return default;
            }
        }
    }
}
