/*
 * Play-mode tests for the services around the game: analytics, remote config, A/B tests,
 * notifications, audio and vibration, console commands and shortcuts, sharing and store pages, the
 * no-internet overlay, tracking and localization. Most tests boot through Boot.Game, or through
 * Host.Setup followed by Host.Boot. They act through Host presses, taps, keys and console
 * commands, advance Engine.Frames, and then read what the service layers recorded, such as
 * GameAnalytics.sentEvents, the scheduled notifications, the opened URLs or the save files. Static
 * state that outlives a boot is reset through reflection first. Passing the string a boot returns
 * to a later boot checks that data persists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using GameAnalyticsSDK;
using IngameDebugConsole;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    /// <summary>
    /// A ScriptableObject with a field that RemoteConfigSyncManager fills from the key "tip", and a static one
    /// that no key sets and that stays null.
    /// </summary>
    public class RemoteTip : ScriptableObject
    {
        [Remote("note")] public static string note;
        [Remote("tip")] public string tip = "none";
    }

    /// <summary>Analytics, remote config, A/B test, notifications, audio, vibration, console, sharing, connectivity, tracking and localization.</summary>
    public class ServicesTests
    {
        /// <summary>
        /// Filters the recorded events by kind and formats each one with ToString, keeping send
        /// order, so an array assertion checks both text and order, as in "progression(Start,
        /// Level_0001, 1)".
        /// </summary>
        static string[] Sent(string kind) => GameAnalytics.sentEvents.Where(e => e.kind == kind).Select(e => e.ToString()).ToArray();

        /// <summary>Analytics keeps its providers in a static list that every boot's GameAnalyticsInterface adds to; cleared so one boot sends each event once.</summary>
        static string BootWithOneAnalyticsProvider(string data = null)
        {
            typeof(Analytics).GetField("providers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Boot.Game(data);
        }

        /// <summary>
        /// The file lands in persistentDataPath/StreamingAssets/GameAnalytics/remote-config.json,
        /// and streamingAssetsPath is pointed at the StreamingAssets folder. The next Host.Boot or
        /// GameAnalytics.Initialize reads the config from there, so this must run before them.
        /// </summary>
        static void WriteRemoteConfig(string json)
        {
            var dir = Path.Combine(Application.persistentDataPath, "StreamingAssets", "GameAnalytics");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "remote-config.json"), json);
            Application.streamingAssetsPath = Path.GetDirectoryName(dir);
        }

        //======================================================================
        // Analytics
        //======================================================================

        [Fact]
        public void ProgressionDesignResourceBusinessAndErrorEventsReachGameAnalytics()
        {
            // The order matters: sound off in settings, a tap to start level 1, win, a move to the
            // bonus level, a tap, fail, then the direct analytics calls. The progression events
            // must come out in that sequence.
            BootWithOneAnalyticsProvider();
            Host.Press("UiManager/Canvas/StartMenu/SettingsButton");
            Host.Press("UiManager/Canvas/SettingsMenu/Panel/Sound/SoundButton");
            Host.Press("UiManager/Canvas/SettingsMenu/Panel/CloseButton");
            Host.Tap();
            DebugLogConsole.ExecuteCommand("win");
            Engine.Frames(120);
            DebugLogConsole.ExecuteCommand("bonus 1");
            // The 300 frames let the bonus level load before the tap starts it, so its Fail event
            // follows its Start event.
            Engine.Frames(300);
            Host.Tap();
            DebugLogConsole.ExecuteCommand("fail");
            Analytics.SendEarnGems(50, Analytics.GemSource.LEVEL_REWARD);
            Analytics.SendSpendGems(30, Analytics.GemSink.SKIN);
            // The placement argument "StartMenu" becomes the last field of the business event.
            IapManager.instance.BuyNoAds("StartMenu");
            Engine.Frames(90);
            Analytics.SendError("broken");
            // 12.7 seconds is reported as 12, so the design value drops the fraction.
            Analytics.SendScreenTime("Shop", 12.7f);
            // A red flag whose check throws is added next to one whose checks hold; only the
            // "played" flag is asserted to send a RedFlag design event after 30 frames.
            RedFlags.Add("broken", () => throw new InvalidOperationException(), () => true);
            RedFlags.Add("played", () => true, () => true);
            Engine.Frames(30);

            Assert.Equal(new[] { "progression(Start, Level_0001, 1)", "progression(Complete, Level_0001, 1)", "progression(Start, Bonus_0002, 1)", "progression(Fail, Bonus_0002, 1)" }, Sent("progression"));
            Assert.Contains("design(Preferences:Sound:Off, 1)", Sent("design"));
            Assert.Contains("design(UI:ScreenTime:Shop, 12)", Sent("design"));
            Assert.Contains(Sent("design"), e => e.StartsWith("design(RedFlags:played:RedFlag"));
            Assert.Equal(new[] { "resource(Source, Gem, 50, Default, LevelReward)", "resource(Sink, Gem, 30, Default, Skin)" }, Sent("resource"));
            Assert.Equal(new[] { "business(USD, 100, Premium, Premium, StartMenu)" }, Sent("business"));
            Assert.Equal(new[] { "error(Error, broken)" }, Sent("error"));
        }

        //======================================================================
        // Remote config
        //======================================================================

        [Fact]
        public void RemoteValuesComeFromTheSettingsAndFillRemoteFieldsOnTheNextInit()
        {
            Host.Setup(Boot.NewDataFolder());
            // The speed is stored as the string "2.5" and read back through GetFloat as 2.5, not
            // the default 1.
            WriteRemoteConfig("{ \"tip\": \"first\", \"speed\": \"2.5\" }");
            var settings = ScriptableObject.CreateInstance<RemoteTip>();
            var more = ScriptableObject.CreateInstance<RemoteTip>();
            int received = 0;
            Host.Boot();
            // The listener is added after boot, so the config received at boot is not counted.
            EventManager.instance.AddListener<Events.Analytics.RemoteConfigReceived>(settings, () => received++);
            Assert.Equal(2.5f, RemoteConfigManager.instance.GetFloat("speed", 1f));
            // Both instances were created before boot, and both got "first", so every live
            // RemoteTip is filled, not only one.
            Assert.Equal(("first", "first"), (settings.tip, more.tip));

            WriteRemoteConfig("{ \"tip\": \"second\" }");
            // Re-initializing with the new file changes the value that GetString returns at once.
            // The field keeps "first" and no RemoteConfigReceived is counted, even after 30
            // frames.
            GameAnalytics.Initialize();
            Engine.Frames(30);
            Assert.Equal(("second", "first", 0), (RemoteConfigManager.instance.GetString("tip", ""), settings.tip, received));

            // Restarting the level applies the new value to the field and raises the event exactly
            // once.
            FeatureSteps.RestartLevel();
            Assert.Equal(("second", 1), (settings.tip, received));
        }

        //======================================================================
        // A/B test
        //======================================================================

        [Fact]
        public void ANewUserGetsAVariantSavedInTestBinAndTaggedInGameAnalytics()
        {
            var data = BootWithOneAnalyticsProvider();

            string variant = AbTest.instance.GetVariant("difficulty");
            Assert.Contains(variant, new[] { "easy", "hard" });
            // The id follows the variant's position: easy is 01 and hard is 02. It is used in both
            // the dimension and the design event.
            string id = variant == "easy" ? "01" : "02";
            var save = new GameSave(GameSave.Type.READ);
            save.Load("test.bin");
            // test.bin holds a count of 1, then the test name, the chosen variant and a true flag.
            Assert.Equal((1, "difficulty", variant, true), (save.ReadInt(), save.ReadString(), save.ReadString(), save.ReadBool()));
            Assert.Equal(new[] { "dimension(1, Group_" + id + ")" }, Sent("dimension"));
            Assert.Contains("design(ABTest:00_difficulty:" + id + "_" + variant + ", 1)", Sent("design"));

            // A second boot on the same data keeps the saved variant and sends no ABTest design
            // event, so only a new user is tagged.
            BootWithOneAnalyticsProvider(data);
            Assert.Equal(variant, AbTest.instance.GetVariant("difficulty"));
            Assert.DoesNotContain(Sent("design"), e => e.Contains("ABTest"));

            // The override index gives a new player its variant, even one that the draw never picks.
            var test = ((AbTestConfig)typeof(AbTest).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AbTest.instance)).Test1;
            (test.values[0].probability, test.values[1].probability, test.overrideIndex) = (100, 0, 1);
            // Deleting test.bin makes the player new again, so Initialize draws anew. With
            // probabilities 100 and 0 the draw would give "easy", but the override index 1 gives
            // "hard".
            GameSave.Delete("test.bin");
            AbTest.instance.Initialize();
            Assert.Equal("hard", AbTest.instance.GetVariant("difficulty"));
        }

        //======================================================================
        // Notifications
        //======================================================================

        static AndroidNotification[] Scheduled => AndroidNotificationCenter.scheduledNotifications.Values.Select(n => n.Notification).ToArray();

        [Fact]
        public void StandardRemindersAreScheduledWithinTheCapsOutsideTheNight()
        {
            Boot.Game();
            // The fire times of all scheduled notifications, reminders or not, for the spacing
            // check below.
            var all = Scheduled.Select(n => n.FireTime).ToArray();

            var titles = new[] { "Your bridge is waiting", "Rivals are racing", "Gems are piling up" };
            // Only the standard reminders, picked by title prefix and sorted by time.
            var times = Scheduled.Where(n => titles.Any(n.Title.StartsWith)).Select(n => n.FireTime).OrderBy(t => t).ToArray();
            Assert.NotEmpty(times);
            // Each reminder fires from 09:00 up to 22:59.
            Assert.All(times, t => Assert.True(t.Hour >= 9 && t.Hour < 23, t.ToString()));
            // No other scheduled notification fires within 59 minutes of a reminder.
            Assert.All(times, t => Assert.DoesNotContain(all, o => o != t && Math.Abs((o - t).TotalMinutes) < 59));
            // A notification day starts at 23:00; at playtime 0 the caps are 1 a day and 5 a week.
            Assert.All(times.GroupBy(t => t.AddHours(1).Date), day => Assert.Single(day));
            // Adding an hour maps a notification day onto a calendar date. A reminder at 23:30 on
            // one day counts towards the next, while one at 22:30 stays on its own day.
            var firstDay = DateTime.Now.AddHours(1).Date;
            // At most 5 reminders fall in the first seven notification days.
            Assert.True(times.Count(t => t.AddHours(1).Date < firstDay.AddDays(7)) <= 5);
            // All notifications use a single channel, "default".
            Assert.Equal("default", AndroidNotificationCenter.channels.Keys.Single());
        }

        [Fact]
        public void ThePhoneKeepsThePermissionSoTheNextBootStillSchedulesReminders()
        {
            // The second boot reuses the same data, so the permission kept from the first boot
            // must still let reminders be scheduled.
            var data = Boot.Game();
            Assert.NotEmpty(Scheduled);

            Boot.Game(data);
            Assert.NotEmpty(Scheduled);
        }

        [Fact]
        public void CustomNotificationsAreScheduledAndCancelledAndThePreferenceTurnsThemOff()
        {
            Boot.Game();

            Roulette.instance.OnNormalSpin();
            // Claiming the daily reward with a time 20 hours ahead schedules its own reminder next
            // to the free-spin one.
            Meldarex.Framework.Daily.instance.DailyReward.OnClaim(DateTime.Now.AddHours(20));
            Assert.Contains(Scheduled, n => n.Title.StartsWith("Your free spin is ready!"));
            Assert.Contains(Scheduled, n => n.Title.StartsWith("Your daily reward is ready!"));
            // Cancelling by the "roulette" key removes only the free-spin notification.
            NotificationManager.instance.Cancel("roulette");
            Assert.DoesNotContain(Scheduled, n => n.Title.StartsWith("Your free spin is ready!"));
            Assert.Contains(Scheduled, n => n.Title.StartsWith("Your daily reward is ready!"));

            Host.Press("UiManager/Canvas/StartMenu/SettingsButton");
            // Turning the notifications preference off clears everything scheduled. Neither a new
            // spin nor a language change afterwards schedules anything.
            Host.Press("UiManager/Canvas/SettingsMenu/Panel/Notifications/NotificationsButton");
            Assert.Empty(Scheduled);
            Roulette.instance.OnNormalSpin();
            Host.Press("UiManager/Canvas/SettingsMenu/Panel/Language/Button");
            Assert.Empty(Scheduled);
        }

        //======================================================================
        // Audio and vibration
        //======================================================================

        [Fact]
        public void SoundAndMusicPlayAndMuteWithTheSoundPreferenceAndVibrationFollowsItsPreference()
        {
            // VibrationManager keeps the time of the last pulse in a static field; cleared, as this boot's clock starts again at 0.
            typeof(VibrationManager).GetField("androidLastVibrate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1f);
            // The music plays unmuted, and the win sound starts at volume 0.5.
            Boot.Game();
            var music = Host.Find("Framework/AudioManager/MusicSource").GetComponent<AudioSource>();
            var sfx = AudioManager.Sfx.Play("win");
            Assert.True(music.isPlaying && !music.mute);
            Assert.True(sfx.source.isPlaying);
            Assert.Equal(0.5f, sfx.source.volume);
            // A stop cut short by playing the same track again fades it back in.
            AudioManager.Music.Stop();
            // Two frames into the fade-out, the same track is played again; 120 frames later the
            // music is back at volume 0.5.
            Engine.Frames(2);
            AudioManager.Music.Play("main");
            Engine.Frames(120);
            Assert.Equal(0.5f, music.volume);
            VibrationManager.Win();
            // A win vibration records exactly one pulse.
            Assert.Single(MoreMountains.NiceVibrations.MMNVAndroid.pulses);

            Host.Press("UiManager/Canvas/StartMenu/SettingsButton");
            Host.Press("UiManager/Canvas/SettingsMenu/Panel/Sound/SoundButton");
            Host.Press("UiManager/Canvas/SettingsMenu/Panel/Vibration/VibrationButton");
            // With sound off, a new effect starts at volume 0 and the music is muted rather than
            // stopped. With vibration off, a second win adds no pulse.
            Assert.Equal(0f, AudioManager.Sfx.Play("gem-pickup").source.volume);
            Assert.True(music.mute);
            VibrationManager.Win();
            Assert.Single(MoreMountains.NiceVibrations.MMNVAndroid.pulses);
        }

        //======================================================================
        // Debug console and shortcuts
        //======================================================================

        [Fact]
        public void TheEconomySkinRouletteTimeAndWorldCommandsChangeWhatTheySay()
        {
            Boot.Game();
            Roulette.instance.OnNormalSpin();
            Assert.False(Roulette.instance.IsReady());
            // 500 gems, plus 20, minus 100, gives 420. The keys become 2, the color pack and hat-2
            // are locked while hat-3 is not, the roulette is ready again, and slowdown halves the
            // time scale.
            foreach (var command in new[] { "setgems 500", "addgems 20", "spendgems 100", "setkeys 2", "unlockall", "lockpack color", "lock hat hat-2", "roulette.reset", "slowdown" })
                DebugLogConsole.ExecuteCommand(command);
            Engine.Frames(30);

            Assert.Equal(420, InventoryManager.instance.GetGemCount());
            Assert.Equal(2, ChestRoomManager.instance.GetKeyCount());
            Assert.True(SkinsTests.IsLocked("color", "color-1") && SkinsTests.IsLocked("hat", "hat-2") && !SkinsTests.IsLocked("hat", "hat-3"));
            Assert.True(Roulette.instance.IsReady());
            Assert.Equal(0.5f, Time.timeScale);

            foreach (var command in new[] { "lockall", "unlockpack block", "unlock hat hat-3", "speedup", "env 1" })
                DebugLogConsole.ExecuteCommand(command);
            Engine.Frames(300);
            // After lockall, the unlocked count comes only from the block pack and the single hat.
            // Speedup restores the time scale to 1, and "env 1" selects the desert world.
            Assert.Equal(4 + 17 + 1, SkinsManager.instance.GetUnlockedSkinCount());
            Assert.False(SkinsTests.IsLocked("hat", "hat-3"));
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("desert", RoadMapManager.instance.GetCurrentWorld().name);
        }

        [Fact]
        public void TheLevelCommandsLoadWinFailAndRestart()
        {
            Boot.Game();
            DebugLogConsole.ExecuteCommand("level 5");
            // The 300 frames give the level time to load before its number is read.
            Engine.Frames(300);
            Assert.Equal(5, LevelManager.instance.GetCommonLevelNumber());

            Host.Tap();
            DebugLogConsole.ExecuteCommand("win");
            // "win" changes the state at once, without waiting frames.
            Assert.Equal(GameManager.State.WON, GameManager.instance.GetState());
            DebugLogConsole.ExecuteCommand("bonus 2");
            Engine.Frames(300);
            Assert.True(LevelManager.instance.IsBonusLevel());

            Host.Tap();
            DebugLogConsole.ExecuteCommand("fail");
            Assert.Equal(GameManager.State.FAILED, GameManager.instance.GetState());
            // InitCount counts game inits. "reset" adds one, and "challenge 1" and "restart" add
            // one each, which gives inits + 3 in the end.
            int inits = Host.InitCount;
            DebugLogConsole.ExecuteCommand("reset");
            Engine.Frames(300);
            Assert.Equal(inits + 1, Host.InitCount);

            DebugLogConsole.ExecuteCommand("challenge 1");
            Engine.Frames(300);
            Assert.True(ChallengesManager.instance.IsAnyChallengeActive());
            Host.Tap();
            DebugLogConsole.ExecuteCommand("restart");
            Engine.Frames(300);
            Assert.Equal(inits + 3, Host.InitCount);
        }

        [Fact]
        public void TheKeyboardShortcutsRunTheirCommands()
        {
            Boot.Game();
            int inits = Host.InitCount;

            // The period key halves the time scale and the backslash key writes Screenshot-1.png
            // under persistentDataPath/Screenshots. R resets the game; RunUntil waits up to 300
            // frames for the new init.
            Host.Key(KeyCode.Period);
            Assert.Equal(0.5f, Time.timeScale);
            Host.Key(KeyCode.Backslash);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Screenshots", "Screenshot-1.png")));
            Host.Key(KeyCode.R);
            Assert.True(Host.RunUntil(() => Host.InitCount == inits + 1, 300));
        }

        //======================================================================
        // Share, Instagram, rate and store pages
        //======================================================================

        static void SetStore(App.Store store) => Build.Set(Build.Get(Host.Find("Framework/App").GetComponent<App>(), "config"), "targetStore", store);

        [Fact]
        public void SharingRatingAndStorePagesFollowTheStoreAndFallBackToTheWebWithoutTheStoreApp()
        {
            Boot.Game();
            // The URL list is cleared after boot, so only the URLs opened by the presses below are
            // counted.
            Application.openedUrls.Clear();
            Host.Press("UiManager/Canvas/StartMenu/ShareButton");
            Host.Press("UiManager/Canvas/StartMenu/InstagramButton");
            Host.Press("UiManager/Canvas/StartMenu/RateButton");
            Engine.Frames(120);
            // Exactly one share is made; its text carries the store link and its file exists on
            // disk.
            var shared = NativeShare.sharedItems.Single();
            Assert.Contains("https://play.google.com/store/apps/details?id=com.example.game", shared.text);
            Assert.True(File.Exists(shared.files.Single()));
            // The URLs are sorted so the check does not depend on order: the profile's web and app
            // URLs, and the market rating URL.
            Assert.Equal(new[] { "https://www.instagram.com/example_studio/", "instagram://user?username=example_studio", "market://details?id=com.example.game" }, Application.openedUrls.OrderBy(u => u));

            Application.openedUrls.Clear();
            // The target store is changed on App's config at run time. For this store, the rate
            // button shows a message box instead of opening a URL.
            SetStore(App.Store.CAFE_BAZAAR);
            Utils.OS.OpenStorePage();
            Host.Press("UiManager/Canvas/StartMenu/RateButton");
            Assert.True(IsShowing("MessageBox"));
            SetStore(App.Store.MYKET);
            Utils.OS.OpenStorePage();
            // Each store opens its own web page, and the rate press adds no URL.
            Assert.Equal(new[] { "https://cafebazaar.ir/app/com.example.game/", "https://myket.ir/app/com.example.game" }, Application.openedUrls);
        }

        //======================================================================
        // No-internet overlay
        //======================================================================

        [Fact]
        public void WithoutNetworkTheOverlayBlocksTheStartOnlyWhenAConnectionIsRequired()
        {
            Host.Setup(Boot.NewDataFolder());
            // The remote flag is the string "True", and the network is set unreachable before boot
            // so the game starts offline.
            WriteRemoteConfig("{ \"force-internet\": \"True\" }");
            Application.internetReachability = NetworkReachability.NotReachable;
            Host.Boot();
            var overlay = Host.Find("Framework/NoInternetOverlay/NoInternetCanvas/Elements").GetComponent<CanvasGroup>();

            Host.Tap();

            // The overlay is fully visible and blocks raycasts, and the tap leaves the game in
            // READY_TO_PLAY.
            Assert.True(overlay.blocksRaycasts);
            Assert.Equal(1f, overlay.alpha);
            Assert.Equal(GameManager.State.READY_TO_PLAY, GameManager.instance.GetState());

            // A fresh data folder with no config written: the same offline tap starts play.
            Host.Setup(Boot.NewDataFolder());
            Application.internetReachability = NetworkReachability.NotReachable;
            Host.Boot();
            Host.Tap();
            Assert.Equal(GameManager.State.PLAYING, GameManager.instance.GetState());
        }

        //======================================================================
        // Tracking
        //======================================================================

        static GameSave Load(string name)
        {
            // Reads a save file by name from the current data folder.
            var save = new GameSave(GameSave.Type.READ);
            save.Load(name);
            return save;
        }

        [Fact]
        public void TrackingCountersAreSavedAndTheirEventsSent()
        {
            var data = BootWithOneAnalyticsProvider();
            bool step = false;
            // Seen holds at once, while Done, the red flag's second check and the Custom journey
            // step wait on step, so each records a later change.
            Query.Add("Tutorial", new QueryState("Seen", () => true), new QueryState("Done", () => step));
            RedFlags.Add("Stuck", () => true, () => step);
            Journey.Add("Custom", () => step);
            // 30 frames first capture the state while step is false. After step is set, 660 more
            // frames run, after which playtime.bin is asserted to hold at least 10 seconds.
            Engine.Frames(30);
            step = true;
            Engine.Frames(60 * 11);
            // The design events are captured before the second boot, which is checked on its own
            // below.
            var sent = Sent("design");
            BootWithOneAnalyticsProvider(data);

            // The second boot makes the session count 2, and its start event carries session 02.
            Assert.Equal(2, Load("session.bin").ReadInt());
            Assert.True(Load("playtime.bin").ReadDouble() >= 10);
            var retention = Load("retention.bin");
            // The first two longs are skipped, and the int after them must be 1.
            retention.ReadLong(); retention.ReadLong();
            Assert.Equal(1, retention.ReadInt());
            Assert.Contains(Sent("design"), e => e.StartsWith("design(Engagement:Session:Start:02"));
            foreach (var e in new[] { "Journey:AppStart", "Journey:Custom", "Query:Tutorial:Seen", "Query:Tutorial:Done", "RedFlags:Stuck:Base", "RedFlags:Stuck:RedFlag", "Engagement:Playtime:" })
                Assert.Contains(sent, d => d.StartsWith("design(" + e));
            var journey = Load("journey.bin");
            // journey.bin holds a count followed by that many step names.
            Assert.Contains("Custom", Enumerable.Range(0, journey.ReadInt()).Select(_ => journey.ReadString()).ToArray());
            var query = Load("query.bin");
            // query.bin holds one query, "Tutorial", at state 2, so both of its states were
            // reached.
            Assert.Equal((1, "Tutorial", 2), (query.ReadInt(), query.ReadString(), query.ReadInt()));
            var flags = Load("red-flags.bin");
            // red-flags.bin holds a count of 1, the flag name, another count of 1 and the name
            // again.
            Assert.Equal((1, "Stuck", 1, "Stuck"), (flags.ReadInt(), flags.ReadString(), flags.ReadInt(), flags.ReadString()));
        }

        //======================================================================
        // Localization
        //======================================================================

        [Fact]
        public void TheLanguageButtonSetsTheLocaleThatTheNextBootRestoresAndTextsFallBack()
        {
            var data = Boot.Game();
            Assert.Equal(new[] { "en", "fa", "de" }, App.GetEnabledLocales().Select(l => l.Identifier.Code));
            Host.Press("UiManager/Canvas/StartMenu/SettingsButton");
            // One press of the language button moves from "en" to "fa", the next enabled locale.
            Host.Press("UiManager/Canvas/SettingsMenu/Panel/Language/Button");
            Assert.Equal("fa", Preferences.instance.GetLocale());

            Boot.Game(data);
            // The next boot on the same data restores "fa".
            Assert.Equal("fa", LocalizationSettings.SelectedLocale.Identifier.Code);
            // The call returns the given default, "Try again", while "fa" is selected.
            Assert.Equal("Try again", LocalizationUtils.GetLocalizedString("Game", "try-again", "Try again"));
        }
    }
}
