using Meldarex.Framework;
using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The feature menus under the Canvas: skins, challenges, roulette, daily missions and reward,
    /// chest room, progress skins and the road map, with the managers behind them.
    /// </summary>
    public static partial class FeatureUi
    {
        public static void Build(Transform canvas, Transform managers)
        {
            BuildSkinsMenu(canvas);
            BuildChallengesMenu(canvas);
            BuildChallengeStartMenu(canvas);
            BuildRouletteMenu(canvas);
            BuildDailyMissionsMenu(canvas);
            BuildDailyRewardMenu(canvas);
            BuildChestRoomMenu(canvas);
            BuildProgressSkinsMenu(canvas);
            BuildRoadMap();
        }

        /// <summary>
        /// StartupScene's part, under its DoNotDestroyOnLoad root: the feature managers queue their
        /// Init on ResourceManager's loading queue, which runs once, in StartupScene, before GameScene
        /// loads (DailyMissionsManager also waits there for SkinsManager, see LevelScene.BuildStartup).
        /// </summary>
        public static void BuildStartup(Transform parent)
        {
            Add<ChallengesManager>(Obj("ChallengesManager", parent), ("config", ChallengesConfig()));

            var daily = Obj("Daily", parent);
            var reward = Add<DailyReward>(daily, ("config", Config<DailyRewardConfig>("Features/DailyRewardConfig.json")));
            var missions = Add<DailyMissionsManager>(daily, ("config", Config<DailyMissionsConfig>("Features/DailyMissionsConfig.json")));
            Add<Daily>(daily, ("dailyReward", reward), ("dailyMissions", missions));

            Add<Roulette>(Obj("Roulette", parent), ("config", Config<RouletteConfig>("Features/RouletteConfig.json")));
            Add<ChestRoomManager>(Obj("ChestRoomManager", parent),
                ("config", Config<ChestRoomConfig>("Features/ChestRoomConfig.json")),
                ("sfxConfig", Assets.Sfx("chest-room", "special", "key-pickup", "key-collect", "key", "gem")));
            Add<ProgressSkinsManager>(Obj("ProgressSkinsManager", parent), ("config", Config<ProgressSkinsConfig>("Features/ProgressSkinsConfig.json")));
            Add<RoadMapManager>(Obj("RoadMapManager", parent), ("config", RoadMapConfig()));
        }

        //======================================================================
        // Shared pieces
        //======================================================================

        /// <summary>A size helper: a hidden renderer whose bounds the code fits models into.</summary>
        static GameObject SizeHelper(string name, Transform parent, float size = 100f)
        {
            var go = Obj(name, parent);
            go.transform.localScale = Vector3.one * size;
            go.AddComponent<MeshRenderer>().enabled = false;
            return go;
        }

        /// <summary>A particle burst that only plays when the code emits it.</summary>
        static ParticleSystem Burst(string name, Transform parent)
        {
            var particles = Obj(name, parent).AddComponent<ParticleSystem>();
            var main = particles.main;
            main.playOnAwake = false;
            return particles;
        }

        /// <summary>Effects/SkinEffect and Helpers/SkinScaleHelper, as the prize menus look them up.</summary>
        static void PrizeEffects(Transform menu)
        {
            Burst("SkinEffect", UiObj("Effects", menu).transform);
            SizeHelper("SkinScaleHelper", UiObj("Helpers", menu).transform);
        }

        /// <summary>A countdown: a CanvasGroup with Clock/Hand and Text.</summary>
        static GameObject Clock(string name, Transform parent)
        {
            var time = Group(name, parent);
            UiObj("Hand", UiObj("Clock", time).transform);
            Text("Text", time.transform);
            return time;
        }

        static GameObject Animated(GameObject go)
        {
            go.AddComponent<AnimatedUiElement>();
            return go;
        }

        static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        static Sprite BlankSprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one / 2);
    }
}
