// Stand-in for the Input System's devices and controls (Keyboard, Mouse, ButtonControl, Vector2Control) plus the device stand-in API for hosts and tests.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    // Device stand-in API: InputDevice.Press/Release/SetValue by control path ("<Keyboard>/b", "<Mouse>/leftButton",
    // "<Mouse>/position", "<Mouse>/scroll/y"), or the same on a control (Keyboard.current.shiftKey.Press()).
    // All input is queued and takes effect in the next frame's input update (EngineLoop.Step, or InputSystem.Update()).
    public abstract class InputDevice
    {
        readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public static void Press(string controlPath) => Button(controlPath).Press();
        public static void Release(string controlPath) => Button(controlPath).Release();
        public static void SetValue(string controlPath, Vector2 value) => Vector(controlPath, out _).SetValue(value);
        public static void SetValue(string controlPath, float value)
        {
            var c = Vector(controlPath, out string component);
            InputSystem.Queue(() => c.Apply(component == "y" ? new Vector2(c.value.x, value) : new Vector2(value, component == "x" ? c.value.y : 0f)));
        }

        static ButtonControl Button(string path) =>
            Resolve(path, out _) as ButtonControl ?? throw new ArgumentException($"'{path}' is not a button control of the device stand-in");

        static Vector2Control Vector(string path, out string component) =>
            Resolve(path, out component) as Vector2Control ?? throw new ArgumentException($"'{path}' is not a Vector2 control of the device stand-in");

        internal abstract InputControl CreateControl(string controlName);

        internal InputControl GetControl(string controlName)
        {
            if (controls.TryGetValue(controlName, out var c)) return c;
            c = CreateControl(controlName);
            if (c != null) controls[controlName] = c;
            return c;
        }

        internal void BeginFrame() { foreach (var c in controls.Values) c.BeginFrame(); }
        internal void ResetState() { foreach (var c in controls.Values) c.ResetState(); }

        // "<Keyboard>/b" -> the keyboard's b control; "<Mouse>/scroll/y" -> scroll with component "y".
        internal static InputControl Resolve(string path, out string component)
        {
            component = null;
            if (string.IsNullOrEmpty(path) || path[0] != '<') return null;
            int close = path.IndexOf('>');
            if (close < 0) return null;
            string layout = path.Substring(1, close - 1).ToLowerInvariant();
            var segments = path.Substring(close + 1).Trim('/').Split('/');
            InputDevice device = layout switch
            {
                "keyboard" => Keyboard.current,
                "mouse" or "pointer" => Mouse.current,
                _ => null,
            };
            if (device == null || segments.Length == 0 || segments[0].Length == 0) return null;
            if (segments.Length > 1) component = segments[1].ToLowerInvariant();
            return device.GetControl(segments[0]);
        }

        internal static InputValue ReadPath(string path)
        {
            var c = Resolve(path, out string component);
            if (c == null) return default;
            var v = c.value;
            if (!c.isVector) return new InputValue(v, false);
            return component switch
            {
                "x" => new InputValue(new Vector2(v.x, 0f), false),
                "y" => new InputValue(new Vector2(v.y, 0f), false),
                _ => new InputValue(v, true),
            };
        }
    }

    public abstract class InputControl
    {
        internal Vector2 value;
        internal abstract bool isVector { get; }
        internal virtual void BeginFrame() { }
        internal virtual void ResetState() => value = default;
    }

    public class ButtonControl : InputControl
    {
        internal override bool isVector => false;

        public bool isPressed { get; private set; }
        /// <summary>
        /// The Input System's ButtonControl also offers wasReleasedThisFrame, which this stub
        /// lacks.
        /// </summary>
        public bool wasPressedThisFrame { get; private set; }

        // Device stand-in: press/release this button (queued until the next input update).
        public void Press() => InputSystem.Queue(() => Set(true));
        public void Release() => InputSystem.Queue(() => Set(false));

        void Set(bool down)
        {
            if (down == isPressed) return;
            isPressed = down;
            value = new Vector2(down ? 1f : 0f, 0f);
            if (down) wasPressedThisFrame = true;
        }

        internal override void BeginFrame() { wasPressedThisFrame = false; }
        internal override void ResetState() { base.ResetState(); isPressed = false; BeginFrame(); }
    }

    public class Vector2Control : InputControl
    {
        readonly bool resetEachFrame;
        internal Vector2Control(bool resetEachFrame) { this.resetEachFrame = resetEachFrame; }
        internal override bool isVector => true;

        public Vector2 ReadValue() => value;

        // Device stand-in: set this control's value (queued until the next input update). Mouse delta and scroll go
        // back to zero in the frame after.
        public void SetValue(Vector2 v) => InputSystem.Queue(() => Apply(v));

        internal void Apply(Vector2 v) => value = v;
        internal override void BeginFrame() { if (resetEachFrame) value = default; }
    }

    public class Keyboard : InputDevice
    {
        static Keyboard instance;
        /// <summary>
        /// The Input System gives null here when no keyboard is connected, but this stub always
        /// creates and returns a keyboard on first use, so callers' null checks never take effect.
        /// </summary>
        public static Keyboard current { get { InputSystem.Touch(); return instance ??= new Keyboard(); } }

        /// <summary>
        /// In the Input System shiftKey is its own control that counts as pressed when either shift
        /// key is down, but this stub returns the left shift key, so pressing right shift does not
        /// press it.
        /// </summary>
        public ButtonControl shiftKey => Key("leftShift");
        public ButtonControl qKey => Key("q");
        public ButtonControl eKey => Key("e");

        ButtonControl Key(string keyName) => (ButtonControl)GetControl(keyName);

        // Any key name is a key; "shift", "ctrl" and "alt" are the left ones.
        internal override InputControl CreateControl(string controlName)
        {
            string n = controlName.ToLowerInvariant();
            if (n == "shift" || n == "ctrl" || n == "alt") return GetControl("left" + n);
            return new ButtonControl();
        }
    }

    public class Mouse : InputDevice
    {
        static Mouse instance;
        public static Mouse current { get { InputSystem.Touch(); return instance ??= new Mouse(); } }

        // Screen pixels, bottom-left origin.
        public Vector2Control position => (Vector2Control)GetControl("position");
        /// <summary>
        /// The Input System's Mouse also exposes scroll, delta and middleButton properties; this
        /// stub reaches those controls only by path, through GetControl.
        /// </summary>
        public ButtonControl leftButton => (ButtonControl)GetControl("leftButton");
        public ButtonControl rightButton => (ButtonControl)GetControl("rightButton");

        internal override InputControl CreateControl(string controlName) => controlName.ToLowerInvariant() switch
        {
            "position" => new Vector2Control(false),
            "delta" or "scroll" => new Vector2Control(true),
            "leftbutton" or "rightbutton" or "middlebutton" or "forwardbutton" or "backbutton" => new ButtonControl(),
            _ => null,
        };
    }
}
