// Stand-in for UnityEngine.InputSystem.InputSystem and InputSettings (Input System package): settings and the per-frame input update.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputSettings
    {
        public float defaultHoldTime { get; set; } = 0.4f;
    }

    public static class InputSystem
    {
        internal const float ButtonPressPoint = 0.5f;
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        static readonly List<Action> pending = new List<Action>();

        public static InputSettings settings { get; } = new InputSettings();

        static InputSystem()
        {
            EngineLoop.BeforeUpdate += Update;
            EngineLoop.OnReset += Reset;
        }

        // Ensures the frame hooks are installed.
        internal static void Touch() { }

        internal static void Queue(Action inputEvent)
        {
            lock (pending) pending.Add(inputEvent);
        }

        // Processes queued device input and runs the enabled actions (the engine loop calls this every frame before Update).
        public static void Update()
        {
            Keyboard.current.BeginFrame();
            Mouse.current.BeginFrame();
            EvaluateAll();
            while (true)
            {
                Action next;
                lock (pending)
                {
                    if (pending.Count == 0) break;
                    next = pending[0];
                    pending.RemoveAt(0);
                }
                next();
                EvaluateAll();
            }
        }

        static void EvaluateAll()
        {
            foreach (var a in enabledActions.ToArray()) a.Evaluate();
        }

        // Fresh state between tests: no pending input, nothing held, every action disabled without callbacks.
        static void Reset()
        {
            lock (pending) pending.Clear();
            foreach (var a in enabledActions.ToArray()) a.ResetSilently();
            enabledActions.Clear();
            Keyboard.current.ResetState();
            Mouse.current.ResetState();
            settings.defaultHoldTime = 0.4f;
        }
    }
}
