// Stand-in for UnityEngine.SceneManagement: a scene load runs the builder that the host registered for its name.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        readonly int handleValue;

        internal Scene(int handle) { handleValue = handle; }

        public int handle => handleValue;
        public string name => Engine.SceneName(handleValue);
        public bool isLoaded => handleValue != 0 && handleValue == Engine.activeSceneHandle;
        public bool IsValid() => handleValue != 0;
        /// <summary>
        /// Always -1 in this stub, unlike Unity, which gives a scene's index in the build settings.
        /// </summary>
        public int buildIndex => -1;

        public GameObject[] GetRootGameObjects() {
            int h = handleValue;
            return Engine.RootGameObjects().Where(g => g.sceneHandle == h).ToArray();
        }
    }

    public static class SceneManager {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => 1;

        public static Scene GetActiveScene() => new Scene(Engine.activeSceneHandle);

        /// <summary>As in Unity, the load takes effect at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// The mode argument is never read in this stub, unlike Unity, which uses it to decide
        /// whether already open scenes are closed.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            if (!Engine.HasScene(sceneName)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation { sceneName = sceneName };
            Engine.QueueSceneLoad(op);
            return op;
        }

        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
