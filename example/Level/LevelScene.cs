using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The level's side of GameScene: the managers that load, build and play a level, the skins,
    /// and the maps and pool prefabs they use.
    /// </summary>
    public static class LevelScene
    {
        public static void Build(Transform managers, GameObject mainCamera)
        {
        }

        /// <summary>Registers the maps that LevelGenerator loads.</summary>
        public static void RegisterResources()
        {
        }
    }
}
