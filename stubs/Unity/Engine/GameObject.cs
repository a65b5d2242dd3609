// Stand-in for UnityEngine.GameObject (Unity engine): components, activation, hierarchy membership.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Sphere exists in this stub, while Unity's PrimitiveType also has Capsule, Cylinder,
    /// Cube, Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        internal bool dontDestroyOnLoad;
        bool activeSelfValue = true;
        Transform transformValue;

        public GameObject(string name)
        {
            RawName = name ?? "";
            transformValue = new Transform();
            transformValue.gameObject = this;
            this.components.Add(transformValue);
            inScene = !EngineLoop.creatingAsset;
            if (inScene) EngineLoop.SceneObjects.Add(this);
        }

        public override string name { get => RawName; set => RawName = value ?? ""; }
        public Transform transform => transformValue;
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool nowActive = activeInHierarchy;
            if (!wasActive && nowActive) EngineLoop.Activate(this);
            else if (wasActive && !nowActive) EngineLoop.Deactivate(this);
        }

        /// <summary>
        /// Here only the components are added, with no mesh or material set on them, whereas Unity
        /// also gives the primitive its sphere mesh and a default material.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<SphereCollider>();
            return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// No [DisallowMultipleComponent] check is made, so a second instance of such a component
        /// is added; Unity refuses it and logs an error.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transformValue)) return transformValue;
                var rt = (Transform)Activator.CreateInstance(componentType, true);
                ReplaceTransform(rt);
                return rt;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rtype in new[] { req.m_Type0, req.m_Type1 })
                    if (rtype != null && GetComponent(rtype) == null) AddComponent(rtype);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (inScene && activeInHierarchy) EngineLoop.AwakeAndEnable(c);
            return c;
        }

        void ReplaceTransform(Transform rt)
        {
            var old = transformValue;
            rt.gameObject = this;
            rt.CopyFrom(old);
            components[0] = rt;
            transformValue = rt;
            old.destroyed = true;
        }

        internal Component AddComponentForClone(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (!componentType.IsInstanceOfType(transformValue)) ReplaceTransform((Transform)Activator.CreateInstance(componentType, true));
                return transformValue;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(this, includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transformValue; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        // The object itself is always searched; inactive children only when asked.
        internal static IEnumerable<GameObject> Walk(GameObject root, bool includeInactive)
        {
            if (root.destroyed) yield break;
            yield return root;
            foreach (var child in root.transformValue.children.ToArray())
                if (includeInactive || child.gameObject.activeInHierarchy)
                    foreach (var g in Walk(child.gameObject, includeInactive)) yield return g;
        }

        internal override void DestroyNow() => EngineLoop.DestroyGameObjectNow(this);
    }
}
