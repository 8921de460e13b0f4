// Stand-in for UnityEngine.Application, Screen and the player settings: an Android phone whose folders the host sets.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage { English = 10, Unknown = 43 }

    public static class Application {
        static string persistentPath = "";

        /// <summary>The host sets the data folders; PlayerPrefs and the granted permissions live in the persistent one.</summary>
        public static string persistentDataPath {
            get => persistentPath;
            set {
                persistentPath = value;
                PlayerPrefs.Reload();
                Android.Permission.Reload();
            }
        }

        public static string streamingAssetsPath { get; set; } = "";
        public static string temporaryCachePath => System.IO.Path.GetTempPath();
        public static string dataPath => streamingAssetsPath;
        public static string identifier { get; set; } = "com.example.game";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Company";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2021.3.0f1";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => true;
        public static bool isFocused => true;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Every URL opened, in order; nothing is opened for real.</summary>
        public static readonly List<string> openedUrls = new List<string>();

        public static bool quitRequested { get; private set; }

        public static event Action quitting;

        public static void OpenURL(string url) {
            openedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit() => Quit(0);

        /// <summary>
        /// Quit only sets the flag, logs and raises quitting; the program keeps running, whereas
        /// Unity closes the player.
        /// </summary>
        public static void Quit(int exitCode) {
            quitRequested = true;
            Debug.Log("Application.Quit(" + exitCode + ")");
            quitting?.Invoke();
        }

        internal static void Reset() {
            openedUrls.Clear();
            quitRequested = false;
        }
    }

    public struct Resolution {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class QualitySettings {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }

    public static class SystemInfo {
        /// <summary>
        /// The same fixed string on every run, unlike Unity, which returns an id unique to the
        /// device.
        /// </summary>
        public static string deviceUniqueIdentifier => "00000000000000000000000000000000";
        public static string deviceModel => "Phone";
        public static string operatingSystem => "Android OS 13 / API-33";
        public static int systemMemorySize => 4096;
        public static int processorCount => Environment.ProcessorCount;
    }
}
