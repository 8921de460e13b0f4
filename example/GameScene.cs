using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// GameScene: the cameras, the EventSystem, the game's managers, the UI under UiManager's
    /// "Canvas", and the level's managers. Levels themselves are built by LevelGenerator from the
    /// maps that Assets registers.
    /// </summary>
    public static class GameScene
    {
        public static void Build()
        {
            var camera = Obj("Main Camera", (Transform)null, typeof(Camera));
            camera.tag = "MainCamera";
            var uiCamera = Obj("UICamera", (Transform)null, typeof(Camera));
            Obj("EventSystem", (Transform)null, typeof(EventSystem));

            var managers = Obj("Managers", (Transform)null).transform;
            var ui = Obj("UiManager", (Transform)null);
            var canvas = Obj("Canvas", ui, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler)).transform;
            canvas.GetComponent<Canvas>().worldCamera = uiCamera.GetComponent<Camera>();

            LevelScene.Build(managers, camera);
            CoreUi.Build(canvas, managers);
            FeatureUi.Build(canvas, managers);

            Add<UiManager>(ui, ("hasGemGroup", true), ("hasKeyGroup", true), ("hasScoreGroup", false), ("hasProgressBar", false));
        }
    }
}
