// Stand-in for UnityEngine.InputSystem.InputAction (Input System package): an action with phases, callbacks, value and bindings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public sealed class InputAction
    {
        /// <summary>
        /// The Input System's InputAction has a public constructor taking a name, type, binding and
        /// interactions, but this stub has none, so name, type, interactions and bindings can be
        /// set only through serialized data.
        /// </summary>
        [field: SerializeField] public string name { get; private set; }
        [field: SerializeField] public InputActionType type { get; private set; } = InputActionType.Button;
        [field: SerializeField] public string interactions { get; private set; } = "";
        [field: SerializeField] public List<InputBinding> bindings { get; private set; } = new List<InputBinding>();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        // Runtime state (not serialized).
        InputValue value;             // value last seen by the state machine
        bool blockedUntilRelease;     // a button held when the action was enabled does not trigger
        float startTime;
        bool parsed, hold;
        float holdDuration = -1f;

        public void Enable()
        {
            if (enabled) return;
            InputSystem.Touch();
            enabled = true;
            phase = InputActionPhase.Waiting;
            value = default;
            blockedUntilRelease = type == InputActionType.Button && Current().IsActuated;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            var was = phase;
            enabled = false;
            phase = InputActionPhase.Disabled;
            InputSystem.enabledActions.Remove(this);
            if (was == InputActionPhase.Started || was == InputActionPhase.Performed)
                Raise(canceled, InputActionPhase.Canceled, default);
            value = default;
        }

        public TValue ReadValue<TValue>() where TValue : struct => enabled ? Current().As<TValue>() : default;

        public bool IsPressed() => enabled && Current().Magnitude >= InputSystem.ButtonPressPoint;

        internal void ResetSilently()
        {
            enabled = false;
            phase = InputActionPhase.Disabled;
            value = default;
        }

        void Parse()
        {
            if (parsed) return;
            parsed = true;
            foreach (var raw in (interactions ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string s = raw.Trim();
                int paren = s.IndexOf('(');
                string kind = (paren >= 0 ? s.Substring(0, paren) : s).Trim();
                // Only the hold interaction is recognised; any other interaction the Input System
                // supports, such as tap or press, is skipped, so the action behaves as if it had
                // none.
                if (!kind.Equals("hold", StringComparison.OrdinalIgnoreCase)) continue;
                hold = true;
                if (paren < 0) continue;
                foreach (var p in s.Substring(paren + 1).TrimEnd(')').Split(','))
                {
                    var kv = p.Split('=');
                    // Of the hold parameters only duration is read; pressPoint, which the Input
                    // System's Hold also accepts, is ignored and the global press point is used.
                    if (kv.Length == 2 && kv[0].Trim().Equals("duration", StringComparison.OrdinalIgnoreCase)
                        && float.TryParse(kv[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float d))
                        holdDuration = d;
                }
            }
        }

        // The most actuated of the bound controls.
        InputValue Current()
        {
            Parse();
            InputValue best = default;
            foreach (var b in bindings ?? (IEnumerable<InputBinding>)Array.Empty<InputBinding>())
            {
                var v = b.Read();
                if (v.Magnitude > best.Magnitude || (best.Magnitude == 0f && v.IsVector && !best.IsVector)) best = v;
            }
            return best;
        }

        // Runs the action's state machine against the current control state (called by InputSystem.Update).
        internal void Evaluate()
        {
            if (!enabled) return;
            var now = Current();
            bool actuated = now.Magnitude >= InputSystem.ButtonPressPoint;

            if (!actuated) blockedUntilRelease = false;
            if (hold)
            {
                if (blockedUntilRelease) return;
                if (!actuated)
                {
                    if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                    {
                        phase = InputActionPhase.Waiting;
                        value = now;
                        Raise(canceled, InputActionPhase.Canceled, now);
                    }
                    return;
                }
                if (phase == InputActionPhase.Waiting)
                {
                    phase = InputActionPhase.Started;
                    startTime = Time.time;
                    value = now;
                    Raise(started, InputActionPhase.Started, now);
                }
                float duration = holdDuration >= 0f ? holdDuration : InputSystem.settings.defaultHoldTime;
                if (enabled && phase == InputActionPhase.Started && Time.time - startTime >= duration - 1e-4f)
                {
                    phase = InputActionPhase.Performed;
                    Raise(performed, InputActionPhase.Performed, now);
                }
                return;
            }

            switch (type)
            {
                case InputActionType.Button:
                    if (phase == InputActionPhase.Waiting && actuated && !blockedUntilRelease)
                        StartAndPerform(now);
                    else if (phase == InputActionPhase.Performed && !actuated)
                    {
                        value = now;
                        phase = InputActionPhase.Waiting;
                        Raise(canceled, InputActionPhase.Canceled, now);
                    }
                    break;
                case InputActionType.Value:
                    if (now.Magnitude > 0f)
                    {
                        if (phase == InputActionPhase.Waiting)
                            StartAndPerform(now);
                        else if (phase == InputActionPhase.Performed && !now.Equals(value))
                        {
                            value = now;
                            Raise(performed, InputActionPhase.Performed, now);
                        }
                    }
                    else if (phase == InputActionPhase.Performed || phase == InputActionPhase.Started)
                    {
                        value = now;
                        phase = InputActionPhase.Waiting;
                        Raise(canceled, InputActionPhase.Canceled, now);
                    }
                    break;
                case InputActionType.PassThrough:
                    if (!now.Equals(value))
                    {
                        value = now;
                        phase = InputActionPhase.Performed;
                        Raise(performed, InputActionPhase.Performed, now);
                    }
                    break;
            }
        }

        // Started then Performed in one step, unless a Started listener disabled or reset the action.
        void StartAndPerform(InputValue now)
        {
            value = now;
            phase = InputActionPhase.Started;
            Raise(started, InputActionPhase.Started, now);
            if (!enabled || phase != InputActionPhase.Started) return;
            phase = InputActionPhase.Performed;
            Raise(performed, InputActionPhase.Performed, now);
        }

        // Listeners that throw are logged and the rest still run, as in Unity.
        void Raise(Action<CallbackContext> handlers, InputActionPhase p, InputValue v)
        {
            if (handlers == null) return;
            var ctx = new CallbackContext(this, p, v);
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(ctx); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        public override string ToString() => name;

        public readonly struct CallbackContext
        {
            readonly InputValue value;

            internal CallbackContext(InputAction action, InputActionPhase phase, InputValue value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            /// <summary>
            /// The Input System's CallbackContext also carries control, time, startTime and
            /// duration, which this stub does not provide.
            /// </summary>
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => value.As<TValue>();
        }
    }

    // A control or action value: a float (x) or a Vector2.
    internal readonly struct InputValue : IEquatable<InputValue>
    {
        public readonly Vector2 V;
        public readonly bool IsVector;
        public InputValue(Vector2 v, bool isVector) { V = v; IsVector = isVector; }
        public float Magnitude => IsVector ? V.magnitude : Math.Abs(V.x);
        public bool IsActuated => Magnitude >= InputSystem.ButtonPressPoint;
        public bool Equals(InputValue o) => V.x == o.V.x && V.y == o.V.y;
        public override bool Equals(object o) => o is InputValue v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(V.x, V.y);

        public T As<T>() where T : struct
        {
            object r;
            // The Input System throws when a value is read as a type other than its own, but this
            // stub reads a Vector2 value as float by returning its magnitude, and a float value as
            // Vector2 by returning it as (x, 0).
            if (typeof(T) == typeof(Vector2)) r = V;
            else if (typeof(T) == typeof(float)) r = IsVector ? V.magnitude : V.x;
            else throw new InvalidOperationException($"Cannot read value of type {typeof(T).Name} from an input value");
            return (T)r;
        }
    }
}
