// Stand-in for UnityEngine.Android's runtime permissions: a request is granted (the user taps Allow) and its callback runs on the next frame;
// granted permissions stay granted, kept with the app's data in the persistent data folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Android {
    public class PermissionCallbacks {
        public event Action<string> PermissionGranted;
        public event Action<string> PermissionDenied;
        public event Action<string> PermissionDeniedAndDontAskAgain;

        internal void Answer(string permission, bool granted, bool dontAskAgain) {
            if (granted) PermissionGranted?.Invoke(permission);
            else if (dontAskAgain) PermissionDeniedAndDontAskAgain?.Invoke(permission);
            else PermissionDenied?.Invoke(permission);
        }
    }

    public struct Permission {
        public const string Camera = "android.permission.CAMERA";
        public const string Microphone = "android.permission.RECORD_AUDIO";
        public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";
        public const string CoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE";
        public const string ExternalStorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";

        static readonly HashSet<string> granted = new HashSet<string>();
        static readonly Dictionary<string, int> denials = new Dictionary<string, int>();
        static readonly List<(string permission, PermissionCallbacks callbacks, int frame)> pending = new List<(string, PermissionCallbacks, int)>();

        /// <summary>
        /// What the user answers to the next requests: true (Allow) unless the host or a test says otherwise. As on
        /// Android 11 and later, the second denial of a permission means "don't ask again".
        /// </summary>
        public static bool userAllows = true;

        static Permission() {
            Engine.Updated += AnswerPending;
            Engine.Resetting += () => {
                granted.Clear();
                denials.Clear();
                pending.Clear();
                userAllows = true;
            };
        }

        static string FilePath => Application.persistentDataPath.Length == 0 ? null : Path.Combine(Application.persistentDataPath, "permissions.txt");

        internal static void Reload() {
            granted.Clear();
            var path = FilePath;
            if (path != null && File.Exists(path)) granted.UnionWith(File.ReadAllLines(path));
        }

        public static bool HasUserAuthorizedPermission(string permission) => granted.Contains(permission);

        public static void RequestUserPermission(string permission) => RequestUserPermission(permission, null);

        public static void RequestUserPermission(string permission, PermissionCallbacks callbacks) {
            pending.Add((permission, callbacks, Time.frameCount));
        }

        public static void RequestUserPermissions(string[] permissions, PermissionCallbacks callbacks) {
            foreach (var p in permissions) RequestUserPermission(p, callbacks);
        }

        static void AnswerPending() {
            var due = pending.FindAll(p => p.frame < Time.frameCount);
            if (due.Count == 0) return;
            pending.RemoveAll(p => p.frame < Time.frameCount);
            foreach (var (permission, callbacks, _) in due) {
                denials.TryGetValue(permission, out int count);
                bool allow = granted.Contains(permission) || userAllows && count < 2;
                if (allow) {
                    // Granted permissions are written to permissions.txt, but denial counts live
                    // only in memory, so "don't ask again" is forgotten on a host reset, unlike
                    // Android, which keeps it across restarts.
                    if (granted.Add(permission) && FilePath != null) File.WriteAllLines(FilePath, granted);
                    callbacks?.Answer(permission, true, false);
                    continue;
                }
                denials[permission] = ++count;
                callbacks?.Answer(permission, false, count >= 2);
            }
        }
    }
}
