using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The host's part of the Unity player: it registers the scenes and resources, loads the first
    /// scene, runs frames, and turns typed commands into touches and button presses.
    /// </summary>
    public static class Host
    {
        public const string FirstScene = "StartupScene";

        /// <summary>The layers of the project's tag manager.</summary>
        static readonly string[] Layers = { "Ground", "Bone", "Craft", "RoadMap" };

        static readonly object listenerOwner = new object();

        public static int InitCount { get; private set; }

        /// <summary>The stand-in Vortex cross-promotion server on 127.0.0.1, serving Data/Vortex; one for the run.</summary>
        public static Vortex.VortexServer VortexServer { get; private set; }

        public static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        /// <summary>A fresh engine whose saves live in persistentDataPath.</summary>
        public static void Setup(string persistentDataPath)
        {
            Engine.Reset();
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
            Application.streamingAssetsPath = DataFile("StreamingAssets");
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            VortexServer ??= new Vortex.VortexServer(DataFile("Vortex"));
            for (int i = 0; i < Layers.Length; i++) LayerMask.SetLayerName(8 + i, Layers[i]);
            LocalizationSettings.SetAvailableLocales("en", "fa", "de");
            InitCount = 0;
            Assets.Register();
            Engine.RegisterScene("StartupScene", StartupScene.Build);
            Engine.RegisterScene("GameScene", GameScene.Build);
        }

        /// <summary>Loads the first scene and runs frames until the game scene's first Init has passed.</summary>
        public static void Boot(int maxFrames = 3000)
        {
            Engine.LoadFirstScene(FirstScene);
            EventManager.instance.AddListener<Events.Core.Init>(listenerOwner, () => InitCount++);
            string step = null;
            RunUntil(() =>
            {
                PrintLoadingStep(ref step);
                return InitCount > 0;
            }, maxFrames);
            Engine.Frames(60);
        }

        /// <summary>Prints the loading queue's next step when it changes.</summary>
        static void PrintLoadingStep(ref string step)
        {
            var queue = (System.Collections.IList)Get(ResourceManager.instance, "loadingQueue");
            string next = queue.Count > 0 ? (string)Get(queue[0], "name") : null;
            if (next != null && next != step) Console.WriteLine("loading: " + next);
            step = next;
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Engine.Frame();
            }
            return condition();
        }

        //======================================================================
        // Input
        //======================================================================

        static Vector2 ScreenCenter => new Vector2(Screen.width / 2f, Screen.height / 2f);

        /// <summary>A tap in the middle of the screen: down on one frame, up on the next.</summary>
        public static void Tap()
        {
            var position = ScreenCenter;
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Began });
            Engine.Frame();
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Ended });
            Engine.Frame();
        }

        /// <summary>A drag from the middle of the screen by (dx, dy) pixels, over seconds.</summary>
        public static void Drag(float dx, float dy, float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.FrameStep));
            var start = ScreenCenter;
            var step = new Vector2(dx, dy) / frames;
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = start, phase = TouchPhase.Began });
            Engine.Frame();
            for (int i = 1; i <= frames; i++)
            {
                UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = start + step * i, deltaPosition = step, deltaTime = Time.FrameStep, phase = TouchPhase.Moved });
                Engine.Frame();
            }
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = start + step * frames, phase = TouchPhase.Ended });
            Engine.Frame();
        }

        /// <summary>Finds an object by its path from a root, inactive objects included.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Trim('/').Split('/');
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null && t.name == parts[0]))
            {
                var found = parts.Length == 1 ? root : root.Find(string.Join("/", parts.Skip(1)));
                if (found != null) return found.gameObject;
            }
            return null;
        }

        /// <summary>Presses a button as a tap on it would: only an active, interactable one reacts.</summary>
        public static string Press(string path)
        {
            var go = Find(path);
            if (go == null) return "no object at " + path;
            var button = go.GetComponent<UnityEngine.UI.Button>();
            if (button == null) return path + " is not a button";
            if (!go.activeInHierarchy || !button.IsInteractable()) return path + " is not pressable now";
            button.onClick.Invoke();
            Engine.Frames(30);
            return "pressed " + path;
        }

        //======================================================================
        // State
        //======================================================================

        /// <summary>The menus showing, the level, the runner and the gems.</summary>
        public static string Status()
        {
            var ui = UiManagerBase.main;
            var menus = new List<string>();
            var canvas = ui == null ? null : ui.transform.Find("Canvas");
            if (canvas != null)
            {
                foreach (Transform child in canvas)
                {
                    if (child.GetComponent<UiElement>() != null && Ui.IsActive(child.gameObject)) menus.Add(child.name);
                }
            }
            var roadMap = UnityEngine.Object.FindObjectOfType<RoadMap>();
            if (roadMap != null && roadMap.IsVisible()) menus.Add("RoadMap");
            string level = LevelManager.instance == null ? "-" :
                LevelManager.instance.IsBonusLevel() ? "bonus level" : "level " + LevelManager.instance.GetCommonLevelNumber();
            string state = GameManager.instance == null ? "" : ", " + GameManager.instance.GetState();
            var player = LevelGenerator.instance == null ? null : LevelGenerator.instance.Player;
            if (player != null)
            {
                var at = player.transform.position;
                state += $" | runner at ({at.x:0.0}, {at.y:0.0}, {at.z:0.0}), stage {player.currentStage}, bricks {player.GetCollectiblesCount()}";
            }
            if (InventoryManager.instance != null) state += $" | gems {InventoryManager.instance.GetGemCount()}";
            return "menus: " + (menus.Count == 0 ? "none" : string.Join(", ", menus)) + " | " + level + state;
        }

        //======================================================================
        // Commands
        //======================================================================

        /// <summary>Runs one typed command; false on quit.</summary>
        public static bool Run(string line, TextWriter output)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            switch (words[0])
            {
                case "quit":
                    return false;
                case "tap":
                    Tap();
                    break;
                case "drag" when words.Length == 4:
                    Drag(float.Parse(words[1], inv), float.Parse(words[2], inv), float.Parse(words[3], inv));
                    break;
                case "press" when words.Length == 2:
                    output.WriteLine(Press(words[1]));
                    break;
                case "frames" when words.Length == 2:
                    Engine.Frames(int.Parse(words[1], inv));
                    break;
                default:
                    output.WriteLine("commands: tap | drag dx dy seconds | press <object path> | frames N | quit");
                    return true;
            }
            output.WriteLine(Status());
            return true;
        }
    }
}
