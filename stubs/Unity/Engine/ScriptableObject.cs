// Stand-in for UnityEngine.ScriptableObject (Unity engine): data assets with Awake/OnEnable/OnDisable/OnDestroy.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = CreateUninitialized(type);
            so.Initialize();
            return so;
        }

        internal static ScriptableObject CreateUninitialized(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.scriptableObjects.Add(so);
            return so;
        }

        internal void Initialize()
        {
            EngineLoop.Call(this, "Awake");
            EngineLoop.Call(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            EngineLoop.Call(this, "OnDisable");
            EngineLoop.Call(this, "OnDestroy");
            destroyed = true;
            EngineLoop.scriptableObjects.Remove(this);
        }
    }
}
