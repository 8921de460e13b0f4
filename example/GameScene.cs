using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// GameScene: the camera, the game's managers, the UI and the level.
    /// </summary>
    public static class GameScene
    {
        public static void Build()
        {
            var camera = Obj("Main Camera", (Transform)null, typeof(Camera));
            camera.tag = "MainCamera";
        }
    }
}
