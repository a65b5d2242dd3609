// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): attachment to a GameObject, enabled state.

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool lcAwoken, lcEnabled, lcStarted;
        internal int lcOrder = -1;
        public GameObject gameObject { get; internal set; }
        /// <summary>
        /// After the component is destroyed this still returns its object's transform, whereas
        /// Unity throws MissingReferenceException on a destroyed component.
        /// </summary>
        public Transform transform => gameObject?.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);

        internal virtual bool IsEnabledForLifecycle => true;
        internal override void DestroyNow() => EngineLoop.DestroyComponentNow(this);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                EngineLoop.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => !destroyed && enabledValue && gameObject != null && gameObject.inScene && gameObject.activeInHierarchy;
        internal override bool IsEnabledForLifecycle => enabledValue;
    }
}
