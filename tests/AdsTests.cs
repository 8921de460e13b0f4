/*
 * Drives the booted game frame by frame to check its ads: rewarded ads through AdManager with
 * their success and failure callbacks, the rules that decide when an interstitial shows, the
 * banner's refresh and hiding, provider retries, remote-config keys, and the Vortex
 * cross-promotion that fetches a config from the local server, downloads videos and saves its
 * state in vortex.bin. Each test boots on a fresh data folder through Boot or Host, advances
 * simulated frames with Engine.Frames or Host.RunUntil, and reads results from Adivery.shownAds,
 * on-screen texts and save files. Frame counts are written as 60 per second. The static helpers
 * read the live provider instance, so they only give answers after a boot.
 */
using System;
using System.IO;
using System.Linq;
using AdiveryUnity;
using Example;
using IngameDebugConsole;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    /// <summary>Rewarded, interstitial and banner ads through AdManager and the Adivery provider, and the Vortex cross-promotion.</summary>
    public class AdsTests
    {
        /// <summary>
        /// The id is looked up on the current provider instance at each call, so it follows
        /// whichever instance the latest boot made.
        /// </summary>
        static string Zone(string name) => AdProviderInterfaceBase.instance.GetZoneId(name);
        static string[] RewardedZones => new[] { Zone("rewarded-1"), Zone("rewarded-2"), Zone("rewarded-3") };
        /// <summary>
        /// Counts every shown entry for either interstitial zone, plain or video, so the tests
        /// compare running totals rather than per-level counts.
        /// </summary>
        static int Interstitials => Adivery.shownAds.Count(a => a == Zone("interstitial") || a == Zone("interstitial-video"));
        static bool TextShown(string text) => UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == text);
        /// <summary>
        /// Reads the provider's bannerAd field through Build.Get; it can be null before the banner
        /// exists, which is why the banner test waits for a non-null value first.
        /// </summary>
        static BannerAd Banner => (BannerAd)Build.Get(AdProviderInterfaceBase.instance, "bannerAd");

        /// <summary>Boots with these remote-config values in the GameAnalytics settings file.</summary>
        static string BootWithRemoteConfig(string json)
        {
            var data = Boot.NewDataFolder();
            Host.Setup(data);
            var streaming = Path.Combine(data, "StreamingAssets");
            Directory.CreateDirectory(Path.Combine(streaming, "GameAnalytics"));
            // The file has to be in place before Host.Boot, and streamingAssetsPath has to point
            // at its folder, for the boot to pick up these keys.
            File.WriteAllText(Path.Combine(streaming, "GameAnalytics", "remote-config.json"), json);
            Application.streamingAssetsPath = streaming;
            Host.Boot();
            return data;
        }

        /// <summary>Starts the level with a tap and wins it with the console's "win".</summary>
        static void PlayAndWin()
        {
            Host.Tap();
            Assert.True(Host.RunUntil(() => GameManager.instance.GetState() == GameManager.State.PLAYING, 120));
            // The 120 frames after the win give the end-of-level flow, including any interstitial,
            // time to run before the caller counts shows.
            DebugLogConsole.ExecuteCommand("win");
            Engine.Frames(120);
        }

        /// <summary>Level 4 opens the rate offer first; its close button shows after 3 s.</summary>
        static void CloseRateOffer()
        {
            // Up to 300 frames, five seconds, covers the 3 s delay before the close button becomes
            // active.
            Assert.True(Host.RunUntil(() => Host.Find("UiManager/Canvas/RateOffer/Box/CloseButton").activeInHierarchy, 300));
            Host.Press("UiManager/Canvas/RateOffer/Box/CloseButton");
        }

        [Fact]
        public void ARewardedCloseCallsSuccessAndAnUnrewardedOneCallsFailureAndAsksToWatchCompletely()
        {
            Boot.Game();
            int successes = 0, failures = 0;
            Assert.True(Host.RunUntil(() => AdManager.instance.IsRewardedAdReady(), 600));

            AdManager.instance.ShowRewardedAd("gems", () => successes++, () => failures++);
            Engine.Frames(60);
            // The first show closes rewarded, so only the success callback runs, within the 60
            // frames.
            Assert.Equal((1, 0), (successes, failures));
            Assert.Contains(Adivery.shownAds.Last(), RewardedZones);

            // All three rewarded zones are set to close unrewarded, because which one AdManager
            // picks next isn't fixed.
            foreach (var zone in RewardedZones) Adivery.CloseUnrewarded(zone);
            Assert.True(Host.RunUntil(() => AdManager.instance.IsRewardedAdReady(), 600));
            AdManager.instance.ShowRewardedAd("gems", () => successes++, () => failures++);
            Engine.Frames(60);

            Assert.Equal((1, 1), (successes, failures));
            Assert.True(IsShowing("MessageBox"));
            Assert.True(TextShown("Please watch the ad completely"));
        }

        [Fact]
        public void WhenNoRewardedAdIsReadyThePlayerSeesAdNotAvailable()
        {
            Host.Setup(Boot.NewDataFolder());
            // The zone ids are written out because the failures are set before Host.Boot, so the
            // Zone helper isn't used here.
            foreach (var zone in new[] { "YOUR_REWARDED_1_ZONE_ID", "YOUR_REWARDED_2_ZONE_ID", "YOUR_REWARDED_3_ZONE_ID" }) Adivery.FailZone(zone);
            Host.Boot();
            Engine.Frames(120);
            int calls = 0;

            AdManager.instance.ShowRewardedAd("gems", () => calls++, () => calls++);
            Engine.Frames(10);

            Assert.True(TextShown("Ad not available"));
            // With no ad ready, neither callback runs; the player only gets the message.
            Assert.Equal(0, calls);
            Assert.Empty(Adivery.shownAds);
        }

        [Fact]
        public void AfterAFailedShowTheCloseOfTheAdOnScreenCallsNoCallback()
        {
            Boot.Game();
            // Waiting until all three rewarded zones are loaded means the first show has an ad and
            // the other two can then be failed.
            Assert.True(Host.RunUntil(() => RewardedZones.All(Adivery.IsLoaded) && AdManager.instance.IsRewardedAdReady(), 600));
            int successes = 0, failures = 0, exceptions = 0;
            // Counts exceptions logged while the two shows run; the finally unhooks the handler so
            // logs from later tests never reach this counter.
            Action<LogType, string> onLog = (type, _) => { if (type == LogType.Exception) exceptions++; };
            Debug.Logged += onLog;
            try
            {
                AdManager.instance.ShowRewardedAd("gems", () => successes++, () => failures++);
                Engine.Frame();
                // After one frame the first ad is on screen as the last entry of shownAds; failing
                // every other rewarded zone leaves the second show with nothing ready.
                foreach (var zone in RewardedZones.Where(z => z != Adivery.shownAds.Last())) Adivery.FailZone(zone);
                AdManager.instance.ShowRewardedAd("gems", () => successes++, () => failures++);
                Engine.Frames(60);
            }
            finally
            {
                Debug.Logged -= onLog;
            }

            // The only failure is the second show's; closing the ad still on screen adds no
            // further failure and logs no exception.
            Assert.Equal(1, failures);
            Assert.Equal(0, exceptions);
        }

        [Fact]
        public void AnInterstitialShowsAtTheEndOfLevel4AndNoMoreOnceNoAdsIsBought()
        {
            Boot.Game();
            LoadLevel(4);
            CloseRateOffer();
            Assert.True(AdManager.instance.IsInterstitialAdReady());

            PlayAndWin();
            Assert.Equal(1, Interstitials);

            IapManager.instance.BuyNoAds("test");
            // The 90 frames let the no-ads purchase take effect before level 5 starts.
            Engine.Frames(90);
            LoadLevel(5);
            PlayAndWin();
            // The total stays at 1 because level 5's win shows nothing after the purchase.
            Assert.Equal(1, Interstitials);
        }

        [Fact]
        public void NoInterstitialBeforeTheStartLevelInABonusLevelOrJustAfterARewardedAd()
        {
            Boot.Game();
            Assert.True(Host.RunUntil(() => AdManager.instance.IsInterstitialAdReady() && AdManager.instance.IsRewardedAdReady(), 600));
            PlayAndWin();
            // Level 1 comes before the level at which interstitials start, so its win shows none.
            Assert.Equal(0, Interstitials);

            DebugLogConsole.ExecuteCommand("bonus 1");
            Assert.True(Host.RunUntil(() => LevelManager.instance.IsBonusLevel() && GameManager.instance.GetState() == GameManager.State.READY_TO_PLAY, 600));
            Engine.Frames(60);
            PlayAndWin();
            Assert.Equal(0, Interstitials);

            LoadLevel(4);
            CloseRateOffer();
            Host.Tap();
            // A rewarded ad shown during play, just before the win, keeps the level-4 win from
            // showing an interstitial.
            AdManager.instance.ShowRewardedAd("gems", () => { });
            Engine.Frames(60);
            DebugLogConsole.ExecuteCommand("win");
            Engine.Frames(120);
            Assert.Equal(0, Interstitials);
        }

        [Fact]
        public void TheMidLevelInterstitialShowsAfter30SecondsOfPlay()
        {
            Boot.Game();
            Host.Tap();
            // Without rivals, so that none finishes first or takes the only bridge.
            PlayHelpers.WithoutRivals();

            // 29 seconds of play are still short of the 30 s mark; two more seconds pass it.
            Engine.Frames(60 * 29);
            Assert.Equal(0, Interstitials);
            Engine.Frames(60 * 2);

            // The game is still PLAYING, so the one interstitial came in the middle of the level
            // and not at its end.
            Assert.Equal(GameManager.State.PLAYING, GameManager.instance.GetState());
            Assert.Equal(1, Interstitials);
        }

        [Fact]
        public void TheBannerShowsRefreshesAndHidesOnNoAds()
        {
            Boot.Game();
            Assert.True(Host.RunUntil(() => Banner != null && Banner.isShowing, 600));
            var first = Banner;

            // After 16 s a different BannerAd object is in place, since a refresh replaces the
            // object instead of reusing it.
            Engine.Frames(60 * 16);
            Assert.NotSame(first, Banner);
            Assert.True(Banner.isShowing);

            // Every second level is the cross-promotion's: the banner hides and no refresh shows it.
            FeatureSteps.RestartLevel();
            Engine.Frames(60 * 12);
            Assert.False(Banner.isShowing);
            // On the next level it shows again, and a single refresh loop renews it once in the next 21 s.
            FeatureSteps.RestartLevel();
            // Samples the banner reference at each of 1260 frames and counts distinct objects: the
            // one already showing plus exactly one renewal makes 2, while a second refresh loop
            // would add more.
            var banners = Enumerable.Range(0, 60 * 21).Select(_ => { Engine.Frames(1); return Banner; }).Distinct().Count();
            Assert.Equal(2, banners);

            IapManager.instance.BuyNoAds("test");
            Engine.Frames(90);
            Assert.False(Banner.isShowing);
        }

        [Fact]
        public void AFailedBannerIsReportedBackAndLoadedAgainLater()
        {
            Host.Setup(Boot.NewDataFolder());
            Adivery.FailZone("YOUR_BOTTOM_BANNER_ZONE_ID");
            Host.Boot();
            Engine.Frames(60 * 2);
            // Two seconds after boot the banner zone has failed, so nothing is loaded.
            Assert.False(Banner.isLoaded);

            Adivery.RestoreZone("YOUR_BOTTOM_BANNER_ZONE_ID");
            // Once the zone is restored, a later load succeeds and shows the banner within 8 s
            // without any further call from the test.
            Assert.True(Host.RunUntil(() => Banner.isShowing, 60 * 8));
        }

        [Fact]
        public void ProviderInitRetriesUntilSupportedAndShownZonesReload()
        {
            Host.Setup(Boot.NewDataFolder());
            Adivery.SetSupported(false);
            Host.Boot();
            Engine.Frames(60 * 5);
            // While the provider reports unsupported, no rewarded ad gets ready, even after 5 s.
            Assert.False(AdManager.instance.IsRewardedAdReady());

            Adivery.SetSupported(true);
            for (int i = 0; i < 4; i++)
            {
                Assert.True(Host.RunUntil(() => AdManager.instance.IsRewardedAdReady(), 60 * 15));
                AdManager.instance.ShowRewardedAd("gems", () => { });
                Engine.Frames(5);
            }
            // Four shows from three rewarded zones mean at least one zone loaded again after it
            // was shown.
            Assert.Equal(4, Adivery.shownAds.Count);
        }

        [Fact]
        public void RemoteKeysChangeTheInterstitialRulesAndAdMaxQuits()
        {
            BootWithRemoteConfig("{ \"inter-level\": \"1\", \"inter-interval\": \"10\", \"inter-location\": \"se\" }");
            Assert.True(Host.RunUntil(() => AdManager.instance.IsInterstitialAdReady(), 600));
            PlayAndWin();
            // With these keys the level-1 win shows no interstitial.
            Assert.Equal(0, Interstitials);

            Engine.Frames(60 * 8);
            LoadLevel(2);
            // After about 8 more seconds, loading level 2 shows one.
            Assert.Equal(1, Interstitials);

            int quits = 0;
            Action quit = () => quits++;
            Application.quitting += quit;
            // A second boot whose config sets only ad_max raises Application.quitting during the
            // boot; the handler is attached only around that boot so it counts nothing else.
            BootWithRemoteConfig("{ \"ad_max\": \"unlimited\" }");
            Application.quitting -= quit;
            Assert.Equal(1, quits);
        }

        //======================================================================
        // Vortex
        //======================================================================

        static string VortexFile(string name) => Path.Combine(Application.persistentDataPath, "Vortex", name);
        /// <summary>
        /// The two videos the server's config lists; a test only goes on once both are in the
        /// persistent Vortex folder.
        /// </summary>
        static readonly string[] VortexAds = { "tower-stack.mp4", "color-road.mp4" };

        /// <summary>The ETag that the stand-in server gives its config now.</summary>
        static string ServerETag()
        {
            using var http = new System.Net.Http.HttpClient();
            // Sends a synchronous GET for the config and returns its ETag header, either to
            // compare with the saved one or to write a save the server sees as current.
            return http.Send(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, Host.VortexServer.ConfigUrl)).Headers.ETag.Tag;
        }

        [Fact]
        public void VortexFetchesItsConfigFromTheLocalServerSavesItWithItsETagDownloadsTheAdsAndShowsNoneAfterNoAds()
        {
            // The server's request log spans earlier tests, so only entries after this count are
            // checked.
            int before = Host.VortexServer.Requests.Length;
            Boot.Game();
            Assert.True(Host.RunUntil(() => VortexAds.All(a => File.Exists(VortexFile(a))), 600));
            Engine.Frames(30);

            var requests = Host.VortexServer.Requests.Skip(before).ToArray();
            Assert.Equal("/configs?app=com.example.game&ver=1.0&plt=GooglePlay", requests[0]);
            // Each downloaded video has to match the server's file byte for byte.
            foreach (var ad in VortexAds) Assert.Equal(File.ReadAllBytes(Host.DataFile("Vortex/ads/" + ad)), File.ReadAllBytes(VortexFile(ad)));
            string etag = ServerETag();
            var save = new GameSave(GameSave.Type.READ);
            save.Load("vortex.bin");
            // vortex.bin holds, in order, the store URL prefix, the ads base URL, the ETag, a
            // flag, the ad count and then each ad, whose first field is its id.
            Assert.Equal(("market://details?id=", Host.VortexServer.BaseUrl + "ads/", etag, true, 2), (save.ReadString(), save.ReadString(), save.ReadString(), save.ReadBool(), save.ReadInt()));
            Assert.Equal("tower-stack.mp4", save.ReadString());

            IapManager.instance.BuyNoAds("test");
            Engine.Frames(90);
            LoadLevel(1);
            // After the no-ads purchase, loading a level keeps the cross-promotion panel hidden.
            Assert.False(Host.Find("UiManager/Canvas/VortexAd").activeSelf);
        }

        [Fact]
        public void AVortexAdMissingOnTheServerIsAskedForAgainOnlyAfterTheRetryInterval()
        {
            int before = 0;
            // vortex.bin with the server's current config (so it answers 304) and one ad that the server lacks.
            FeatureSteps.BootWithSave("vortex.bin", 2, save =>
            {
                string etag = ServerETag();
                // Taken after ServerETag, so that GET is left out of the count.
                before = Host.VortexServer.Requests.Length;
                save.WriteString("market://details?id=");
                save.WriteString(Host.VortexServer.BaseUrl + "ads/");
                save.WriteString(etag);
                save.WriteBool(true);
                // One saved ad follows, in the field order SavedVortexAds reads: id, an int, name,
                // two strings, clicked and show count.
                save.WriteInt(1);
                save.WriteString("missing.mp4");
                save.WriteInt(1);
                save.WriteString("Missing");
                save.WriteString("com.example.missing");
                save.WriteString("com.example.missing");
                save.WriteBool(false);
                save.WriteInt(0);
            });
            // Counts only requests for the ad the server lacks, made since the boot.
            int Asked() => Host.VortexServer.Requests.Skip(before).Count(r => r == "/ads/missing.mp4");
            // The frames at which the server is asked for the ad, over fifteen seconds.
            var asked = new System.Collections.Generic.List<int>();
            // 900 frames are 15 s; each new request is logged with the frame number at which it
            // was seen.
            for (int i = 0; i < 60 * 15; i++)
            {
                Engine.Frames(1);
                while (Asked() > asked.Count) asked.Add(Time.frameCount);
            }

            // After a 404 the next try waits seven seconds, not a frame.
            Assert.True(asked.Count >= 2 && asked[^1] - asked[^2] >= 400, string.Join(", ", asked));
        }

        /// <summary>The ads saved in vortex.bin, after its paths, ETag and flag: id, game name, clicked and show count.</summary>
        static (string id, string name, bool clicked, int shows)[] SavedVortexAds()
        {
            var save = new GameSave(GameSave.Type.READ);
            save.Load("vortex.bin");
            // Skips the header, three strings and a flag, before the ad count; the reads must keep
            // the writer's order or every later field is misread.
            save.ReadString(); save.ReadString(); save.ReadString(); save.ReadBool();
            var ads = new (string, string, bool, int)[save.ReadInt()];
            for (int i = 0; i < ads.Length; i++)
            {
                // After the id an int is skipped, and after the name two strings, leaving clicked
                // and the show count.
                string id = save.ReadString(); save.ReadInt();
                string name = save.ReadString(); save.ReadString(); save.ReadString();
                ads[i] = (id, name, save.ReadBool(), save.ReadInt());
            }
            return ads;
        }

        [Fact]
        public void AVortexAdShowsOnTheSecondInitAndAClickIsSavedAndOpensTheStorePage()
        {
            Boot.Game();
            Assert.True(Host.RunUntil(() => VortexAds.All(a => File.Exists(VortexFile(a))), 600));
            var ad = Host.Find("UiManager/Canvas/VortexAd");
            Assert.False(ad.activeSelf);

            LoadLevel(1);
            // The panel stays hidden on the first Init after boot and shows once level 1 loads,
            // the second Init.
            Assert.True(ad.activeSelf);
            string name = ad.transform.Find("Name").GetComponent<TextMeshProUGUI>().text;
            Engine.Frames(60);
            // Clearing the opened URLs first leaves only the one the click opens.
            Application.openedUrls.Clear();
            Host.Press("UiManager/Canvas/VortexAd");

            Assert.False(ad.activeSelf);
            // The expected store page depends on which of the two games the panel showed, read
            // from its Name text.
            Assert.Equal(new[] { "market://details?id=com.example." + (name == "Tower Stack" ? "towerstack" : "colorroad") }, Application.openedUrls);
            var shown = SavedVortexAds().Single(a => a.name == name);
            // The click and the single show are written to vortex.bin straight away.
            Assert.Equal((true, 1), (shown.clicked, shown.shows));
            // An analytics design event is sent that names a Click and the id of the clicked ad.
            Assert.Contains(GameAnalyticsSDK.GameAnalytics.sentEvents, e => e.ToString().StartsWith("design(Vortex:com.example.") && e.ToString().Contains(":Click:" + shown.id));
        }

    }
}
