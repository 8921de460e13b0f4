/*
 * Builds in code the object trees of the start, in-game, settings, shop, rate-offer, no-ads-offer
 * and message-box menus under the given canvas, giving each child the name its menu expects and
 * binding clicks to that menu's handlers. The builders share the Build helpers and the local
 * LabelButton, Toggle, BottomStrip and BottomButtonPrefab. BuildStartMenu returns its StartMenu
 * because BuildSettingsMenu binds a button to it, so the start menu has to be built before the
 * settings menu. The bar-button prefabs go into StartMenuConfig instead of being placed in the
 * tree.
 */
using Meldarex.Framework.CommonUI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Example.Build;

namespace Example
{
    /// <summary>The start, in-game, settings and shop menus, the offers and the message box.</summary>
    public static partial class CoreUi
    {
        //======================================================================
        // Start menu
        //======================================================================

        /// <summary>
        /// StartMenu finds its buttons by name, fills "ButtonsBar" from CommonUiConfig with the
        /// prefabs of its StartMenuConfig, and hides "BottomBar" when there is no banner.
        /// "ExtraBlocksButton" starts inactive: UiManager activates it on PreInit from level 2.
        /// </summary>
        static StartMenu BuildStartMenu(Transform canvas)
        {
            var menu = Menu<StartMenu>("StartMenu", canvas);
            var t = menu.transform;
            // The string "config" names the member that takes the bar-button config, so it has to
            // match that member's name on StartMenu.
            Set(menu, "config", StartMenuButtons());

            var noAds = Button("NoAdsButton", t, menu.OnNoAdsButtonPressed);
            noAds.gameObject.AddComponent<NoAdsButton>();
            // The shop button gets no handler from the helper: its listener is OnPressed on the
            // ShopButton component, which can only be bound once that component has been added.
            var shop = Button("ShopButton", t).gameObject.AddComponent<ShopButton>();
            shop.GetComponent<Button>().onClick.AddListener(shop.OnPressed);
            Button("SettingsButton", t, menu.OnSettingsButtonPressed);
            Button("RateButton", t, menu.OnRateButtonPressed);
            Button("ShareButton", t, menu.OnShareButtonPressed);
            Button("InstagramButton", t, menu.OnInstagramButtonClicked);

            // This is built with Menu under the start menu's own transform, not the canvas, so it
            // moves and hides together with the start menu.
            var extraBlocks = Menu<ExtraBlocksButton>("ExtraBlocksButton", t);
            extraBlocks.gameObject.AddComponent<Image>();
            // The Button is added to the component's own GameObject, so the click calls that
            // component's OnClick and not a handler on the menu.
            extraBlocks.gameObject.AddComponent<Button>().onClick.AddListener(extraBlocks.OnClick);
            Text("Text", extraBlocks.transform, "+10");
            extraBlocks.gameObject.SetActive(false);

            // BottomStrip stretches the bar across the full width, with a pivot at its lower edge.
            // Here it is 150 high and 15 up, so it covers y 15 to 165 from the menu's bottom.
            BottomStrip(UiObj("ButtonsBar", t, typeof(HorizontalLayoutGroup)), 150, 15);
            var bottomBar = UiObj("BottomBar", t, typeof(Image));
            // At 100 high and no offset, BottomBar covers y 0 to 100. It is created after
            // ButtonsBar, so it is drawn over the lower part of that bar.
            BottomStrip(bottomBar, 100);
            bottomBar.AddComponent<AdBar>();
            // The overlay image starts hidden.
            UiObj("StartOverlay", t, typeof(Image)).SetActive(false);
            return menu;
        }

        /// <summary>The bottom-button prefabs and the unlocked and locked materials.</summary>
        static StartMenuConfig StartMenuButtons()
        {
            // No file path is given; the prefab and material fields are all filled in below.
            var config = Config<StartMenuConfig>(null);
            config.rateButtonPrefab = BottomButtonPrefab("RateButton");
            config.challengesButtonPrefab = BottomButtonPrefab("ChallengesButton");
            config.skinsButtonPrefab = BottomButtonPrefab("SkinsButton");
            config.idleButtonPrefab = BottomButtonPrefab("IdleButton");
            config.rouletteButtonPrefab = BottomButtonPrefab("RouletteButton");
            config.rewardButtonPrefab = BottomButtonPrefab("DailyRewardButton");
            config.missionsButtonPrefab = BottomButtonPrefab("DailyMissionsButton");
            config.DefaultUiMaterial = Assets.Material("DefaultUi");
            config.GrayscaleUiMaterial = Assets.Material("GrayscaleUi");
            return config;
        }

