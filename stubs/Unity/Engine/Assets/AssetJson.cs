// Stand-in for Unity's serialized assets (asset database): the JSON asset format and the public field setter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class AssetJson
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.Ordinal);
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<(Type, string), MemberInfo> members = new Dictionary<(Type, string), MemberInfo>();
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static string Root => Path.Combine(AppContext.BaseDirectory, "Assets");

        // Loads Assets/<key>.json once per key; a prefab gives its root GameObject (or the root's component of `wanted`).
        internal static Object Load(string key, Type wanted, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(key)) { error = "Addressables: empty asset key."; return null; }
            if (!cache.TryGetValue(key, out var asset))
            {
                string path = Path.Combine(Root, key + ".json");
                if (!File.Exists(path)) { error = $"Addressables: no asset for key '{key}' ({path})."; return null; }
                try
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
                    asset = Build(doc.RootElement, Path.GetFileName(key), key);
                }
                catch (Exception e)
                {
                    cache.Remove(key);
                    error = $"Addressables: asset '{key}' could not be read: {e.Message}";
                    return null;
                }
            }
            return AsWanted(asset, wanted);
        }

        static Object AsWanted(Object asset, Type wanted)
        {
            if (asset == null || wanted == null || wanted.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && (typeof(Component).IsAssignableFrom(wanted) || wanted.IsInterface)) return go.GetComponent(wanted);
            return null;
        }

        static Object Build(JsonElement json, string fileName, string cacheKey)
        {
            if (json.TryGetProperty("components", out _) || json.TryGetProperty("children", out _) || !json.TryGetProperty("type", out _))
            {
                var fixups = new List<Action>();
                GameObject root;
                bool prev = EngineLoop.creatingAsset;
                EngineLoop.creatingAsset = true;
                try
                {
                    root = BuildObject(json, fileName, fixups);
                    if (cacheKey != null) cache[cacheKey] = root;
                }
                finally { EngineLoop.creatingAsset = prev; }
                foreach (var f in fixups) f();
                return root;
            }
            return BuildInline(json, fileName, cacheKey, null);
        }

        // {"type": ..., "fields": {...}}: a ScriptableObject or another plain UnityEngine.Object (e.g. a Material).
        static Object BuildInline(JsonElement json, string name, string cacheKey, GameObject context)
        {
            var type = ResolveType(json.GetProperty("type").GetString());
            Object obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateUninitialized(type) : (Object)SerializedData.CreateObject(type);
            obj.name = json.TryGetProperty("name", out var n) ? n.GetString() : name;
            if (cacheKey != null) cache[cacheKey] = obj;
            if (json.TryGetProperty("fields", out var fields)) SetFields(obj, fields, context);
            if (obj is ScriptableObject so) so.Initialize();
            return obj;
        }

        static GameObject BuildObject(JsonElement json, string defaultName, List<Action> fixups)
        {
            var go = new GameObject(json.TryGetProperty("name", out var n) ? n.GetString() : defaultName);
            if (json.TryGetProperty("active", out var a) && a.ValueKind == JsonValueKind.False) go.SetActive(false);
            var claimed = new HashSet<Component> { go.transform };
            if (json.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    var type = ResolveType(c.GetProperty("type").GetString());
                    Component comp;
                    if (typeof(Transform).IsAssignableFrom(type)) comp = go.AddComponent(type);
                    else
                    {
                        comp = go.components.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x)) ?? go.AddComponent(type);
                        claimed.Add(comp);
                    }
                    if (c.TryGetProperty("fields", out var f))
                    {
                        var fields = f.Clone();
                        fixups.Add(() => SetFields(comp, fields, go));
                    }
                }
            if (json.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray())
                    BuildObject(ch, "GameObject", fixups).transform.SetParent(go.transform, false);
            return go;
        }

        internal static Type ResolveType(string fullName)
        {
            if (types.TryGetValue(fullName, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                if ((t = asm.GetType(fullName)) != null) break;
            if (t == null)
            {
                // Assemblies beside the program that nothing has touched yet (e.g. PlanetFactory from a bare host).
                foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try { t = Assembly.LoadFrom(dll).GetType(fullName); } catch { }
                    if (t != null) break;
                }
            }
            if (t == null) throw new InvalidOperationException($"type '{fullName}' not found");
            return types[fullName] = t;
        }

        internal static void ClearCache()
        {
            foreach (var o in cache.Values) if (o is GameObject go && !go.destroyed) go.DestroyNow();
            cache.Clear();
        }

        // ---- field setter (public: hosts lay out scenes with it) ----

        // Sets each property of the JSON object on `target` (see SetField).
        public static void SetFields(object target, JsonElement fields) => SetFields(target, fields, null);

        // Sets a field by its C# name (for [field: SerializeField] the property name), looked up along base classes,
        // falling back to a settable property. `value` is a JsonElement in the asset format, or a ready value.
        public static void SetField(object target, string name, object value) => SetField(target, name, value, null);

        static void SetFields(object target, JsonElement fields, GameObject context)
        {
            foreach (var p in fields.EnumerateObject()) SetField(target, p.Name, p.Value, context);
        }

        static void SetField(object target, string name, object value, GameObject context)
        {
            var member = FindMember(target.GetType(), name);
            if (member == null) { Debug.LogWarning($"AssetJson: {target.GetType().FullName} has no field '{name}'."); return; }
            Type type = member is FieldInfo fi ? fi.FieldType : ((PropertyInfo)member).PropertyType;
            context ??= (target as Component)?.gameObject ?? target as GameObject;
            object v = value is JsonElement je ? Convert(je, type, context) : value;
            if (member is FieldInfo f) f.SetValue(target, v);
            else ((PropertyInfo)member).SetValue(target, v);
        }

        static MemberInfo FindMember(Type type, string name)
        {
            if (members.TryGetValue((type, name), out var m)) return m;
            // Unlike Unity's serializer, which writes only serialized fields, this finds any
            // field, private ones without [SerializeField] included, and then any writable
            // non-indexed property.
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = (MemberInfo)t.GetField(name, Inst) ?? t.GetField($"<{name}>k__BackingField", Inst);
            for (var t = type; t != null && m == null; t = t.BaseType)
            {
                var p = t.GetProperty(name, Inst);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) m = p;
            }
            return members[(type, name)] = m;
        }

        static object Convert(JsonElement v, Type type, GameObject context)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) type = nullable;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.String ? bool.Parse(v.GetString()) : v.GetBoolean();
            // Enums are read by name with case ignored, or by number, whereas Unity's own asset
            // files store an enum as its number.
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
            {
                string s = v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
                return System.Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            }
            if (typeof(AddressableAssets.AssetReference).IsAssignableFrom(type))
            {
                string key = v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetProperty("asset").GetString();
                return Activator.CreateInstance(type, key);
            }
            if (typeof(Object).IsAssignableFrom(type) || (type.IsInterface && v.ValueKind == JsonValueKind.Object && (v.TryGetProperty("ref", out _) || v.TryGetProperty("asset", out _))))
                return ConvertObject(v, type, context);
            if (type.IsArray)
            {
                var et = type.GetElementType();
                var items = v.EnumerateArray().Select(e => Convert(e, et, context)).ToArray();
                var arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var e in v.EnumerateArray()) list.Add(Convert(e, type.GetGenericArguments()[0], context));
                return list;
            }
            if (v.ValueKind == JsonValueKind.Array) return FromNumbers(v, type);
            if (v.ValueKind == JsonValueKind.Number || v.ValueKind == JsonValueKind.String) return ViaImplicit(v, type);
            // object: a [Serializable] value, "$type" for [SerializeReference]
            var actual = v.TryGetProperty("$type", out var tn) ? ResolveType(tn.GetString()) : type;
            object target = SerializedData.CreateObject(actual);
            foreach (var p in v.EnumerateObject())
                if (p.Name != "$type") SetField(target, p.Name, p.Value, context);
            return target;
        }

        static object ConvertObject(JsonElement v, Type type, GameObject context)
        {
            if (v.ValueKind == JsonValueKind.String) return LoadOrWarn(v.GetString(), type);
            if (v.TryGetProperty("asset", out var key)) return LoadOrWarn(key.GetString(), type);
            if (v.TryGetProperty("ref", out var path))
            {
                string p = path.GetString();
                var root = context == null ? null : context.transform.root;
                // Inner references name a path under the root, found with Transform.Find, with "."
                // or empty meaning the root. Unity's prefabs reference objects by file ID instead.
                var t = string.IsNullOrEmpty(p) || p == "." ? root : root?.Find(p);
                if (t == null) { Debug.LogError($"AssetJson: no object at ref '{p}' under '{root?.gameObject.name}'."); return null; }
                return type == typeof(GameObject) ? t.gameObject : (object)t.gameObject.GetComponent(type);
            }
            if (v.TryGetProperty("type", out _)) return BuildInline(v, type.Name, null, context);
            throw new InvalidOperationException($"cannot read {type.Name} from {v.GetRawText()}");
        }

        static object LoadOrWarn(string key, Type type)
        {
            var o = Load(key, type, out var error);
            if (o == null) Debug.LogError(error ?? $"AssetJson: asset '{key}' is not a {type.Name}.");
            return o;
        }

        // [x,y,z] vectors, [r,g,b,a] colours...: the struct's constructor with as many numeric parameters.
        static object FromNumbers(JsonElement v, Type type)
        {
            var nums = v.EnumerateArray().Select(e => e.GetDouble()).ToArray();
            foreach (var ctor in type.GetConstructors())
            {
                var ps = ctor.GetParameters();
                if (ps.Length != nums.Length || !ps.All(p => p.ParameterType.IsPrimitive)) continue;
                return ctor.Invoke(ps.Select((p, i) => System.Convert.ChangeType(nums[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
            }
            throw new InvalidOperationException($"cannot make {type.Name} from {v.GetRawText()}");
        }

        // A number or string for a struct like ItemID: its implicit conversion from a primitive/string.
        static object ViaImplicit(JsonElement v, Type type)
        {
            // Unity's serializer calls no conversion operators and would store an ItemID as its id
            // field. Here a bare number goes through op_Implicit, so 3 becomes ItemID 3 and 70000
            // fails on the checked cast.
            foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if ((m.Name != "op_Implicit" && m.Name != "op_Explicit") || m.ReturnType != type) continue;
                var pt = m.GetParameters()[0].ParameterType;
                if (v.ValueKind == JsonValueKind.String && pt == typeof(string)) return m.Invoke(null, new object[] { v.GetString() });
                if (v.ValueKind == JsonValueKind.Number && pt.IsPrimitive && pt != typeof(bool))
                    return m.Invoke(null, new[] { System.Convert.ChangeType(v.GetDouble(), pt, CultureInfo.InvariantCulture) });
            }
            throw new InvalidOperationException($"cannot make {type.Name} from {v.GetRawText()}");
        }
    }
}
