/*
 * Builds StartupScene's objects in a fixed order. First come the main camera and the transition
 * overlay. Next comes one "Framework" root holding the framework's managers, audio, the
 * no-internet overlay, toasts, and the level, feature and core UI startup parts. Then the Vortex
 * config is pointed at the host's server, and last come StartupManager and the loading screen.
 * Only the overlay and the Framework root carry DoNotDestroyOnLoad. StartupManager and the loading
 * canvas stay outside both.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// StartupScene: the camera, the transition overlay, the framework's managers and services, and
    /// the loading screen. The managers live under one root that survives the load of GameScene.
    /// </summary>
    public static class StartupScene
    {
        public static void Build()
        {
            // The main camera sits at the scene root, outside the Framework root. The "MainCamera"
            // tag is what lets Camera.main find it.
            var camera = Obj("Main Camera", (Transform)null, typeof(Camera));
            camera.tag = "MainCamera";
            camera.GetComponent<Camera>().backgroundColor = new Color(0.2f, 0.6f, 0.9f);

            // Created before StartupManager, so its Start finds the overlay first.
            var overlay = Obj("SceneTransitionOverlay", (Transform)null, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(Image), typeof(DoNotDestroyOnLoad));
            // The overlay draws through its own child camera, not the main one.
            Obj("Camera", overlay, typeof(Camera));

            // Every manager below is parented to f, so this single DoNotDestroyOnLoad on the root
            // covers all of them.
            var framework = Obj("Framework", (Transform)null, typeof(DoNotDestroyOnLoad));
            var f = framework.transform;
            Add<App>(Obj("App", f), ("config", Config<AppConfig>("AppConfig.json")));
            Obj("EventManager", f, typeof(EventManager));
            Obj("ResourceManager", f, typeof(ResourceManager));
            Obj("Preferences", f, typeof(Preferences));
            Obj("LocaleChangeListener", f, typeof(LocaleChangeListener));
            Obj("SceneTransitionManager", f, typeof(SceneTransitionManager));
            Obj("GameSaveManager", f, typeof(Internal.GameSaveManager));
            Obj("MessageManager", f, typeof(MessageManager));
            Obj("GameTime", f, typeof(GameTime));
            Obj("PlaytimeManager", f, typeof(PlaytimeManager));
            Obj("SessionManager", f, typeof(SessionManager));
            Obj("RetentionManager", f, typeof(RetentionManager));
            Obj("RemoteConfigManager", f, typeof(RemoteConfigManager));
            Obj("RemoteConfigSyncManager", f, typeof(RemoteConfigSyncManager));
            Obj("Journey", f, typeof(Journey), typeof(JourneyDefaultEvents));
            Obj("Query", f, typeof(Query));
            Obj("RedFlags", f, typeof(RedFlags));
            Add<AbTest>(Obj("AbTest", f), ("config", Config<AbTestConfig>("AbTestConfig.json")));
            Obj("Analytics", f, typeof(Analytics), typeof(GameAnalyticsInterface), typeof(AnalyticsExtensions));
            Obj("FpsAnalytics", f, typeof(FpsAnalytics));
            // IapProviderInterface is attached when the object is created, before Add attaches
            // IapManager with its config.
            Add<IapManager>(Obj("IapManager", f, typeof(IapProviderInterface)), ("config", Config<IapConfig>("IapConfig.json")));
            // The three components are added in the order listed, so AdConfig and
            // AdProviderInterface exist before AdManager.
            Obj("AdManager", f, typeof(AdConfig), typeof(AdProviderInterface), typeof(AdManager));
            Add<NotificationManager>(Obj("NotificationManager", f), ("config", Config<NotificationConfig>("NotificationConfig.json")));
            Obj("VibrationManager", f, typeof(VibrationManager));
            Obj("Input", f, typeof(Input), typeof(DJoystick));
            Obj("DebugShortcuts", f, typeof(DebugShortcuts));
            Add<DebugConsole>(Obj("DebugConsole", f), ("consolePrefab", Assets.DebugConsolePrefab()));
            Obj("ScreenshotManager", f, typeof(ScreenshotManager));
            Obj("SocialManager", f, typeof(SocialManager));
            Add<PaletteManager>(Obj("PaletteManager", f), ("cameraBackgroundMaterial", Assets.Material("CameraBackground")), ("fogMaterial", Assets.Material("Fog")));
            // Each helper builds its own named child under f.
            BuildAudio(f);
            BuildNoInternetOverlay(f);
            BuildToasts(f);
            // The game's managers that queue their Init in the loading queue live here too.
            LevelScene.BuildStartup(f);
            // These calls must run before the lookup below. Transform.Find only searches f's
            // direct children by name, so if "VortexAdManager" is not there yet, Find returns null
            // and GetComponent throws.
            FeatureUi.BuildStartup(f);
            CoreUi.BuildStartup(f);
            // The cross-promotion asks the host's stand-in Vortex server.
            var vortex = (VortexConfig)Get(f.Find("VortexAdManager").GetComponent<VortexAdManager>(), "config");
            Set(vortex, "serverUrl", Host.VortexServer.ConfigUrl);

            // StartupManager is created after everything it may look up, at the scene root rather
            // than under f.
            Obj("StartupManager", (Transform)null, typeof(StartupManager));
            BuildLoadingScreen();
        }

        static void BuildAudio(Transform parent)
        {
            var audio = Obj("AudioManager", parent);
            Obj("SFXSource", audio);
            Obj("MusicSource", audio, typeof(AudioSource));
            var sfxConfig = ScriptableObject.CreateInstance<SfxManagerConfig>();
            // The SFX config is created at runtime, so its mixer group is built here from a fresh
            // AudioMixer, with the group named "Sfx".
            Set(sfxConfig, "audioMixerGroup", new UnityEngine.Audio.AudioMixerGroup(new UnityEngine.Audio.AudioMixer(), "Sfx"));
            // The default sound set is keyed "default" and holds the listed clip ids.
            Add<SfxManager>(audio, ("coreConfig", sfxConfig), ("defaultSfxConfig", Assets.Sfx("default", "click", "win", "gem-pickup", "fail-buzzer", "confetti-burst")));
            audio.AddComponent<MusicManager>();
            audio.AddComponent<AudioManager>();
        }

        static void BuildNoInternetOverlay(Transform parent)
        {
            var overlay = Obj("NoInternetOverlay", parent);
            var canvas = Obj("NoInternetCanvas", overlay, typeof(RectTransform), typeof(Canvas));
            var elements = UiObj("Elements", canvas.transform, typeof(CanvasGroup));
            Text("Text", elements.transform, "No Internet connection");
            Obj("NoInternetCamera", overlay, typeof(Camera));
            // NoInternetOverlay is added after its canvas, text and camera children already exist.
            overlay.AddComponent<NoInternetOverlay>();
        }

        /// <summary>ToastMessages pools "toast-message" objects under a canvas beside a camera.</summary>
        static void BuildToasts(Transform parent)
        {
            var root = Obj("Toasts", parent);
            Obj("ToastCamera", root, typeof(Camera));
            var canvas = Obj("ToastCanvas", root, typeof(RectTransform), typeof(Canvas));
            var toasts = UiObj("ToastMessages", canvas.transform);
            var toast = Assets.ToastPrefab();
            var pool = toasts.AddComponent<ToastMessages>();
            // The pool gets a single entry, built by Pooled from the toast prefab and 3.
            Set(pool, "pooledPrefabs", new[] { Pooled(toast, 3) });
        }

        static void BuildLoadingScreen()
        {
            var canvas = Obj("LoadingCanvas", (Transform)null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            var loading = UiObj("Loading", canvas.transform, typeof(LoadingUi));
            var version = Text("Version", loading.transform);
            version.gameObject.AddComponent<SafeAreaUiElement>();
            // The version label starts hidden; SafeAreaUiElement is attached before it is hidden.
            version.gameObject.SetActive(false);
            // In the bar, "Fill" sits under "FillParent", "Glow" sits on the fill, and
            // "Percentage" is a direct child of the bar.
            var bar = Menu<LoadingBar>("LoadingBar", loading.transform);
            var fill = Image("Fill", UiObj("FillParent", bar.transform).transform);
            Image("Glow", fill.transform);
            Text("Percentage", bar.transform);
        }
    }
}
