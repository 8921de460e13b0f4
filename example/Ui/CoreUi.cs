using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The core menus under the Canvas: start, in-game, win, bonus win, fail, settings, shop,
    /// offers and message box, the HUD and the inventory, with the managers behind them.
    /// Each menu is a direct child of the Canvas, where UiManagerBase looks for it by type or name.
    /// </summary>
    public static partial class CoreUi
    {
        /// <summary>
        /// GameScene's part. The managers are not here: see BuildStartup, which StartupScene calls.
        /// </summary>
        public static void Build(Transform canvas, Transform managers)
        {
            // The HUD, drawn under the menus.
            BuildTutorialTouch(canvas);
            BuildProgressBar(canvas);
            BuildScoreGroup(canvas);
            BuildLevelNumberIndicator(canvas);
            BuildBonusLevelGroup(canvas);
            var timer = BuildLevelTimer(canvas);
            var timeCount = BuildTimeCount(canvas);
            BuildVerbalReward(canvas);
            BuildInGameMenu(canvas);
            var startMenu = BuildStartMenu(canvas);
            BuildInventory(canvas);
            BuildVortexAd(canvas);

            // The screens and popups.
            BuildWinMenu(canvas);
            BuildBonusWinMenu(canvas);
            BuildFailMenu(canvas);
            BuildSettingsMenu(canvas, startMenu);
            BuildShopMenu(canvas);
            BuildRateOffer(canvas);
            BuildNoAdsOffer(canvas);
            BuildMessageBox(canvas);
            BuildInventoryEffects(canvas);
            Menu<Flash>("Flash", canvas).gameObject.AddComponent<Image>();
            Menu<WaitOverlay>("WaitOverlay", canvas).gameObject.AddComponent<Image>();

            WireLevelTimeController(timer, timeCount);
        }

        //======================================================================
        // Managers
        //======================================================================

        /// <summary>
        /// InventoryManager, ScoreManager, OfferManager, LeaderboardsManager, CommonUi and
        /// VortexAdManager, for StartupScene's root that survives the load of GameScene: their Start
        /// queues Init on ResourceManager's loading queue, which runs once, before GameScene loads
        /// (ResourceManager.cs:106,217). LeaderboardsManager's Init reads CommonUi's config, so
        /// CommonUi goes first.
        /// </summary>
        public static void BuildStartup(Transform framework)
        {
            Add<CommonUi>(Obj("CommonUi", framework), ("config", Config<CommonUiConfig>("Ui/CommonUiConfig.json")));
            Obj("InventoryManager", framework, typeof(InventoryManager));
            Obj("ScoreManager", framework, typeof(ScoreManager));
            Obj("OfferManager", framework, typeof(OfferManager));
            Add<LeaderboardsManager>(Obj("LeaderboardsManager", framework), ("flagsConfig", FlagsConfig()));
            Add<VortexAdManager>(Obj("VortexAdManager", framework), ("config", Config<VortexConfig>("Ui/VortexConfig.json")));
        }

        /// <summary>The weights come from JSON; each flag gets a blank sprite.</summary>
        static LeaderboardsFlagsConfig FlagsConfig()
        {
            var config = Config<LeaderboardsFlagsConfig>("Ui/LeaderboardsFlagsConfig.json");
            for (int i = 0; i < config.flags.Count; i++) config.flags[i].sprite = Placeholder("Flag" + i);
            return config;
        }

        /// <summary>LevelTimeController (the level's part) shows the bonus timer and the win time held here.</summary>
        static void WireLevelTimeController(LevelTimer timer, TimeCount timeCount)
        {
            foreach (var controller in Object.FindObjectsOfType<LevelTimeController>(true))
            {
                if (Get(controller, "timer") == null) Set(controller, "timer", timer);
                if (Get(controller, "timeCount") == null) Set(controller, "timeCount", timeCount);
            }
        }

        //======================================================================
        // Helpers
        //======================================================================

        public static Sprite Placeholder(string name)
        {
            var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one / 2);
            sprite.name = name;
            return sprite;
        }

        /// <summary>A button with a "Text" label.</summary>
        static Button LabelButton(string name, Transform parent, System.Action onClick, string label = "")
        {
            var button = Button(name, parent, onClick);
            Text("Text", button.transform, label);
            return button;
        }

        /// <summary>A UI object anchored at the bottom edge, of the given height.</summary>
        static RectTransform BottomStrip(GameObject go, float height, float y = 0)
        {
            var rect = (RectTransform)go.transform;
            rect.anchorMin = new Vector2(0, 0);
            rect.anchorMax = new Vector2(1, 0);
            rect.pivot = new Vector2(0.5f, 0);
            rect.sizeDelta = new Vector2(0, height);
            rect.anchoredPosition = new Vector2(0, y);
            return rect;
        }

        /// <summary>A banner with "Texts" holding the "Text" title and the "LevelNumber".</summary>
        static GameObject Banner(Transform parent)
        {
            var banner = Group("Banner", parent);
            var texts = UiObj("Texts", banner.transform);
            Text("Text", texts.transform);
            Text("LevelNumber", texts.transform);
            return banner;
        }
    }
}
