using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static Example.Build;

namespace Example
{
    public static partial class FeatureUi
    {
        /// <summary>
        /// SkinsMenu: its pages are built by SkinsMenu.Populate on the first Init from SkinsManager's
        /// packs and the four prefabs below. It starts inactive, as in the scene, so that
        /// SkinsMenuPagesManager.Start waits for the first show, after Populate.
        /// </summary>
        static void BuildSkinsMenu(Transform canvas)
        {
            var menu = Menu<SkinsMenu>("SkinsMenu", canvas);
            var m = menu.transform;
            var panel = UiObj("Panel", m).transform;

            var tabs = UiObj("Buttons", UiObj("Tabs", panel).transform, typeof(HorizontalLayoutGroup));
            Image("Stroke", tabs.transform);
            Inactive(UiObj("NoTabDecoration", panel));
            UiObj("Skins", panel);

            var indicator = UiObj("PageIndicator", panel);
            var pages = Add<SkinsMenuPagesManager>(indicator,
                ("pageIndicatorCirclePrefab", PageIndicatorCirclePrefab()),
                ("defaultUiMaterial", Assets.Material("UiDefault")),
                ("grayscaleUiMaterial", Assets.Material("UiGrayscale")));

            var buttons = UiObj("Buttons", panel).transform;
            var buy = Button("BuyButton", buttons, pages.OnBuyButtonPressed);
            Animated(buy.gameObject);
            Text("Price", buy.transform);
            var ad = Button("AdButton", buttons, pages.OnAdButtonPressed);
            Text("Text", ad.transform);

            var chestGroup = Inactive(UiObj("ChestGroup", panel)).transform;
            Animated(Text("Text", chestGroup).gameObject);
            var keys = UiObj("Keys", chestGroup).transform;
            for (int i = 1; i <= 3; i++)
            {
                var key = Animated(Group("Key" + i, keys)).transform;
                Image("Active", key);
                Image("Inactive", key);
            }

            var navigation = UiObj("PageNavigationButtons", panel).transform;
            Button("NextButton", navigation, menu.OnNextPageButtonPressed);
            Button("PreviousButton", navigation, menu.OnPreviousPageButtonPressed);
            Burst("BuyEffect", UiObj("Effects", panel).transform);

            Button("BackButton", UiObj("TopBar", m).transform, menu.OnBackButtonPressed);
            // Tapping the preview closes the menu like the back button; both are blocked during a buy.
            Button("PreviewArea", m, menu.OnBackButtonPressed);

            Set(menu, "tabButton", TabButtonPrefab());
            Set(menu, "skinPack", SkinPackPrefab());
            Set(menu, "skinPage", SkinPagePrefab());
            Set(menu, "skinPageElement", SkinPageElementPrefab());
            menu.gameObject.SetActive(false);
        }

        /// <summary>A pack tab: Base/Text, Stroke and its new-skins badge.</summary>
        static GameObject TabButtonPrefab() => Prefab("TabButton", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Image>();
            var tab = go.AddComponent<SkinsMenuTabButton>();
            // A method group, so the clone's button calls the clone's tab.
            go.AddComponent<Button>().onClick.AddListener(tab.OnClick);
            var baseImage = Image("Base", go.transform);
            Text("Text", baseImage.transform);
            Image("Stroke", go.transform);
            var badge = Group("Notification", go.transform);
            badge.AddComponent<SkinsNotificationController>();
            Text("Text", badge.transform);
        });

        /// <summary>A pack root, renamed to the pack id: a scroll snap over the pages in Content.</summary>
        static GameObject SkinPackPrefab() => Prefab("SkinPack", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<HorizontalScrollSnap>();
            UiObj("Content", go.transform);
        });

        static GameObject SkinPagePrefab() => Prefab("SkinPage", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Image>();
        });

        /// <summary>
        /// One skin tile. Skin's first child is the box every skin model is fitted to; the tile's
        /// own Button is bound by SkinsMenuPageElement.Start.
        /// </summary>
        static GameObject SkinPageElementPrefab() => Prefab("SkinPageElement", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Image>();
            go.AddComponent<CanvasGroup>();
            go.AddComponent<Button>();
            go.AddComponent<AnimatedUiElement>();
            go.AddComponent<SkinsMenuPageElement>();
            var skin = UiObj("Skin", go.transform).transform;
            Inactive(SizeHelper("Placeholder", skin));
            Inactive(UiObj("None", skin));
            var button = UiObj("Button", go.transform).transform;
            Group("SelectionGlow", button);
            Image("Outline", button);
            Animated(Image("CheckMark", go.transform).gameObject);
            Animated(Image("Notification", go.transform).gameObject);
            Image("LockOverlay", go.transform);
        });

        static GameObject PageIndicatorCirclePrefab() => Prefab("PageIndicatorCircle", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            go.AddComponent<Image>();
        });
    }
}
