// Stand-in for Unity's serialization rules (Unity engine): which fields are serialized, and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedData
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        // Fields Unity serializes: public or [SerializeField]/[SerializeReference], not static/readonly/[NonSerialized], of a serializable type.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (cache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform); t = t.BaseType)
                foreach (var fi in t.GetFields(All))
                    if (IsSerialized(fi)) list.Add(fi);
            return cache[type] = list.ToArray();
        }

        static bool IsSerialized(FieldInfo fi)
        {
            if (fi.IsInitOnly || fi.IsLiteral || fi.IsNotSerialized) return false;
            bool reference = fi.IsDefined(typeof(SerializeReference), false);
            if (!fi.IsPublic && !reference && !fi.IsDefined(typeof(SerializeField), false)) return false;
            return reference || IsSerializableType(fi.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Element types are checked recursively, so jagged arrays and lists of lists count as
            // serialized here, whereas Unity skips such nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.IsValueType) return t.Assembly == typeof(Object).Assembly || (t.Attributes & TypeAttributes.Serializable) != 0;
            if (t.Assembly == typeof(object).Assembly) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface;
        }

        // Unity's Instantiate copy: new containers and [Serializable] values, Object references remapped into the clone.
        internal static object CopyValue(object value, IDictionary<Object, Object> map, int depth = 0)
        {
            switch (value)
            {
                // A null stays null here, even in a field whose type is a [Serializable] class.
                // Unity's copy puts a new default instance in such a field, unless the field is
                // [SerializeReference].
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return value;
                case Array arr:
                {
                    var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                    return copy;
                }
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return value;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)value) list.Add(CopyValue(e, map, depth + 1));
                return list;
            }
            if (depth > 10 || !IsSerializableType(t)) return t.IsValueType ? value : null;
            // Each reference is copied on its own, so two fields that hold one instance end up
            // with two separate copies. Unity keeps that sharing for [SerializeReference] fields
            // within one object.
            object target = t.IsValueType ? value : CreateObject(t);
            CopyFields(value, target, map, depth + 1);
            return target;
        }

        internal static object CreateObject(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void CopyFields(object from, object to, IDictionary<Object, Object> map, int depth = 0)
        {
            foreach (var fi in SerializedFields(from.GetType()))
                fi.SetValue(to, CopyValue(fi.GetValue(from), map, depth));
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.CreateUninitialized(so.GetType());
                SerializedData.CopyFields(so, copy, null);
                copy.name = so.name + "(Clone)";
                copy.Initialize();
                return copy;
            }
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return original.Clone();

            var map = new Dictionary<Object, Object>();
            GameObject root;
            bool prev = EngineLoop.creatingAsset;
            EngineLoop.creatingAsset = true;
            try { root = CloneTree(srcGo, map); }
            finally { EngineLoop.creatingAsset = prev; }
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Behaviour ob) ((Behaviour)pair.Value).enabled = ob.enabled;
                if (pair.Key is Component oc && !(pair.Key is Transform)) SerializedData.CopyFields(oc, pair.Value, map);
            }

            var rt = root.transform;
            if (parent != null)
            {
                if (worldSpace) { rt.SetParent(parent, false); rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; }
                else rt.SetParent(parent, false);
            }
            if (position.HasValue) rt.position = position.Value;
            if (rotation.HasValue) rt.rotation = rotation.Value;

            bool toScene = parent == null || parent.gameObject.inScene;
            if (toScene)
            {
                foreach (var g in map.Values.OfType<GameObject>()) { g.inScene = true; EngineLoop.SceneObjects.Add(g); }
                if (root.activeInHierarchy) EngineLoop.Activate(root);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            foreach (var c in src.components.ToArray())
            {
                if (c.destroyed) continue;
                var clone = go.AddComponentForClone(c.GetType());
                map[c] = clone;
                if (c is Transform t) CopyTransform(t, (Transform)clone);
            }
            foreach (var child in src.transform.children.ToArray())
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform a && to is RectTransform b)
            {
                b.sizeDelta = a.sizeDelta;
            }
        }
    }
}