        /// <summary>A bar button: its "Notifications" badges and its "Lock" with the "Level N" text.</summary>
        static GameObject BottomButtonPrefab(string name) => Prefab(name, go =>
        {
            // Each prefab gets the same components and children; only the name passed in makes
            // them differ.
            go.AddComponent<RectTransform>();
            go.AddComponent<Image>();
            go.AddComponent<CanvasGroup>();
            go.AddComponent<Button>();
            go.AddComponent<StartMenuBottomButton>();
            Image("Icon", go.transform);
            var notifications = UiObj("Notifications", go.transform);
            // The single "Notification" badge starts hidden under its "Notifications" holder.
            Image("Notification", notifications.transform).gameObject.SetActive(false);
            // "Lock" starts hidden and holds an empty Text child for its label.
            var locked = UiObj("Lock", go.transform, typeof(Image));
            Text("Text", locked.transform);
            locked.SetActive(false);
            // Only the prefab named "ChallengesButton" gets the extra badge. It is parented to the
            // prefab root, next to "Notifications".
            if (name == "ChallengesButton") FeatureUi.ChallengesBadge(go.transform);
        });

        //======================================================================
        // In-game menu
        //======================================================================

        /// <summary>Restart and skip buttons, and the "Joystick" that its Update draws from DJoystick.</summary>
        static void BuildInGameMenu(Transform canvas)
        {
            var menu = Menu<InGameMenu>("InGameMenu", canvas);
            var t = menu.transform;
            // The skip button follows the shop button's pattern: its listener is the
            // SkipLevelButton component's own OnPressed.
            var skip = Button("SkipButton", t).gameObject.AddComponent<SkipLevelButton>();
            skip.GetComponent<Button>().onClick.AddListener(skip.OnPressed);
            Button("RestartButton", t, menu.OnResetButtonPressed);
            // "Handle" is created after "Background", so it is drawn on top of it.
            var joystick = Group("Joystick", t);
            Image("Background", joystick.transform);
            Image("Handle", joystick.transform);
        }

        //======================================================================
        // Settings
        //======================================================================

        /// <summary>
        /// "Panel" holds the Sound, Vibration and Notifications toggles, the language button, the
        /// restore-purchases and no-ads buttons, the close button and the logo (5 taps open the log window).
        /// </summary>
        static void BuildSettingsMenu(Transform canvas, StartMenu startMenu)
        {
            var menu = Menu<SettingsMenu>("SettingsMenu", canvas);
            var t = menu.transform;
            // Created before "Panel", so it sits beneath the panel and only receives taps that
            // land outside the panel's controls.
            Button("Background", t, menu.OnBackgroundPressed);
            var panel = UiObj("Panel", t, typeof(Image), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter)).transform;
            // The layout group and the size fitter stay on the panel but are disabled, so they do
            // no layout until something enables them.
            panel.GetComponent<VerticalLayoutGroup>().enabled = false;
            panel.GetComponent<ContentSizeFitter>().enabled = false;

            Button("Logo", panel, menu.OnConsoleButtonPressed);
            // Each toggle row's title text is its own name, for example "Sound".
            Toggle(panel, "Sound", menu.OnSoundButtonPressed);
            Toggle(panel, "Vibration", menu.OnVibrationButtonPressed);
            Toggle(panel, "Notifications", menu.OnNotificationsButtonPressed);
            var language = UiObj("Language", panel);
            Text("Title", language.transform, "Language");
            // The language button's label starts empty, because LabelButton's default label is "".
            LabelButton("Button", language.transform, menu.OnLanguageButtonPressed);
            LabelButton("RestorePurchasesButton", panel, menu.OnRestorePurchasesPressed, "Restore purchases");
            // SettingsMenu has no no-ads handler of its own; the start menu's one buys no-ads.
            var noAds = LabelButton("NoAdsButton", panel, startMenu.OnNoAdsButtonPressed, "No ads");
            noAds.gameObject.AddComponent<NoAdsButton>();
            Button("CloseButton", panel, menu.OnCloseClicked);
        }

        /// <summary>A row "&lt;name&gt;" with "&lt;name&gt;Button": a ToggleButton with On, Off, Toggle and Text.</summary>
        static void Toggle(Transform panel, string name, System.Action onClick)
        {
            // For "Sound", this makes the row "Sound" with the button "Sound/SoundButton", which
            // holds the On, Off, Toggle and Text children.
            var row = UiObj(name, panel);
            Text("Title", row.transform, name);
            var button = Button(name + "Button", row.transform, onClick);
            button.gameObject.AddComponent<AnimatedUiElement>();
            button.gameObject.AddComponent<ToggleButton>();
            Image("On", button.transform);
            Image("Off", button.transform);
            // "Toggle" is created after "On" and "Off", so it is drawn over both of them, and
            // "Text" is drawn over everything.
            Image("Toggle", button.transform);
            Text("Text", button.transform);
        }

