// Stand-in for UnityEngine.Events.UnityEvent and UnityAction (Unity engine): runtime listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        // Calls the listeners present when invoked, in the order they were added.
        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l?.Invoke();
        }
    }
}
