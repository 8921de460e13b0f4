// Stand-in for UnityEngine.GameObject: components, activation with Unity's callbacks, tags, layers and lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Components sit in one list, with the transform attached first. Lookups scan that list and
    /// the transform hierarchy, while activation, messages and tag searches go through Engine. This
    /// stub mostly follows Unity but skips some of its checks.
    /// </summary>
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool active = true;
        internal bool dontDestroyOnLoad;
        internal int sceneHandle;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            sceneHandle = Engine.activeSceneHandle;
            bool isRect = components.Any(c => typeof(RectTransform).IsAssignableFrom(c));
            transformComponent = isRect ? new RectTransform() : new Transform();
            AttachComponent(transformComponent);
            Engine.RegisterCreated(this);
            foreach (var type in components) {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        // Used by the cloner: a bare object with no components yet.
        internal GameObject(bool bare) { }

        internal void AttachComponent(Component c) {
            c.gameObjectRef = this;
            components.Add(c);
            if (c is Transform t) transformComponent = t;
        }

        public Transform transform => transformComponent;

        public GameObject gameObject => this;

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool isStatic { get; set; }

        public bool activeSelf => active;

        public bool activeInHierarchy {
            get {
                if (destroyed || !active) return false;
                var p = transformComponent.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneHandle);

        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false, where Unity
        /// reports that the tag is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value) {
            if (active == value || destroyed) return;
            active = value;
            Engine.RefreshActivation(this);
        }

        //======================================================================
        // Components
        //======================================================================

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform) && !(transformComponent is RectTransform)) return ReplaceTransform();
                return transformComponent;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            var c = (Component)Activator.CreateInstance(type);
            Serializer.InitSerializedFields(c);
            AttachComponent(c);
            if (Engine.IsRegistered(this)) Engine.ActivateComponent(c);
            return c;
        }

        Component ReplaceTransform() {
            var old = transformComponent;
            var rect = new RectTransform();
            rect.CopyFrom(old);
            // The new transform takes the old one's place in the hierarchy.
            rect.parentRef = old.parentRef;
            if (old.parentRef != null) old.parentRef.children[old.parentRef.children.IndexOf(old)] = rect;
            foreach (var child in old.children) {
                child.parentRef = rect;
                rect.children.Add(child);
            }
            old.children.Clear();
            old.parentRef = null;
            components[components.IndexOf(old)] = rect;
            rect.gameObjectRef = this;
            transformComponent = rect;
            old.destroyed = true;
            return rect;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) {
            foreach (var c in components) {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component) {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public void GetComponents<T>(List<T> results) {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
            var result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> result) {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) {
                if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (var child in transformComponent.children.ToArray()) {
                child.gameObject.CollectInChildren(type, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) {
            var result = new List<T>();
            for (var t = transformComponent; t != null; t = t.parent) {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }

        //======================================================================
        // Messages
        //======================================================================

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            // The options argument is ignored, whereas Unity logs an error under RequireReceiver
            // when no component has the method.
            foreach (var c in components.ToArray()) {
                if (c is MonoBehaviour mb) Messages.Send(mb, methodName, value);
            }
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            // The options argument is ignored here as well.
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>()) Messages.Send(mb, methodName, value);
        }

        //======================================================================
        // Finders
        //======================================================================

        public static GameObject Find(string name) {
            if (name.Contains("/")) {
                string path = name.TrimStart('/');
                string rootName = path.Split('/')[0];
                foreach (var go in Engine.RootGameObjects()) {
                    if (go.activeInHierarchy && go.name == rootName) {
                        var found = path.Length == rootName.Length ? go.transform : go.transform.Find(path.Substring(rootName.Length + 1));
                        if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    }
                }
                return null;
            }
            return Engine.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined gives null in this stub, since no tag list is checked, unlike
        /// Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.AllGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
