// Stand-in for UnityEngine.Object: names, destruction at the end of the frame, a deep-cloning Instantiate and the object finders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Null checks here treat destroyed objects as null. Destroy and DestroyImmediate hand work to
    /// Engine, and Instantiate clones the whole GameObject tree before returning the matching
    /// clone.
    /// </summary>
    public class Object {
        static int nextInstanceId;
        readonly int instanceId = ++nextInstanceId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => instanceId;

        //======================================================================
        // Destruction
        //======================================================================

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored, so nothing here refuses to destroy an
        /// asset as Unity does.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);

        public static void DontDestroyOnLoad(Object target) {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // This marks the root of a child's hierarchy, whereas Unity only warns and keeps
            // nothing for an object that is not a root.
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        //======================================================================
        // Instantiate
        //======================================================================

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Clone(original, parent, instantiateInWorldSpace, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone(original, parent, true, position, rotation);

        public static Object Instantiate(Object original) => Clone(original, null, true, null, null);

        static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation) {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) return Serializer.CloneScriptable(so);
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var clone = Serializer.CloneTree(sourceGo);
            clone.name = sourceGo.name + "(Clone)";
            var t = clone.transform;
            var st = sourceGo.transform;
            if (position.HasValue) {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && worldSpace) {
                t.SetParent(null, false);
                t.position = st.position;
                t.rotation = st.rotation;
                t.SetParent(parent, true);
            }
            else {
                t.SetParent(parent, false);
            }
            Engine.RegisterCreated(clone);
            Engine.Activate(clone);
            if (original is GameObject) return clone;
            int index = sourceGo.components.IndexOf((Component)original);
            return clone.components[index];
        }

        //======================================================================
        // Finders
        //======================================================================

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            FindObjectsOfType<T>(includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type, false).FirstOrDefault();

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive) {
            var result = new List<Object>();
            foreach (var so in Engine.LoadedScriptableObjects()) {
                if (type.IsInstanceOfType(so)) result.Add(so);
            }
            foreach (var go in Engine.AllGameObjects()) {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.components) {
                    if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                    if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                    result.Add(c);
                }
            }
            return result.ToArray();
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
