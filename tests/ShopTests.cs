/*
 * Drives the running game to check the start menu's button bar, the settings menu, the shop's gem
 * and no-ads purchases, the rate and no-ads offers, and the message box. Every test begins with
 * Boot.Game, which returns the data directory; passing that directory back to Boot.Game reboots on
 * the same saves, which is how preferences and purchases are shown to persist. Host.Press acts on
 * UI objects by hierarchy path, and Engine.Frames advances time so that purchase results that
 * arrive later can land before the asserts.
 */
using System.IO;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    /// <summary>The start menu, settings, shop, purchases, offers, no-ads and the message box.</summary>
    public class ShopTests
    {
        /// <summary>
        /// Hierarchy path prefixes; Panel and Contents build on Canvas, so every path below starts
        /// at UiManager/Canvas/.
        /// </summary>
        const string Canvas = "UiManager/Canvas/";
        const string Panel = Canvas + "SettingsMenu/Panel/";
        const string Contents = Canvas + "ShopMenu/Contents/";

        /// <summary>
        /// Reads the label of the TextMeshProUGUI on the object at the given path.
        /// </summary>
        static string Text(string path) => Host.Find(path).GetComponent<TextMeshProUGUI>().text;

        /// <summary>
        /// Boots, jumps to the given level through the debug console's level command, then lets 90
        /// frames pass so the start menu settles before anything is read.
        /// </summary>
        static void BootAtLevel(int level)
        {
            Boot.Game();
            IngameDebugConsole.DebugLogConsole.ExecuteCommand("level " + level);
            Engine.Frames(90);
        }

        [Fact]
        public void TheBottomButtonsAreBuiltFromTheConfigLockedByLevelWithBadgesAndOpenTheirMenus()
        {
            BootAtLevel(5);
            // At level 5 the rate offer is closed by type before the bar is read or pressed; a
            // later test shows it opening at level 4.
            UiManager.instance.Hide<Meldarex.Framework.CommonUI.RateOffer>();
            // The bar's children in hierarchy order. The (Clone) suffixes checked next show the
            // buttons are instantiated at run time rather than placed in the scene.
            var bar = Host.Find(Canvas + "StartMenu/ButtonsBar").transform.Cast<Transform>().ToList();

            Assert.Equal(new[] { "ChallengesButton(Clone)", "SkinsButton(Clone)", "RouletteButton(Clone)", "DailyRewardButton(Clone)", "DailyMissionsButton(Clone)" }, bar.Select(b => b.name));
            // At level 5 only the challenges button carries an active lock.
            Assert.Equal(new[] { true, false, false, false, false }, bar.Select(b => b.Find("Lock").gameObject.activeSelf));
            // The lock's label names the unlock level, one above the current level 5.
            Assert.Equal("Level 6", Text(Canvas + "StartMenu/ButtonsBar/ChallengesButton(Clone)/Lock/Text"));
            // A button counts as badged when any child under its Notifications object is active.
            Assert.Equal(new[] { false, false, true, true, true }, bar.Select(b => b.Find("Notifications").Cast<Transform>().Any(n => n.gameObject.activeSelf)));

            var menus = new (string button, string menu, string back)[]
            {
                ("StartMenu/ButtonsBar/SkinsButton(Clone)", "SkinsMenu", "SkinsMenu/TopBar/BackButton"),
                ("StartMenu/ButtonsBar/RouletteButton(Clone)", "RouletteMenu", "RouletteMenu/BackButton"),
                ("StartMenu/ButtonsBar/DailyRewardButton(Clone)", "DailyRewardMenu", "DailyRewardMenu/BackButton"),
                ("StartMenu/ButtonsBar/DailyMissionsButton(Clone)", "DailyMissionsMenu", "DailyMissionsMenu/BackButton"),
                ("StartMenu/ShopButton", "ShopMenu", "ShopMenu/BackButton"),
                ("Inventory/Gems/PlusButton", "ShopMenu", "ShopMenu/BackButton"),
            };
            // Each entry is opened from the start menu and closed with its own back button, so
            // every round starts and ends on the start menu. The gem plus button opens the same
            // shop as the shop button.
            foreach (var (button, menu, back) in menus)
            {
                // Host.Press returns "pressed " plus the path when the press lands, so comparing
                // the string proves the button was reachable.
                Assert.Equal("pressed " + Canvas + button, Host.Press(Canvas + button));
                Assert.True(IsShowing(menu), menu);
                Host.Press(Canvas + back);
                // The back path is the failure message, naming which round did not return.
                Assert.True(IsShowing("StartMenu"), back);
            }
        }

        [Fact]
        public void SettingsToggleThePreferencesCycleTheLanguageAndCloseAndTheLogoOpensTheLog()
        {
            // Keeps the data directory for the reboot at the end.
            var data = Boot.Game();
            Host.Press(Canvas + "StartMenu/SettingsButton");
            // One press on each of the three toggles turns it off, as the reboot's asserts
            // confirm.
            Host.Press(Panel + "Sound/SoundButton");
            Host.Press(Panel + "Vibration/VibrationButton");
            Host.Press(Panel + "Notifications/NotificationsButton");
            Assert.Equal("OFF", Text(Panel + "Sound/SoundButton/Text"));
            // Turning sound off also mutes the framework's music source.
            Assert.True(Host.Find("Framework/AudioManager/MusicSource").GetComponent<AudioSource>().mute);

            // The language button cycles locales: one press gives fa, and two more bring it back
            // to en, with the label showing each language's own name.
            Host.Press(Panel + "Language/Button");
            Assert.Equal("fa", Preferences.instance.GetLocale());
            Assert.Equal("فارسی", Text(Panel + "Language/Button/Text"));
            Host.Press(Panel + "Language/Button");
            Host.Press(Panel + "Language/Button");
            Assert.Equal("en", Preferences.instance.GetLocale());
            Assert.Equal("English", Text(Panel + "Language/Button/Text"));

            // Five presses on the logo open the debug console.
            for (int i = 0; i < 5; i++) Host.Press(Panel + "Logo");
            Assert.True(DebugConsole.IsVisible());

            Host.Press(Panel + "CloseButton");
            Assert.False(IsShowing("SettingsMenu"));
            Host.Press(Canvas + "StartMenu/SettingsButton");
            // Escape, sent as a key command with its output discarded, closes the settings menu
            // just as the close button does and returns to the start menu.
            Host.Run("key Escape", TextWriter.Null);
            Assert.False(IsShowing("SettingsMenu"));
            Assert.True(IsShowing("StartMenu"));

            // Rebooting on the same data proves the three preferences were saved, not just held in
            // memory.
            Boot.Game(data);
            Assert.False(Preferences.instance.IsSoundOn());
            Assert.False(Preferences.instance.IsVibrationOn());
            Assert.False(Preferences.instance.AreNotificationsOn());
        }

        [Fact]
        public void TheShopPaysAdGemsAndGemPacksAndBuysNoAds()
        {
            Boot.Game();
            // Gems0 is paid for by a rewarded ad, so the test waits until one is ready and fails
            // if none becomes ready within the limit.
            Assert.True(Host.RunUntil(() => AdManager.instance.IsRewardedAdReady(), 600));
            Host.Press(Canvas + "Inventory/Gems/PlusButton");
            // The project's store serves no product details, so the prices keep IapConfig's placeholder.
            Assert.Equal("...", Text(Contents + "Gems/Gems2/TopStroke/Price"));
            Assert.Equal("1500", Text(Contents + "Gems/Gems2/TopStroke/Title"));

            // The ad-paid entry credits 100 gems at once, with no frames needed.
            Host.Press(Contents + "Gems/Gems0");
            Assert.Equal(100, InventoryManager.instance.GetGemCount());
            // Gems2 is the 1500 pack whose title was read above. Its purchase lands over frames,
            // so after 60 frames the count is 100 + 1500 = 1600 and the product id gems-2 is
            // marked purchased.
            Host.Press(Contents + "Gems/Gems2");
            Engine.Frames(60);
            Assert.Equal(1600, InventoryManager.instance.GetGemCount());
            Assert.True(IapManager.instance.IsPurchased("gems-2"));

            // The Premium entry buys no-ads, and its purchased group turns on.
            Host.Press(Contents + "Premium");
            Engine.Frames(60);
            Assert.True(IapManager.instance.IsNoAdsPurchased());
            Assert.True(Host.Find(Contents + "Premium/PurchasedGroup").activeSelf);
        }

        [Fact]
        public void PurchasesShowTheWaitOverlayAndTheirMessageAndAreKeptInIapBin()
        {
            var data = Boot.Game();
            Host.Press(Canvas + "Inventory/Gems/PlusButton");
            // The wait overlay appears the moment a pack is pressed, before the purchase result
            // arrives.
            Host.Press(Contents + "Gems/Gems1");
            Assert.True(IsShowing("WaitOverlay"));

            // After 60 frames the result has replaced the overlay with the message box, and OK
            // closes it.
            Engine.Frames(60);
            Assert.False(IsShowing("WaitOverlay"));
            Assert.True(IsShowing("MessageBox"));
            Assert.Equal("Purchase successful!", Text(Canvas + "MessageBox/Box/Text"));
            Host.Press(Canvas + "MessageBox/Box/OkButton");
            Assert.False(IsShowing("MessageBox"));

            // After the reboot gems-1 is still marked purchased, while no-ads, never bought here,
            // stays off.
            Boot.Game(data);
            Assert.True(IapManager.instance.IsPurchased("gems-1"));
            Assert.False(IapManager.instance.IsNoAdsPurchased());
            // The project's store owns nothing to restore.
            Host.Press(Canvas + "StartMenu/SettingsButton");
            Host.Press(Panel + "RestorePurchasesButton");
            Assert.Equal("Unable to restore purchases at the moment. Please try again later.", Text(Canvas + "MessageBox/Box/Text"));
            // A failed restore still clears the wait overlay and leaves only the failure message.
            Assert.False(IsShowing("WaitOverlay"));
        }

        [Fact]
        public void TheRateOfferOpensTheRatePageFromFourStarsAndTheNoAdsOfferBuysNoAds()
        {
            var data = Boot.Game();
            // Reaching level 4 brings up the rate offer.
            IngameDebugConsole.DebugLogConsole.ExecuteCommand("level 4");
            Engine.Frames(90);
            // Counts the URLs opened so far, so only those opened by this test are compared.
            int urls = Application.openedUrls.Count;
            Assert.True(IsShowing("RateOffer"));
            Host.Press(Canvas + "RateOffer/Box/Stars/Star1");
            Host.Press(Canvas + "RateOffer/Box/RateButton");
            // Rating with Star1 opens no page.
            Assert.Empty(Application.openedUrls.Skip(urls));
            // The offer is shown again by name so the second rating runs on a visible offer.
            UiManager.instance.Show("RateOffer");
            Host.Press(Canvas + "RateOffer/Box/Stars/Star3");
            Host.Press(Canvas + "RateOffer/Box/RateButton");
            // Rating with Star3 opens exactly one URL: the store page for this app's identifier.
            Assert.Equal(new[] { "market://details?id=" + Application.identifier }, Application.openedUrls.Skip(urls));

            // Same data, now at level 10, where the rate offer does not appear.
            Boot.Game(data);
            IngameDebugConsole.DebugLogConsole.ExecuteCommand("level 10");
            Engine.Frames(90);
            Assert.False(IsShowing("RateOffer"));
            // A tap starts play. The run then lasts until an interstitial is due, with a limit of
            // 6000, so the restart that follows shows the no-ads offer.
            Host.Tap();
            Assert.True(Host.RunUntil(() => AdManager.instance.ShouldShowInterstitialAd(), 6000));
            Engine.Frames(60);
            Host.Press(Canvas + "InGameMenu/RestartButton");
            Engine.Frames(60);
            Assert.True(IsShowing("NoAdsOffer"));
            // Buying from the offer sets no-ads and closes the offer.
            Host.Press(Canvas + "NoAdsOffer/Box/BuyButton");
            Engine.Frames(60);
            Assert.True(IapManager.instance.IsNoAdsPurchased());
            Assert.False(IsShowing("NoAdsOffer"));
        }

        [Fact]
        public void BuyingNoAdsStopsInterstitialsTheBannerAndVortexAndHidesTheNoAdsButtons()
        {
            var data = Boot.Game();
            Engine.Frames(120);
            // With the shop on, the start menu leaves no-ads to the shop and to the settings' button.
            Assert.False(Host.Find(Canvas + "StartMenu/NoAdsButton").activeSelf);
            Host.Press(Canvas + "StartMenu/SettingsButton");
            Host.Press(Panel + "NoAdsButton");
            Engine.Frames(120);

            Assert.False(AdManager.instance.ShouldShowInterstitialAd());
            // The banner's showing flag is read from the ad provider's bannerAd field through
            // Build.Get.
            Assert.False(((AdiveryUnity.BannerAd)Build.Get(AdProviderInterfaceBase.instance, "bannerAd")).isShowing);
            Assert.False(Host.Find(Canvas + "VortexAd").activeSelf);
            // The settings' no-ads button hides itself once no-ads is bought.
            Assert.False(Host.Find(Panel + "NoAdsButton").activeSelf);

            Boot.Game(data);
            Assert.True(IapManager.instance.IsNoAdsPurchased());
            // After a reboot with no-ads bought, the start menu's bottom bar stays hidden.
            Assert.False(Host.Find(Canvas + "StartMenu/BottomBar").activeSelf);
        }
    }
}
