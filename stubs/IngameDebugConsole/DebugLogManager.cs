// Small working replacement of IngameDebugConsole's DebugLogManager: the console window, with its visible state.
using UnityEngine;

namespace IngameDebugConsole {
    /// <summary>One console lives for the whole run: the first one kept across scenes, later copies destroy themselves.</summary>
    public class DebugLogManager : MonoBehaviour {
        public static DebugLogManager instance { get; private set; }

        bool logWindowVisible;

        void Awake() {
            if (instance != null && instance != this) {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnDestroy() {
            if (instance == this) instance = null;
        }

        public bool IsVisible() => logWindowVisible;

        public void ShowLogWindow() {
            logWindowVisible = true;
            Debug.Log("Debug log window shown");
        }

        public void HideLogWindow() {
            logWindowVisible = false;
            Debug.Log("Debug log window hidden");
        }
    }
}
