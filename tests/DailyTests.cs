/*
 * Drives the daily missions and daily reward features through the booted game, without playing
 * levels. Each test either opens a menu from the start menu or boots with a hand-written save. It
 * then raises game events, presses buttons or watches ads, and checks missions, gems, series
 * numbers, skins and scheduled notifications. xUnit builds a new instance for each test, so the
 * constructor clears the static mission registry before every first boot. Tests that boot a second
 * time in the same test clear it again themselves. The helpers read the four current missions by
 * index and search the scheduled notifications by title prefix and fire time.
 */
using System;
using System.Linq;
using System.Reflection;
using Example;
using IngameDebugConsole;
using Meldarex.Framework;
using TMPro;
using UnityEngine;
using Xunit;
using static Unity.Notifications.Android.AndroidNotificationCenter;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    public class DailyTests
    {
        /// <summary>
        /// Path prefixes into the UI hierarchy. Button paths are built by appending to them.
        /// </summary>
        const string Missions = "UiManager/Canvas/DailyMissionsMenu/";
        /// <summary>
        /// Rows are numbered from 1 in the hierarchy, so Rows + 2 + "/AdButton" is the second row.
        /// CurrentMissions() indexes from 0, which is why the loop below reads index row - 1.
        /// </summary>
        const string Rows = Missions + "Missions/Items/Mission";
        const string Reward = "UiManager/Canvas/DailyRewardMenu/";

        /// <summary>
        /// Runs before every test, because xUnit creates a fresh instance for each one.
        /// </summary>
        public DailyTests() => ResetMissionTypes();

        /// <summary>
        /// DailyMissionsManager.registeredMissions is static and every boot in this process registers the
        /// mission types again, so the seeded draw would run over a longer list than on a fresh start.
        /// It is cleared before each boot.
        /// </summary>
        internal static void ResetMissionTypes() =>
            typeof(DailyMissionsManager).GetField("registeredMissions", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>
        /// Asks for indexes 0 to 3: three missions, then the bonus, which these tests find at index
        /// 3.
        /// </summary>
        static IDailyMission[] CurrentMissions() =>
            Enumerable.Range(0, 4).Select(Daily.instance.DailyMissions.GetMissionByIndex).ToArray();

        /// <summary>
        /// Reads the scheduledNotifications collection brought in by the static import of
        /// AndroidNotificationCenter. A title only has to start with the given text. Notifications
        /// firing before notBefore are ignored, so one set for an earlier time does not count.
        /// </summary>
        internal static bool IsScheduled(string title, DateTime notBefore) =>
            scheduledNotifications.Values.Any(n => n.Notification.Title.StartsWith(title) && n.Notification.FireTime >= notBefore);

        [Fact]
        public void TheStartMenuOpensSeededMissionsWhoseClaimsPayAndWhoseAdsSkipOneOrAllAndGiveTheBonusSkin()
        {
            FeatureSteps.OpenFromStartMenu("DailyMissionsButton");
            // This exact order holds only because ResetMissionTypes emptied the registry before
            // the boot.
            Assert.Equal(new[] { "SpinRouletteMission", "FinishUnderMission", "UnlockSkinMission", "FinishMissionMission" },
                CurrentMissions().Select(m => m.GetType().Name));
            // An hours field of 23 means the series ends within a day of the first boot.
            Assert.Matches("^New Missions In 23:[0-5][0-9]:[0-5][0-9]$", Host.Find(Missions + "Missions/Time/Text").GetComponent<TextMeshProUGUI>().text);
            Assert.True(IsScheduled("New daily missions are here!", DateTime.Now));
            // Four spins complete the first mission, so its claim button can be pressed at once.
            for (int i = 0; i < 4; i++) EventManager.instance.Call<Events.Roulette.Spin>(null);
            // The baseline is read after the spins, so only claims and ads are measured from here.
            long gems = FeatureSteps.Gems;

            // Rewards are 25 gems per difficulty: 4, 2 and 1 for the three missions.
            FeatureSteps.Press(Rows + "1/ClaimButton");
            Assert.Equal(gems + 100, FeatureSteps.Gems);
            for (int row = 2; row <= 3; row++)
            {
                // Watching a row's ad completes that mission without playing it. The wait ends
                // once the mission reports IsCompleted, and only then is claim pressed.
                FeatureSteps.WatchAd(Rows + row + "/AdButton", () => CurrentMissions()[row - 1].IsCompleted);
                FeatureSteps.Press(Rows + row + "/ClaimButton");
            }
            // 100 from row 1, plus 50 and 25 from rows 2 and 3, gives 175.
            Assert.Equal(gems + 175, FeatureSteps.Gems);
            // The bonus skin is read before the ad, which is expected to unlock it.
            var bonusSkin = FeatureSteps.ModelSkin(Rows + "4/Skin/Item");
            FeatureSteps.WatchAd(Rows + "4/AdButton", () => CurrentMissions().All(m => m.RewardCollected));
            Assert.False(bonusSkin.IsLocked());

            int series = Daily.instance.DailyMissions.MissionsSeries;
            // The wait needs both a higher series and the reset button accepting raycasts again.
            // Without the second check, the asserts could run while the menu is still swapping
            // sets.
            FeatureSteps.WatchAd(Missions + "ResetButton", () => Daily.instance.DailyMissions.MissionsSeries > series
                && Host.Find(Missions + "ResetButton").GetComponent<CanvasGroup>().blocksRaycasts);
            Assert.All(CurrentMissions(), m => Assert.False(m.RewardCollected || m.Progress > 0));
            // The new set collects gems.
            EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, 100));
            // global:: is needed because inside this class the name Missions refers to the string
            // constant above.
            Assert.Contains(CurrentMissions(), m => m is global::Missions.CollectGemMission && m.Progress == 100);
            FeatureSteps.Press(Missions + "BackButton");
            Assert.True(IsShowing("StartMenu"));
        }

        [Fact]
        public void SpinsFastWinsAndUnlockedSkinsCountAndTheProgressIsKeptAcrossABoot()
        {
            // Boot.Game returns the data folder, so the second boot can load what this one saved.
            var data = Boot.Game();
            EventManager.instance.Call<Events.Roulette.Spin>(null);
            // Progress on a skin challenge feeds the unlock-skins mission.
            SkinsManager.instance.FindChallenge("hat", "hat-1").SetProgress(1);
            DebugLogConsole.ExecuteCommand("win");
            // The frames let the debug win finish before the reboot.
            Engine.Frames(10);

            ResetMissionTypes();
            Boot.Game(data);

            // Spin the roulette, finish a level under 30 s, unlock skins; the bonus counts finished missions.
            Assert.Equal(new[] { 1, 1, 1, 0 }, CurrentMissions().Select(m => m.Progress));
        }

        [Fact]
        public void KnockoutsWinsAndOpenedChestsCountTowardsTheirMissions()
        {
            // daily-missions.bin at series 10: next time, mission count, flag, series, progress and collected
            // per mission and the bonus, the last series seen.
            FeatureSteps.BootWithSave("daily-missions.bin", 0, save =>
            {
                // The next time is an hour ahead, so the loaded series is not yet over.
                save.WriteLong(DateTime.Now.AddHours(1).Ticks);
                save.WriteInt(3);
                save.WriteBool(true);
                save.WriteInt(10);
                // Four entries: the three missions and the bonus, all with zero progress and
                // nothing collected.
                for (int i = 0; i < 4; i++) { save.WriteInt(0); save.WriteBool(false); }
                save.WriteInt(10);
            });
            Assert.Equal(new[] { "KnockOutMission", "WinMission", "OpenChestsMission" }, CurrentMissions().Take(3).Select(m => m.GetType().Name));

            for (int i = 0; i < 3; i++) EventManager.instance.Call<Events.Game.PlayerKnockOutEnemy>(null);
            // Two consumed keys count as two opened chests for the third mission.
            for (int i = 0; i < 2; i++) EventManager.instance.Call<Events.ChestRoom.ConsumeKey>(null);
            Assert.Equal(0, CurrentMissions()[0].Progress);
            // The win ends the level and also counts once towards the win mission.
            DebugLogConsole.ExecuteCommand("win");

            // Knockouts are counted when the level ends.
            Assert.Equal(new[] { 3, 1, 2 }, CurrentMissions().Take(3).Select(m => m.Progress));
        }

        [Fact]
        public void ASeriesThatIsOverStartsTheNextWithEveryMissionAndTheBonusAtZero()
        {
            // daily-missions.bin at series 10, due an hour ago, each mission and the bonus with progress 1.
            FeatureSteps.BootWithSave("daily-missions.bin", 0, save =>
            {
                // This time the next time is an hour in the past, so loading treats series 10 as
                // finished.
                save.WriteLong(DateTime.Now.AddHours(-1).Ticks);
                save.WriteInt(3);
                save.WriteBool(true);
                save.WriteInt(10);
                for (int i = 0; i < 4; i++) { save.WriteInt(1); save.WriteBool(false); }
                save.WriteInt(10);
            });

            // 10 becomes 11, and the saved progress of 1 is dropped.
            Assert.Equal(11, Daily.instance.DailyMissions.MissionsSeries);
            Assert.Equal(new[] { 0, 0, 0, 0 }, CurrentMissions().Select(m => m.Progress));

            // A series that ends while the menu shows is replaced there: three new missions before a new bonus.
            UiManagerBase.main.Invoke("ShowDailyMissionsMenu");
            EventManager.instance.Call<Events.Roulette.Spin>(null);
            // Forces the running series to be ready to end. The wait below allows up to 600 frames
            // for series 12 to appear.
            Daily.instance.DailyMissions.OverrideSetReady();
            Assert.True(Host.RunUntil(() => Daily.instance.DailyMissions.MissionsSeries == 12, 600));
            // The spin made before the override does not carry over into series 12.
            Assert.Equal(new[] { 0, 0, 0, 0 }, CurrentMissions().Select(m => m.Progress));
            Assert.Equal(new[] { false, false, false, true }, CurrentMissions().Select(m => m.GetType().Name == "FinishMissionMission"));
        }

        [Fact]
        public void TodaysRewardPaysGemsAndItsNextTimeIsSavedNotifiedAndLoadedOnTheNextBoot()
        {
            var data = FeatureSteps.OpenFromStartMenu("DailyRewardButton");
            Assert.True(IsShowing("DailyRewardMenu"));
            long gems = FeatureSteps.Gems;

            FeatureSteps.Press(Reward + "ClaimButton");

            var reward = Daily.instance.DailyReward;
            // The first day pays 50 gems.
            Assert.Equal(gems + 50, FeatureSteps.Gems);
            // The 0.1 hour margin covers the time spent between the claim and this check.
            Assert.InRange(reward.NextTime, DateTime.Now.AddHours(23.9), DateTime.Now.AddHours(24));
            // The notification counts if it fires no earlier than a second before NextTime.
            Assert.True(IsScheduled("Your daily reward is ready!", reward.NextTime.AddSeconds(-1)));
            // The reward menu closes by itself within 300 frames.
            Assert.True(Host.RunUntil(() => !IsShowing("DailyRewardMenu"), 300));
            Assert.True(IsShowing("StartMenu"));

            var next = reward.NextTime;
            ResetMissionTypes();
            Boot.Game(data);
            // The reboot must load both the claimed count and the exact NextTime from the save.
            Assert.Equal(1, Daily.instance.DailyReward.ClaimedRewardsCount);
            Assert.Equal(next, Daily.instance.DailyReward.NextTime);
        }

        [Fact]
        public void ASkinDayUnlocksAndEquipsItsSkin()
        {
            // daily-reward.bin: three days claimed and the fourth, a skin, due longer than a day ago.
            FeatureSteps.BootWithSave("daily-reward.bin", 0, save =>
            {
                // 25 hours ago is more than a day ago, so day 4 is claimable.
                save.WriteLong(DateTime.Now.AddHours(-25).Ticks);
                save.WriteInt(3);
            });
            UiManagerBase.main.Invoke("ShowDailyRewardMenu");
            var skin = FeatureSteps.ModelSkin(Reward + "Rewards/Items/Day4/Skin/Item");

            FeatureSteps.Press(Reward + "Rewards/Items/Day4");

            Assert.False(skin.IsLocked());
            // The unlocked skin must be the current one in one of skin packs 0 to 3.
            Assert.Contains(Enumerable.Range(0, 4), i => SkinsManager.instance.GetCurrentSkin(SkinsManager.instance.GetSkinPackId(i)) == skin);
            Assert.Equal(4, Daily.instance.DailyReward.ClaimedRewardsCount);
        }
    }
}
