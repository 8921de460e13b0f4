// Stand-in for Unity's message dispatch: finds and calls a script's Awake, Update, OnTriggerEnter and the like by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Finds a script callback by name through reflection, walking from the script's type up to
    /// MonoBehaviour, and caches the first match with at most one parameter, misses included.
    /// Callback invokes it, passing arg only when the method takes a parameter, and logs any
    /// exception thrown inside it instead of passing it on.
    /// </summary>
    internal static class Messages {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The most derived method of that name, private ones of base classes included.</summary>
        internal static MethodInfo Find(Type type, string name) {
            var key = (type, name);
            if (cache.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (var m in t.GetMethods(Flags)) {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod) {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            cache[key] = found;
            return found;
        }

        internal static bool Has(MonoBehaviour target, string name) => Find(target.GetType(), name) != null;

        /// <summary>Calls an engine callback; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static object Callback(MonoBehaviour target, string name, object arg = null) {
            try {
                return Call(target, name, arg);
            }
            catch (Exception e) {
                Debug.LogException(e, target);
                return null;
            }
        }

        internal static object Call(MonoBehaviour target, string name, object arg) {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            var args = m.GetParameters().Length == 0 ? null : new[] { arg };
            try {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>A ScriptableObject's Awake and OnEnable, called on creation.</summary>
        internal static void CallScriptable(ScriptableObject target, string name) {
            for (var t = target.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType) {
                var m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try {
                    m.Invoke(target, null);
                }
                catch (TargetInvocationException e) {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }

        internal static void Send(MonoBehaviour target, string name, object arg) => Callback(target, name, arg);
    }
}
