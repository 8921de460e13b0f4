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

        /// <summary>A drag from start (the middle of the screen unless given) by (dx, dy) pixels, over seconds.</summary>
        public static void Drag(float dx, float dy, float seconds, Vector2? from = null)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.FrameStep));
            var start = from ?? ScreenCenter;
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

        /// <summary>A key down on one frame and up on the next; then what it starts runs for half a second.</summary>
        public static void Key(KeyCode key)
        {
            UnityEngine.Input.SetKey(key, true);
            Engine.Frame();
            UnityEngine.Input.SetKey(key, false);
            Engine.Frames(30);
        }

        static IEnumerable<Transform> Roots() => UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null);

        /// <summary>
        /// Finds an object by its path from a root, inactive objects included. A segment "Name#n" is the
        /// n-th object of that name among its siblings, counting from 1.
        /// </summary>
        public static GameObject Find(string path) => Find(Roots(), path.Trim('/').Split('/'))?.gameObject;

        static Transform Find(IEnumerable<Transform> siblings, string[] parts)
        {
            string name = parts[0];
            int hash = name.LastIndexOf('#');
            var named = hash > 0 && int.TryParse(name.Substring(hash + 1), out int n)
                ? siblings.Where(t => t.name == name.Substring(0, hash)).Skip(n - 1).Take(1)
                : siblings.Where(t => t.name == name);
            foreach (var t in named)
            {
                var found = parts.Length == 1 ? t : Find(t.Cast<Transform>(), parts.Skip(1).ToArray());
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The path that Find takes back, with "#n" where siblings share the name.</summary>
        public static string PathOf(Transform t)
        {
            var same = (t.parent == null ? Roots() : t.parent.Cast<Transform>()).Where(s => s.name == t.name).ToList();
            string part = same.Count > 1 ? t.name + "#" + (same.IndexOf(t) + 1) : t.name;
            return t.parent == null ? part : PathOf(t.parent) + "/" + part;
        }

        /// <summary>Whether a touch can reach the object: it is active and shown, and no CanvasGroup above it turns raycasts off.</summary>
        static bool Touchable(GameObject go) => go.activeInHierarchy && Shown(go.transform, group => !group.blocksRaycasts);

        /// <summary>Every canvas above is enabled, and no enabled CanvasGroup above, up to one that ignores its parents, hides it.</summary>
        static bool Shown(Transform t, Func<CanvasGroup, bool> hides)
        {
            if (t.GetComponentsInParent<Canvas>().Any(c => !c.enabled)) return false;
            for (; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled) continue;
                if (hides(group)) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }

        /// <summary>Presses a button as a tap on it would: only a touchable, interactable one reacts.</summary>
        public static string Press(string path)
        {
            var go = Find(path);
            if (go == null) return "no object at " + path;
            var button = go.GetComponent<UnityEngine.UI.Button>();
            if (button == null) return path + " is not a button";
            if (!Touchable(go) || !button.IsInteractable()) return path + " is not pressable now";
            button.onClick.Invoke();
            Engine.Frames(30);
            return "pressed " + path;
        }

        /// <summary>
        /// Types text into the selected input field, then Enter. The field selects its text when it is
        /// selected, so the first character replaces it, and each character changes the text.
        /// </summary>
        public static string Type(string text)
        {
            var selected = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
            var field = selected == null ? null : selected.GetComponent<TMPro.TMP_InputField>();
            if (field == null || !Touchable(selected) || !field.IsInteractable()) return "no input field is selected";
            for (int i = 1; i <= text.Length; i++) field.text = text.Substring(0, i);
            field.onEndEdit.Invoke(field.text);
            Engine.Frames(30);
            return "typed into " + PathOf(selected.transform);
        }

        /// <summary>A command line typed into the debug log window's command input, which only the open window shows.</summary>
        public static string RunConsoleCommand(string commandLine)
        {
            if (!DebugConsole.IsVisible()) return "the console is closed";
            IngameDebugConsole.DebugLogConsole.ExecuteCommand(commandLine);
            Engine.Frames(30);
            return "ran " + commandLine;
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

        static string At(Vector3 p) => $"({p.x:0.0}, {p.y:0.0}, {p.z:0.0})";

        /// <summary>
        /// What the screen would show: each visible text and input field with its path, and during a
        /// level the runner's colour, the bricks that it can collect on its stage, a key or power-up
        /// there, the stage's bridges and each rival.
        /// </summary>
        public static string Look()
        {
            var text = new System.Text.StringBuilder();
            var cameras = UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
            foreach (var root in Roots())
            {
                foreach (var label in root.GetComponentsInChildren<Behaviour>())
                {
                    string value = label is TMPro.TMP_Text tmp && tmp.color.a > 0f ? tmp.text : (label as TMPro.TMP_InputField)?.text;
                    if (string.IsNullOrEmpty(value) || !label.enabled) continue;
                    // A text in the world shows while a camera sees it; one on a canvas, unless its canvas or a group hides it.
                    bool shown = label is TMPro.TextMeshPro
                        ? cameras.Select(c => c.WorldToViewportPoint(label.transform.position)).Any(v => v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f)
                        : Shown(label.transform, group => group.alpha <= 0f);
                    if (shown) text.AppendLine(PathOf(label.transform) + ": " + value);
                }
            }
            var player = LevelGenerator.instance == null ? null : LevelGenerator.instance.Player;
            var state = GameManager.instance == null ? GameManager.State.NONE : GameManager.instance.GetState();
            if (player == null || state != GameManager.State.PLAYING && state != GameManager.State.READY_TO_PLAY) return text.ToString();

            var stage = LevelGenerator.instance.LevelStages[player.currentStage];
            var bricks = stage.GetColoredCollectibles(player.color).Where(c => c.CanBeCollected(player.color) && c.gameObject.activeInHierarchy);
            text.AppendLine($"runner colour {player.color}, at {At(player.transform.position)}, stage {player.currentStage}, bricks {player.GetCollectiblesCount()}");
            text.AppendLine("its bricks on the stage: " + string.Join(" ", bricks.Select(c => At(c.transform.position))));
            foreach (var key in stage.GetComponentsInChildren<KeyController>().Where(k => !k.collected)) text.AppendLine("key at " + At(key.transform.position));
            foreach (var powerUp in stage.GetComponentsInChildren<PowerUp>()) text.AppendLine("power-up at " + At(powerUp.transform.position));
            foreach (var bridge in stage.Bridges) text.AppendLine($"bridge from {At(bridge.transform.position)} to {At(bridge.endPosition)}");
            foreach (var (rival, i) in LevelGenerator.instance.NonPlayers.Select((r, i) => (r, i + 1)))
                text.AppendLine($"rival {i} at {At(rival.transform.position)}, stage {rival.currentStage}, bricks {rival.GetCollectiblesCount()}");
            return text.ToString();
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
            string rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "quit":
                    return false;
                case "tap":
                    Tap();
                    break;
                case "drag" when words.Length == 4 || words.Length == 6:
                    Vector2? from = words.Length == 6 ? new Vector2(float.Parse(words[4], inv), float.Parse(words[5], inv)) : null;
                    Drag(float.Parse(words[1], inv), float.Parse(words[2], inv), float.Parse(words[3], inv), from);
                    break;
                case "press" when words.Length == 2:
                    output.WriteLine(Press(words[1]));
                    break;
                case "key" when words.Length == 2 && Enum.TryParse(words[1], true, out KeyCode key):
                    Key(key);
                    break;
                case "type" when words.Length > 1:
                    output.WriteLine(Type(rest));
                    break;
                case "console" when words.Length > 1:
                    output.WriteLine(RunConsoleCommand(rest));
                    break;
                case "look":
                    output.Write(Look());
                    break;
                case "frames" when words.Length == 2:
                    Engine.Frames(int.Parse(words[1], inv));
                    break;
                default:
                    output.WriteLine("commands: tap | drag dx dy seconds [x y] | press <object path> | key <KeyCode> | type <text> | console <command line> | look | frames N | quit");
                    return true;
            }
            output.WriteLine(Status());
            return true;
        }
    }
}
