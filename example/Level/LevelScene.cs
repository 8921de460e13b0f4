using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The level's side of the game: the managers that load, build and play a level, the skins, and
    /// the maps and pool prefabs they use. The managers that queue their Init on ResourceManager's
    /// loading queue (LevelManager, SkinsManager, LevelPool) or must register before one does
    /// (Progression, DailyMissions) live in StartupScene's surviving root (BuildStartup); the rest
    /// live in GameScene (Build).
    /// </summary>
    public static class LevelScene
    {
        /// <summary>
        /// StartupScene's part, under its DoNotDestroyOnLoad root: the loading queue runs once, in
        /// StartupScene, so these have to be there when it starts.
        /// </summary>
        public static void BuildStartup(Transform root)
        {
            var level = Obj("Level", root).transform;
            Add<Progression>(Obj("Progression", level), ("config", Config<ProgressionConfig>("Level/ProgressionConfig.json")));
            Obj("LevelManager", level, typeof(LevelManager));
            Add<SkinsManager>(Obj("SkinsManager", level), ("config", LevelSkins.Config()));
            Add<LevelPool>(Obj("LevelPool", level), ("pooledPrefabs", LevelPrefabs.Pool(LevelSkins.CharacterIds())));
            Obj("DailyMissions", level, typeof(DailyMissions));
        }

        /// <summary>GameScene's part: the managers of a round, the camera's follow and the light.</summary>
        public static void Build(Transform managers, GameObject mainCamera)
        {
            var sfx = Assets.Sfx("game", "collect", "craft", "door", "knock");
            Add<GameManager>(Obj("GameManager", managers), ("sfxConfig", sfx), ("groundMaterial", Assets.Material("Ground", new Color(0.75f, 0.8f, 0.85f))));
            Add<LevelGenerator>(Obj("LevelGenerator", managers), ("skinStickmanPrefab", LevelPrefabs.Stickman(LevelSkins.CharacterIds())));
            Obj("EnvironmentController", managers, typeof(EnvironmentController));
            Obj("CharacterColorManager", managers, typeof(CharacterColorManager));
            Obj("LevelTimeController", managers, typeof(LevelTimeController));
            LevelSkins.MaterialManager(Obj("SkinsMaterialManager", managers));

            var camera = mainCamera.GetComponent<Camera>();
            camera.farClipPlane = 300f;
            Add<CameraController>(mainCamera, ("distance", 16f), ("vertical", 50f), ("horizontal", 10f), ("verticalOffset", 0f),
                ("endOffset", new Vector3(0, -4f, 4f)));

            var light = Obj("Directional Light", (Transform)null, typeof(Light), typeof(LightManager));
            light.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
        }

        /// <summary>
        /// The maps LevelGenerator loads: "MapsNew/Map{n}" and "Maps/Bonus{n}" as many as
        /// ProgressionConfig counts, and "Maps/Challenge{n}" for ChallengesManager's challenges. Map 1
        /// has two stages with one bridge each; map 2 two bridges and a trampoline; maps 3 and up three
        /// stages and a dummy on the last, and map 3 an elevator, a slide and a ladder.
        /// </summary>
        public static void RegisterResources()
        {
            var progression = Config<ProgressionConfig>("Level/ProgressionConfig.json");
            for (int n = 1; n <= progression.CommonLevelCount; n++)
            {
                var map = n == 1 ? LevelMaps.Common("Map1", 2, 1)
                    : n == 2 ? LevelMaps.Common("Map2", 2, 2, false, LevelMaps.Device.Trampoline)
                    : n == 3 ? LevelMaps.Common("Map3", 3, 2, true, LevelMaps.Device.Elevator, LevelMaps.Device.Slide, LevelMaps.Device.Ladder)
                    : LevelMaps.Common($"Map{n}", 3, 2, dummy: true);
                Engine.RegisterResource($"MapsNew/Map{n}", map);
            }
            for (int n = 1; n <= progression.BonusLevelCount; n++)
            {
                Engine.RegisterResource($"Maps/Bonus{n}", LevelMaps.Bonus($"Bonus{n}"));
            }
            for (int n = 1; n <= ChallengesManager.GetChallengeCount(); n++)
            {
                Engine.RegisterResource($"Maps/Challenge{n}", LevelMaps.Common($"Challenge{n}", 2, 2));
            }
        }
    }
}
