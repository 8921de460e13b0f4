// Stand-in for Unity's serializer: which fields are serialized, their creation on load, and the deep copy behind Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    internal static class Serializer {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly HashSet<Type> engineBases = new HashSet<Type> {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject),
            typeof(Transform), typeof(RectTransform), typeof(GameObject)
        };

        /// <summary>
        /// The fields that the clone copies: Unity's serialized fields for the project's types, and every field
        /// of the engine's own component types, which keep their state in plain fields here.
        /// </summary>
        internal static FieldInfo[] SerializedFields(Type type) {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var result = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) {
                if (engineBases.Contains(t)) continue;
                foreach (var f in t.GetFields(Flags)) {
                    if (IsSerialized(f)) result.Add(f);
                }
            }
            return fieldCache[type] = result.ToArray();
        }

        static bool IsSerialized(FieldInfo f) {
            if (f.IsLiteral || f.IsNotSerialized) return false;
            if (f.DeclaringType.Assembly == engineAssembly) return !f.IsInitOnly;
            if (f.IsInitOnly) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Jagged arrays and nested lists pass this check in this stub, unlike Unity, which
            // does not serialize arrays of arrays or lists of lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericTypeDefinition || t.IsAbstract || t.IsInterface) return false;
            return t.IsSerializable || t.Assembly == engineAssembly && t.IsValueType;
        }

        static bool IsPlainSerializableClass(Type t) =>
            t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray && !IsList(t) &&
            IsSerializableType(t) && t.GetConstructor(Type.EmptyTypes) != null;

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>Creates the strings, lists, arrays and serializable classes that Unity's loader never leaves null.</summary>
        internal static void InitSerializedFields(object target, int depth = 0) {
            // Nesting stops after seven levels in this stub, while Unity's serialization depth
            // limit is ten levels.
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType())) {
                if (f.DeclaringType.Assembly == engineAssembly) continue;
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value != null) {
                    if (IsPlainSerializableClass(t)) InitSerializedFields(value, depth + 1);
                    continue;
                }
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsList(t)) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsPlainSerializableClass(t) && depth < 7) {
                    var created = Activator.CreateInstance(t);
                    InitSerializedFields(created, depth + 1);
                    f.SetValue(target, created);
                }
            }
        }

        //======================================================================
        // Deep copy
        //======================================================================

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map) {
            foreach (var f in SerializedFields(source.GetType())) {
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth) {
            switch (value) {
                case null:
                    return null;
                case Object o:
                    return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate d:
                    return RemapDelegate(d, map);
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (t.IsArray) {
                var src = (Array)value;
                var copy = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; ++i) copy.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (IsList(t) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
                if (value is IDictionary dict) {
                    var copyDict = (IDictionary)Activator.CreateInstance(t);
                    foreach (DictionaryEntry e in dict) copyDict[e.Key] = CopyValue(e.Value, map, depth + 1);
                    return copyDict;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (!t.IsSerializable && !(t.Assembly == engineAssembly && t.IsValueType)) return value;
            object clone;
            if (t.IsValueType) clone = value;
            else if (t.GetConstructor(Type.EmptyTypes) != null) clone = Activator.CreateInstance(t);
            else return value;
            foreach (var f in SerializedFields(t)) f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
            return clone;
        }

        static Delegate RemapDelegate(Delegate d, Dictionary<Object, Object> map) {
            if (map == null) return d;
            Delegate result = null;
            foreach (var single in d.GetInvocationList()) {
                var target = single.Target is Object o && map.TryGetValue(o, out var mapped) ? mapped : null;
                var copy = target != null ? Delegate.CreateDelegate(single.GetType(), target, single.Method) : single;
                result = Delegate.Combine(result, copy);
            }
            return result;
        }

        /// <summary>Copies a GameObject tree with its components; references inside the tree point to the copies.</summary>
        internal static GameObject CloneTree(GameObject source) {
            var map = new Dictionary<Object, Object>();
            var root = CreateBare(source, null, map);
            foreach (var pair in map.ToArray()) {
                if (pair.Key is Component src && !(src is Transform)) {
                    CopyFields(src, pair.Value, map);
                    if (src is Behaviour b) ((Behaviour)pair.Value).enabled = b.enabled;
                }
            }
            return root;
        }

        static GameObject CreateBare(GameObject source, Transform parent, Dictionary<Object, Object> map) {
            var go = new GameObject(true) { name = source.name, tag = source.tag, layer = source.layer, active = source.active };
            go.sceneHandle = Engine.activeSceneHandle;
            map[source] = go;
            foreach (var c in source.components) {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType());
                go.AttachComponent(copy);
                map[c] = copy;
                if (c is Transform t) ((Transform)copy).CopyFrom(t);
            }
            if (parent != null) {
                go.transform.parentRef = parent;
                parent.children.Add(go.transform);
            }
            foreach (var child in source.transform.children) {
                if (!child.destroyed) CreateBare(child.gameObject, go.transform, map);
            }
            return go;
        }

        internal static ScriptableObject CloneScriptable(ScriptableObject source) {
            var copy = (ScriptableObject)Activator.CreateInstance(source.GetType());
            CopyFields(source, copy, null);
            copy.name = source.name + "(Clone)";
            Engine.RegisterScriptableObject(copy);
            return copy;
        }
    }
}
