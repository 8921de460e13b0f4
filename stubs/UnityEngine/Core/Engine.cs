// Stand-in for the Unity player loop: the host drives frames, scenes and resources through this class.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// The engine's state and its frame loop. A frame runs, in Unity's order: pending scene loads, Start,
    /// FixedUpdate with physics and WaitForFixedUpdate, Update with the coroutines and Invokes, tweens,
    /// LateUpdate, WaitForEndOfFrame, then the destroys of the frame.
    /// </summary>
    public static class Engine {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly HashSet<GameObject> registered = new HashSet<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<(Object target, float time)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<int, string> sceneNames = new Dictionary<int, string>();
        static readonly List<AsyncOperation> sceneLoads = new List<AsyncOperation>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        internal static int activeSceneHandle;
        static int nextSceneHandle = 1;
        static int deferActivation;
        static float fixedAccumulator;

        /// <summary>Called once a frame after Update, as DOTween's own component does.</summary>
        internal static event Action Updated;

        /// <summary>Called by Reset so that replacements drop their static state.</summary>
        internal static event Action Resetting;

        //======================================================================
        // Host API
        //======================================================================

        public static void RegisterScene(string name, Action builder) => sceneBuilders[name] = builder;

        public static void RegisterResource(string path, Object asset) => resources[path] = asset;

        internal static Object LoadResource(string path) => resources.TryGetValue(path, out var o) ? o : null;

        internal static IEnumerable<Object> AllResources() => resources.Values;

        /// <summary>The ScriptableObjects in memory: the ones created, until the next reset.</summary>
        internal static void RegisterScriptableObject(ScriptableObject so) => scriptableObjects.Add(so);

        internal static IEnumerable<ScriptableObject> LoadedScriptableObjects() => scriptableObjects.Where(s => !s.destroyed).ToArray();

        internal static bool HasScene(string name) => sceneBuilders.ContainsKey(name);

        internal static string SceneName(int handle) => sceneNames.TryGetValue(handle, out var n) ? n : "";

        /// <summary>
        /// Builds an asset, such as a prefab: its objects belong to no scene, get no callbacks and are
        /// found by no lookup; Instantiate makes live copies of it.
        /// </summary>
        public static T BuildAsset<T>(Func<T> build) where T : Object {
            deferActivation++;
            T asset;
            try {
                asset = build();
            }
            finally {
                deferActivation--;
            }
            var root = asset as GameObject ?? (asset as Component)?.gameObject;
            if (root != null) {
                foreach (var go in Subtree(root)) registered.Remove(go);
                gameObjects.RemoveAll(g => !registered.Contains(g));
            }
            return asset;
        }

        /// <summary>Loads a scene at once, as the player loads the first scene of the build.</summary>
        public static void LoadFirstScene(string name) => LoadSceneNow(name);

        /// <summary>Destroys every object and clears scenes, resources, time and input.</summary>
        public static void Reset() {
            // Objects are only marked destroyed here, with no OnDisable or OnDestroy calls, unlike
            // Unity, which calls them when a scene is unloaded.
            foreach (var go in gameObjects) MarkDestroyed(go);
            gameObjects.Clear();
            registered.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            destroyQueue.Clear();
            sceneBuilders.Clear();
            sceneNames.Clear();
            sceneLoads.Clear();
            resources.Clear();
            scriptableObjects.Clear();
            activeSceneHandle = 0;
            deferActivation = 0;
            fixedAccumulator = 0;
            Coroutines.Clear();
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            Application.Reset();
            // Each reset starts from seed 0, so runs repeat; Unity picks a different seed at
            // startup.
            Random.InitState(0);
            Resetting?.Invoke();
        }

        public static void Frames(int count) {
            for (int i = 0; i < count; ++i) Frame();
        }

        public static void Frame() {
            Time.BeginFrame();
            ProcessSceneLoads();
            RunPendingStarts();

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f) {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                CallAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutines.Resume(Coroutines.Phase.FixedUpdate);
                Time.EndFixedStep();
                RunPendingStarts();
            }

            CallAll("Update");
            Coroutines.Resume(Coroutines.Phase.Update);
            Updated?.Invoke();
            RunPendingStarts();
            CallAll("LateUpdate");
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroyQueue();
            Input.EndFrame();
        }

        //======================================================================
        // Registration and activation
        //======================================================================

        internal static void RegisterCreated(GameObject root) {
            foreach (var go in Subtree(root)) {
                if (registered.Add(go)) gameObjects.Add(go);
            }
        }

        internal static bool IsRegistered(GameObject go) => registered.Contains(go);

        internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(g => !g.destroyed).ToArray();

        internal static IEnumerable<GameObject> RootGameObjects() => AllGameObjects().Where(g => g.transform.parent == null);

        internal static IEnumerable<GameObject> Subtree(GameObject root) {
            yield return root;
            foreach (var child in root.transform.children.ToArray()) {
                foreach (var go in Subtree(child.gameObject)) yield return go;
            }
        }

        internal static void Activate(GameObject root) {
            if (deferActivation == 0) RefreshActivation(root);
        }

        internal static void ActivateComponent(Component c) {
            if (deferActivation == 0 && c is Behaviour b) RefreshBehaviour(b);
        }

        internal static void RefreshActivation(GameObject root) {
            if (deferActivation > 0) return;
            foreach (var go in Subtree(root).ToArray()) {
                foreach (var c in go.components.ToArray()) {
                    if (c is Behaviour b) RefreshBehaviour(b);
                }
            }
        }

        internal static void RefreshBehaviour(Behaviour b) {
            if (b.destroyed || deferActivation > 0) return;
            var go = b.gameObject;
            bool goActive = go.activeInHierarchy;
            if (goActive && !b.awoken) {
                b.awoken = true;
                if (b is MonoBehaviour mb) {
                    behaviours.Add(mb);
                    Messages.Callback(mb, "Awake");
                }
                if (b.destroyed || !go.activeInHierarchy) return;
            }
            bool shouldBeEnabled = b.enabled && go.activeInHierarchy;
            if (shouldBeEnabled && !b.enableCalled) {
                b.enableCalled = true;
                if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
                b.EngineEnabled();
                if (b is MonoBehaviour mb) Messages.Callback(mb, "OnEnable");
            }
            else if (!shouldBeEnabled && b.enableCalled) {
                b.enableCalled = false;
                b.EngineDisabled();
                if (b is MonoBehaviour mb) {
                    if (!go.activeInHierarchy) Coroutines.StopAll(mb);
                    Messages.Callback(mb, "OnDisable");
                }
            }
        }

        static void RunPendingStarts() {
            while (pendingStart.Count > 0) {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var b in batch) {
                    if (b.destroyed || b.started || !b.isActiveAndEnabled) {
                        continue;
                    }
                    b.started = true;
                    if (b is MonoBehaviour mb) {
                        var result = Messages.Callback(mb, "Start");
                        if (result is System.Collections.IEnumerator routine && !mb.destroyed) Coroutines.Start(mb, routine);
                    }
                }
            }
        }

        static void CallAll(string method) {
            foreach (var mb in behaviours.ToArray()) {
                if (mb.destroyed || !mb.started || !mb.isActiveAndEnabled) continue;
                Messages.Callback(mb, method);
            }
        }

        //======================================================================
        // Destruction
        //======================================================================

        internal static void ScheduleDestroy(Object target, float delay) => destroyQueue.Add((target, Time.time + delay));

        static void ProcessDestroyQueue() {
            var due = destroyQueue.Where(d => d.time <= Time.time + 1e-6f).ToArray();
            destroyQueue.RemoveAll(d => d.time <= Time.time + 1e-6f);
            foreach (var d in due) DestroyNow(d.target);
        }

        internal static void DestroyNow(Object target) {
            if (target.destroyed) return;
            if (target is GameObject go) {
                DestroyGameObject(go);
            }
            else if (target is Component c) {
                if (c is Transform) {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else {
                target.destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go) {
            var all = Subtree(go).ToArray();
            foreach (var g in all) {
                foreach (var c in g.components.ToArray()) {
                    if (c is MonoBehaviour mb && mb.enableCalled) {
                        mb.enableCalled = false;
                        mb.EngineDisabled();
                        Messages.Callback(mb, "OnDisable");
                    }
                }
            }
            foreach (var g in all) {
                foreach (var c in g.components.ToArray()) DestroyComponent(c);
            }
            go.transform.parentRef?.children.Remove(go.transform);
            go.transform.parentRef = null;
            foreach (var g in all) {
                g.destroyed = true;
                registered.Remove(g);
            }
            gameObjects.RemoveAll(g => g.destroyed);
        }

        static void DestroyComponent(Component c) {
            if (c.destroyed) return;
            if (c is Behaviour behaviour && behaviour.enableCalled && !(c is MonoBehaviour)) {
                behaviour.enableCalled = false;
                behaviour.EngineDisabled();
            }
            if (c is MonoBehaviour mb) {
                if (mb.enableCalled) {
                    mb.enableCalled = false;
                    mb.EngineDisabled();
                    Messages.Callback(mb, "OnDisable");
                }
                Coroutines.StopAll(mb);
                Coroutines.CancelInvoke(mb, null);
                if (mb.awoken) Messages.Callback(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        static void MarkDestroyed(GameObject go) {
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        //======================================================================
        // Scenes
        //======================================================================

        internal static void QueueSceneLoad(AsyncOperation operation) => sceneLoads.Add(operation);

        static void ProcessSceneLoads() {
            foreach (var op in sceneLoads.ToArray()) {
                if (!op.allowSceneActivation) {
                    // Progress stays at 0.9 while activation is held. Once activation is allowed,
                    // the load finishes at the start of the next frame, so progress never shows
                    // the gradual values below 0.9 that Unity reports.
                    op.SetProgress(0.9f);
                    continue;
                }
                sceneLoads.Remove(op);
                LoadSceneNow(op.sceneName);
                op.Complete();
            }
        }

        internal static void LoadSceneNow(string name) {
            if (!sceneBuilders.TryGetValue(name, out var builder)) {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var root in RootGameObjects().ToArray()) {
                if (!root.dontDestroyOnLoad) DestroyNow(root);
            }
            int handle = nextSceneHandle++;
            sceneNames[handle] = name;
            activeSceneHandle = handle;
            int firstNew = gameObjects.Count;
            deferActivation++;
            try {
                builder();
            }
            finally {
                deferActivation--;
            }
            foreach (var go in gameObjects.Skip(firstNew).Where(g => g.transform.parent == null).ToArray()) {
                RefreshActivation(go);
            }
            SceneManagement.SceneManager.RaiseSceneLoaded(new SceneManagement.Scene(handle));
        }
    }
}
