// Stand-in for UnityEngine.Resources and ScriptableObject: Load returns what the host registered for a path.
using System;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Resources hands back whatever the host registered with Engine.
    /// </summary>
    public static class Resources {
        public static Object Load(string path) => Engine.LoadResource(path);

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type) {
            var asset = Engine.LoadResource(path);
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>
        /// The path is ignored, so every registered resource of type T is returned, unlike Unity,
        /// which loads only those under that folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object =>
            Engine.AllResources().OfType<T>().ToArray();

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);

        public static AsyncOperation UnloadUnusedAssets() {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) {
            var so = (ScriptableObject)Activator.CreateInstance(type);
            Serializer.InitSerializedFields(so);
            so.name = type.Name;
            Engine.RegisterScriptableObject(so);
            Messages.CallScriptable(so, "Awake");
            Messages.CallScriptable(so, "OnEnable");
            return so;
        }
    }
}
