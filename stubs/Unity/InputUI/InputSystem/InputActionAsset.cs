// Stand-in for UnityEngine.InputSystem.InputActionAsset and InputActionMap (Input System package): maps of actions loaded from JSON.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        [SerializeField] private List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps ??= new List<InputActionMap>();

        // "Map/Action" or "Action" (first match over the maps); names ignore case.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched here, while Unity also finds actions by ID, and a null name
            // gives null where Unity throws.
            InputAction found = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash >= 0) found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else if (actionNameOrId != null) found = actionMaps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            return found;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Matches names only; Unity also accepts a map ID.
            var map = actionMaps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return map;
        }
    }

    [Serializable]
    public sealed class InputActionMap
    {
        [field: SerializeField] public string name { get; private set; }
        [SerializeField] private List<InputAction> actions = new List<InputAction>();

        // True while any of its actions is enabled.
        public bool enabled => Actions.Any(a => a.enabled);

        internal List<InputAction> Actions => actions ??= new List<InputAction>();

        internal InputAction FindAction(string actionName) =>
            Actions.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));

        public void Enable() { foreach (var a in Actions) a.Enable(); }
        public void Disable() { foreach (var a in Actions) a.Disable(); }

        public override string ToString() => name;
    }
}