        //======================================================================
        // Shop
        //======================================================================

        /// <summary>
        /// "Contents/Premium" (no-ads) and "Contents/Gems": slot 0 is the free ad reward, slots 1..3
        /// the gem products, each with "TopStroke/Title", "Price" and "AdGroup".
        /// </summary>
        static void BuildShopMenu(Transform canvas)
        {
            var menu = Menu<BuiltInShopMenu>("ShopMenu", canvas);
            var t = menu.transform;
            Image("Background", t);
            Button("BackButton", t, menu.OnBackPressed);
            var contents = UiObj("Contents", t).transform;

            // The whole "Premium" card is the button, and its children are only its content.
            var premium = Button("Premium", contents, menu.OnPremiumPressed).transform;
            Text("Title", premium, "No ads");
            var details = UiObj("PurchaseDetails", premium);
            Text("Price", details.transform);
            // "PurchasedGroup" starts hidden.
            UiObj("PurchasedGroup", premium).SetActive(false);

            var gems = UiObj("Gems", contents, typeof(HorizontalLayoutGroup)).transform;
            // Four slots, from Gems0 to Gems3.
            for (int i = 0; i < 4; i++)
            {
                // The lambda captures a per-iteration copy. If it captured i directly, which is
                // shared by the whole loop, every slot would call OnGemsPressed(4).
                int index = i;
                var slot = Button("Gems" + i, gems, () => menu.OnGemsPressed(index));
                slot.gameObject.AddComponent<BuiltInShopGemButton>();
                var stroke = UiObj("TopStroke", slot.transform, typeof(Image)).transform;
                Text("Title", stroke);
                Text("Price", stroke);
                var ad = UiObj("AdGroup", stroke, typeof(Image));
                // Each slot's "AdGroup" starts hidden.
                ad.SetActive(false);
            }
        }

        //======================================================================
        // Offers and message box
        //======================================================================

        /// <summary>Five "Stars" (Active/Inactive) bound to OnStarClicked(i), "RateButton" with its "LightMask", "CloseButton".</summary>
        static void BuildRateOffer(Transform canvas)
        {
            var menu = Menu<RateOffer>("RateOffer", canvas);
            var box = UiObj("Box", menu.transform, typeof(Image)).transform;
            Text("Text", box, "Do you like the game?");
            var stars = UiObj("Stars", box, typeof(HorizontalLayoutGroup)).transform;
            // Five stars, Star0 to Star4, each passing its own copied index from 0 to 4 to
            // OnStarClicked.
            for (int i = 0; i < 5; i++)
            {
                int index = i;
                var star = Button("Star" + i, stars, () => menu.OnStarClicked(index));
                Image("Active", star.transform);
                Image("Inactive", star.transform);
            }
            var rate = LabelButton("RateButton", box, menu.OnRateClicked, "Rate");
            rate.gameObject.AddComponent<AnimatedUiElement>();
            // "LightMask" is a child of the rate button, so it moves with the button and is drawn
            // over its label.
            Image("LightMask", rate.transform);
            Button("CloseButton", box, menu.OnCloseClicked);
        }

        /// <summary>"Box/BuyButton/Text" shows the price; "Box/CloseButton" closes.</summary>
        static void BuildNoAdsOffer(Transform canvas)
        {
            var menu = Menu<NoAdsOffer>("NoAdsOffer", canvas);
            var box = UiObj("Box", menu.transform, typeof(Image)).transform;
            Text("Title", box, "Remove ads");
            // The buy button's label starts empty.
            LabelButton("BuyButton", box, menu.OnBuyClicked);
            Button("CloseButton", box, menu.OnCloseClicked);
        }

        /// <summary>
        /// The OK button and the "Background" behind the box both call Hide, so a tap on either one
        /// closes the message box.
        /// </summary>
        static void BuildMessageBox(Transform canvas)
        {
            var menu = Menu<MessageBox>("MessageBox", canvas);
            Button("Background", menu.transform, menu.Hide);
            var box = UiObj("Box", menu.transform, typeof(Image)).transform;
            Text("Text", box);
            LabelButton("OkButton", box, menu.Hide, "OK");
        }
    }
}
