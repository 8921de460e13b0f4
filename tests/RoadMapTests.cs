/*
 * Play-mode tests for the road map, the per-world colours and the palette system. Each test boots
 * with Boot.Game and loads a level with LoadLevel. It then drives input through Host taps and
 * console drag commands, advances Engine.Frames, and checks the camera position, visibility,
 * occlusion events and colours. The helpers at the top read the scroll position, send a scripted
 * drag and compare colours.
 */
using System.Linq;
using Example;
using IngameDebugConsole;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    public class RoadMapTests
    {
        /// <summary>
        /// The camera's local z is the scroll position along the map; the drag test shows that an
        /// upward drag (negative dy) raises it.
        /// </summary>
        static float CameraZ => Host.Find("RoadMap/Camera").transform.localPosition.z;

        /// <summary>The example's drag by dy pixels over seconds from the bottom quarter of the screen, off the current level's button.</summary>
        static void Drag(float dy, float seconds) =>
            Host.Run(System.FormattableString.Invariant($"drag 0 {dy} {seconds} {Screen.width / 2} {Screen.height / 4}"), System.IO.TextWriter.Null);

        /// <summary>
        /// Only r, g and b are compared, each within 0.001, so alpha is ignored; the failure
        /// message prints both colours.
        /// </summary>
        static void AssertColor(Color expected, Color actual)
        {
            Assert.True(Mathf.Abs(expected.r - actual.r) < 1e-3f && Mathf.Abs(expected.g - actual.g) < 1e-3f && Mathf.Abs(expected.b - actual.b) < 1e-3f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void TheRoadMapShowsAtLevel3AndATapOnTheCurrentLevelHidesItForTheLevelToStart()
        {
            Boot.Game();
            Assert.False(RoadMap.instance.IsVisible());
            int occluded = 0, unoccluded = 0;
            // A fresh object is the owner key for both listeners below.
            var owner = new object();
            // The two counters record how often each event fires, so the test can check that
            // showing and hiding raise exactly one each.
            EventManager.instance.AddListener<Events.UI.WorldOccluded>(owner, () => occluded++);
            EventManager.instance.AddListener<Events.UI.WorldNoLongerOccluded>(owner, () => unoccluded++);
            LoadLevel(3);
            Assert.True(RoadMap.instance.IsVisible());
            Assert.Equal(1, occluded);
            Assert.False(IsShowing("StartMenu"));

            // The first tap hides the map. The 60 frames let the hide finish before the start menu
            // is checked, and the second tap then starts play.
            Host.Tap();
            Engine.Frames(60);
            Assert.False(RoadMap.instance.IsVisible());
            Assert.Equal(1, unoccluded);
            Assert.True(IsShowing("StartMenu"));
            Host.Tap();
            Assert.Equal(GameManager.State.PLAYING, GameManager.instance.GetState());
        }

        [Fact]
        public void ADragOrAFlingScrollsTheRoadMapThroughPooledChunks()
        {
            Boot.Game();
            LoadLevel(3);
            // Passing true also counts inactive chunks, so the later equal count shows that
            // scrolling reuses the pool instead of creating chunks.
            int chunkObjects = Object.FindObjectsOfType<RoadMapChunk>(true).Length;

            float z = CameraZ;
            // An upward drag of half a screen over half a second; z must rise at release and keep
            // rising over the next 60 frames as the fling carries on.
            Drag(-Screen.height / 2f, 0.5f);
            float released = CameraZ;
            Assert.True(released > z);
            Engine.Frames(60);
            Assert.True(CameraZ > released);
            Assert.True(RoadMap.instance.IsVisible());

            // Ten fast full-screen drags of a sixth of a second each fling far along the map;
            // every chunk then holds an index above 3, so the early chunks were recycled.
            for (int i = 0; i < 10; i++) Drag(-Screen.height, 1 / 6f);
            Engine.Frames(120);
            Assert.True(CameraZ > 5f);
            Assert.Equal(chunkObjects, Object.FindObjectsOfType<RoadMapChunk>(true).Length);
            Assert.All(Host.Find("RoadMap/Chunks").GetComponentsInChildren<RoadMapChunk>(), c => Assert.True(c.GetIndex() > 3));
        }

        [Fact]
        public void EachTenLevelsHaveAWorldThatColoursTheCameraTheMaterialsAndTheUiAndEnvChangesIt()
        {
            Boot.Game();
            // Level 11 is the first level of the second block of ten, so its world sets both the
            // camera and the UI colour.
            LoadLevel(11);
            AssertColor(new Color(0.95f, 0.8f, 0.55f), Camera.main.backgroundColor);
            AssertColor(new Color(0.9f, 0.6f, 0.2f), Host.Find("UiManager/Canvas/ChallengesMenu/TopBar").GetComponent<UnityEngine.UI.Image>().color);

            Reload(() => DebugLogConsole.ExecuteCommand("env 2"));
            AssertColor(new Color(0.85f, 0.9f, 0.98f), Camera.main.backgroundColor);
            AssertColor(new Color(0.3f, 0.6f, 0.9f), Host.Find("UiManager/Canvas/ChallengesMenu/TopBar").GetComponent<UnityEngine.UI.Image>().color);
            Reload(() => DebugLogConsole.ExecuteCommand("nextenv"));
            AssertColor(new Color(0.55f, 0.8f, 0.95f), Camera.main.backgroundColor);
        }

        [Fact]
        public void PaletteManagerColoursTheColoredElementAndThePaletteMaterialsAndTheWorldColoursFollow()
        {
            Boot.Game();
            LoadLevel(3);
            AssertColor(new Color(0.9f, 0.4f, 0.3f), Host.Find("RoadMap/PlayerMarker").GetComponent<MeshRenderer>().sharedMaterial.color);

            // The background is set to black first, so the last assertion proves that the
            // PaletteChanged handler restored it.
            Camera.main.backgroundColor = Color.black;
            PaletteManager.instance.SetActivePalette("decorations", "night");

            // The expected decoration colour is the base (0.1, 0.3, 0.5) moved in HSV: hue 0.583
            // becomes 0.633, saturation stays 0.8, and value 0.5 becomes 0.6.
            Color.RGBToHSV(new Color(0.1f, 0.3f, 0.5f), out float h, out float s, out float v);
            var decoration = RoadMapManager.instance.GetCurrentWorld().decorationPrefab.GetComponent<MeshRenderer>().sharedMaterial;
            AssertColor(Color.HSVToRGB(h + 0.05f, s, v + 0.1f), decoration.color);
            // RoadMapManager sets the world's colours again on PaletteChanged.
            AssertColor(RoadMapManager.instance.GetCurrentWorld().backgroundColor, Camera.main.backgroundColor);
        }
    }
}
