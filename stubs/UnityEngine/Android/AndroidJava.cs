// Stand-in for Unity's Android Java bridge (AndroidJavaObject, AndroidJavaClass): a small Android 13 phone with no store apps installed; every method call is recorded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class AndroidJavaException : Exception {
        public AndroidJavaException(string message, string javaStackTrace) : base(message) { this.javaStackTrace = javaStackTrace; }

        public string javaStackTrace { get; }
    }

    /// <summary>
    /// A Java object. The runtime knows android.content.Intent, android.net.Uri, android.os.Build$VERSION (SDK_INT 33),
    /// com.unity3d.player.UnityPlayer (currentActivity) and com.gameanalytics.sdk.GameAnalytics. The activity's
    /// startActivity throws ActivityNotFoundException for an intent that names a package or a non-web scheme, since no
    /// app is installed; a plain http(s) intent opens the browser (recorded in Application.openedUrls).
    /// </summary>
    public class AndroidJavaObject : IDisposable {
        /// <summary>One Java method call, as made through Call or CallStatic.</summary>
        public sealed class CallRecord {
            public string className;
            public string method;
            public object[] args;
            public bool isStatic;

            public override string ToString() =>
                className + (isStatic ? "." : "#") + method + "(" + string.Join(", ", args.Select(a => a?.ToString() ?? "null")) + ")";
        }

        /// <summary>Every method call made, oldest first; cleared on host reset.</summary>
        public static readonly List<CallRecord> calls = new List<CallRecord>();

        static AndroidJavaObject() => Engine.Resetting += () => {
            calls.Clear();
            AndroidRuntime.Reset();
        };

        internal readonly string className;
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args) {
            this.className = className.Replace('/', '.');
            AndroidRuntime.RequireClass(this.className);
            AndroidRuntime.Construct(this, args ?? new object[0]);
        }

        internal AndroidJavaObject(string className, bool isClass) {
            this.className = className.Replace('/', '.');
        }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args, false);

        public T Call<T>(string methodName, params object[] args) => Convert<T>(Invoke(methodName, args, false));

        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args, true);

        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(Invoke(methodName, args, true));

        public T Get<T>(string fieldName) => Convert<T>(fields.TryGetValue(fieldName, out var v) ? v : AndroidRuntime.NoField(className, fieldName));

        /// <summary>
        /// Set stores any name in the object's own table and checks nothing, whereas Unity throws
        /// an AndroidJavaException for a field the Java class does not have.
        /// </summary>
        public void Set<T>(string fieldName, T val) => fields[fieldName] = val;

        public T GetStatic<T>(string fieldName) => Convert<T>(AndroidRuntime.GetStatic(className, fieldName));

        /// <summary>
        /// Any field name is accepted on a known class, where Unity would throw for a field the
        /// class lacks.
        /// </summary>
        public void SetStatic<T>(string fieldName, T val) => AndroidRuntime.SetStatic(className, fieldName, val);

        /// <summary>
        /// Releases nothing here, whereas Unity's Dispose frees the Java reference the object
        /// holds.
        /// </summary>
        public void Dispose() { }

        public override string ToString() => AndroidRuntime.Describe(this);

        object Invoke(string methodName, object[] args, bool isStatic) {
            args = args ?? new object[0];
            calls.Add(new CallRecord { className = className, method = methodName, args = args, isStatic = isStatic });
            return isStatic ? AndroidRuntime.CallStatic(className, methodName, args) : AndroidRuntime.Call(this, methodName, args);
        }

        static T Convert<T>(object value) {
            if (value == null) return default;
            if (value is T t) return t;
            return (T)System.Convert.ChangeType(value, typeof(T));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className, true) {
            AndroidRuntime.RequireClass(this.className);
        }
    }

    /// <summary>The phone behind the bridge: the classes the project reaches, with their fields and methods.</summary>
    internal static class AndroidRuntime {
        const string Intent = "android.content.Intent";
        const string Uri = "android.net.Uri";
        const string BuildVersion = "android.os.Build$VERSION";
        const string UnityPlayer = "com.unity3d.player.UnityPlayer";
        const string Activity = "com.unity3d.player.UnityPlayerActivity";
        const string GameAnalytics = "com.gameanalytics.sdk.GameAnalytics";

        static readonly Dictionary<string, Dictionary<string, object>> statics = new Dictionary<string, Dictionary<string, object>>();
        static AndroidJavaObject activity;

        static AndroidRuntime() => Reset();

        internal static void Reset() {
            statics.Clear();
            statics[Intent] = new Dictionary<string, object> {
                ["ACTION_VIEW"] = "android.intent.action.VIEW",
                ["ACTION_EDIT"] = "android.intent.action.EDIT",
                ["ACTION_SEND"] = "android.intent.action.SEND",
                ["EXTRA_TEXT"] = "android.intent.extra.TEXT",
                ["EXTRA_SUBJECT"] = "android.intent.extra.SUBJECT",
                ["FLAG_ACTIVITY_NEW_TASK"] = 0x10000000
            };
            statics[Uri] = new Dictionary<string, object>();
            statics[BuildVersion] = new Dictionary<string, object> { ["SDK_INT"] = 33, ["RELEASE"] = "13" };
            statics[UnityPlayer] = new Dictionary<string, object>();
            statics[Activity] = new Dictionary<string, object>();
            statics[GameAnalytics] = new Dictionary<string, object>();
            activity = null;
        }

        static Exception Java(string javaException, string message) =>
            new AndroidJavaException(javaException + ": " + message, javaException + ": " + message + "\n\tat com.unity3d.player.UnityPlayer.nativeRender(Native Method)");

        internal static void RequireClass(string className) {
            if (!statics.ContainsKey(className)) throw Java("java.lang.ClassNotFoundException", className);
        }

        internal static void Construct(AndroidJavaObject obj, object[] args) {
            if (obj.className == Intent) {
                if (args.Length > 0 && args[0] is string action) obj.fields["action"] = action;
                return;
            }
            // Only an Intent takes constructor arguments here; any other class throws when given
            // arguments, whereas Unity would call a matching Java constructor.
            if (args.Length > 0) throw Java("java.lang.NoSuchMethodError", "no constructor with " + args.Length + " arguments in class L" + obj.className + ";");
        }

        internal static object NoField(string className, string field) => throw Java("java.lang.NoSuchFieldError", "no field " + field + " in class L" + className + ";");

        internal static object GetStatic(string className, string field) {
            if (className == UnityPlayer && field == "currentActivity") return activity ??= new AndroidJavaObject(Activity, true);
            if (statics.TryGetValue(className, out var table) && table.TryGetValue(field, out var value)) return value;
            return NoField(className, field);
        }

        internal static void SetStatic(string className, string field, object value) {
            RequireClass(className);
            statics[className][field] = value;
        }

        static Exception NoMethod(string className, string method, bool isStatic) =>
            Java("java.lang.NoSuchMethodError", "no " + (isStatic ? "static" : "non-static") + " method \"L" + className + ";." + method + "\"");

        internal static object CallStatic(string className, string method, object[] args) {
            if (className == Uri && method == "parse" && args.Length == 1) {
                var uri = new AndroidJavaObject(Uri, true);
                uri.fields["uri"] = args[0] as string ?? "";
                return uri;
            }
            // The native GameAnalytics SDK: each call is taken and recorded, and returns nothing.
            if (className == GameAnalytics) return null;
            throw NoMethod(className, method, true);
        }

        internal static object Call(AndroidJavaObject obj, string method, object[] args) {
            switch (obj.className) {
                case Intent: return CallIntent(obj, method, args);
                case Uri: return CallUri(obj, method);
                case Activity: return CallActivity(method, args);
            }
            throw NoMethod(obj.className, method, false);
        }

        static object CallIntent(AndroidJavaObject intent, string method, object[] args) {
            switch (method) {
                case "setAction": intent.fields["action"] = args[0]; return intent;
                case "setData": intent.fields["data"] = args[0]; return intent;
                case "setPackage": intent.fields["package"] = args[0]; return intent;
                case "setType": intent.fields["type"] = args[0]; return intent;
                // A single-argument putExtra stores a null extra here; Java's putExtra overloads
                // all take a name and a value, so Unity would throw for one argument.
                case "putExtra": intent.fields["extra:" + args[0]] = args.Length > 1 ? args[1] : null; return intent;
                case "addFlags":
                case "setFlags":
                    int flags = intent.fields.TryGetValue("flags", out var f) ? (int)f : 0;
                    intent.fields["flags"] = method == "addFlags" ? flags | (int)args[0] : (int)args[0];
                    return intent;
                case "getAction": return Field(intent, "action");
                case "getData": return Field(intent, "data");
                case "getPackage": return Field(intent, "package");
            }
            throw NoMethod(Intent, method, false);
        }

        static object CallUri(AndroidJavaObject uri, string method) {
            string text = (string)uri.fields["uri"];
            switch (method) {
                case "toString": return text;
                case "getScheme": return Scheme(text);
            }
            throw NoMethod(Uri, method, false);
        }

        static object CallActivity(string method, object[] args) {
            switch (method) {
                case "startActivity":
                    StartActivity(args.Length > 0 ? args[0] as AndroidJavaObject : null);
                    return null;
                // Returns true without sending the app to the background, so no pause or focus
                // change follows as it would on a device.
                case "moveTaskToBack": return true;
                case "getPackageName": return Application.identifier;
            }
            throw NoMethod(Activity, method, false);
        }

        /// <summary>Only a web link with no package set finds an app (the browser); no store or social app is installed.</summary>
        static void StartActivity(AndroidJavaObject intent) {
            if (intent == null || intent.className != Intent) throw Java("java.lang.NullPointerException", "intent is null");
            var pkg = Field(intent, "package") as string;
            var data = Field(intent, "data") as AndroidJavaObject;
            string link = data != null ? (string)data.fields["uri"] : null;
            string scheme = link != null ? Scheme(link) : null;
            bool web = scheme == "http" || scheme == "https";
            if (pkg == null && web) {
                Application.openedUrls.Add(link);
                Debug.Log("startActivity: " + Describe(intent));
                return;
            }
            throw Java("android.content.ActivityNotFoundException", "No Activity found to handle " + Describe(intent));
        }

        static object Field(AndroidJavaObject obj, string name) => obj.fields.TryGetValue(name, out var v) ? v : null;

        static string Scheme(string link) {
            int colon = link.IndexOf(':');
            return colon > 0 ? link.Substring(0, colon).ToLowerInvariant() : null;
        }

        internal static string Describe(AndroidJavaObject obj) {
            if (obj.className == Uri) return (string)obj.fields["uri"];
            if (obj.className != Intent) return obj.className;
            var parts = new List<string>();
            if (Field(obj, "action") is string act) parts.Add("act=" + act);
            if (Field(obj, "data") is AndroidJavaObject dat) parts.Add("dat=" + Describe(dat));
            if (Field(obj, "package") is string pkg) parts.Add("pkg=" + pkg);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}
