/*
 * Drives the game through the skins menu, the progress skin menu and the roulette to check buying,
 * selecting, migrating and winning skins. Gem buys, skin selection and progress unlocks are
 * observed through SkinsManager, the SkinUnlocked and SkinChanged events, the player's model and
 * the saved files. Several tests reboot on the returned data directory to show that unlocks and
 * the worn skin are saved. The constructor resets the daily mission types before each test, since
 * xUnit creates a new instance of the class for every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using IngameDebugConsole;
using Meldarex.Framework;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    public class SkinsTests
    {
        const string Panel = "UiManager/Canvas/SkinsMenu/Panel/";
        const string Progress = "UiManager/Canvas/ProgressSkinsMenu/";
        const string Wheel = "UiManager/Canvas/RouletteMenu/";

        public SkinsTests() => DailyTests.ResetMissionTypes();

        /// <summary>
        /// Shared with other test classes; looks the skin up by pack and id and reports its lock
        /// state.
        /// </summary>
        internal static bool IsLocked(string pack, string id) => SkinsManager.instance.FindSkin(pack, id).IsLocked();

        static void PressTab(string pack)
        {
            // Finds the tab whose pack id matches among all tab buttons in the scene; First throws
            // if no tab has that id. The tab is then pressed by its hierarchy path.
            var tab = UnityEngine.Object.FindObjectsOfType<SkinsMenuTabButton>().First(t => t.GetSkinPackId() == pack);
            Assert.StartsWith("pressed", Host.Press(Host.PathOf(tab.transform)));
        }

        [Fact]
        public void AnAdGivesGemsAndBuyingSpendsThemOnARandomLockedSkinOfThePage()
        {
            // Opens the skins menu from the start menu after setting the gem count to 600.
            var data = FeatureSteps.OpenFromStartMenu("SkinsButton", "setgems 600");
            // The ad adds 100 gems, so it counts as watched once the balance reaches 700.
            FeatureSteps.WatchAd(Panel + "Buttons/AdButton", () => FeatureSteps.Gems == 700);
            string unlocked = null;
            // Records the id of the next skin unlocked; the listener is registered with this test
            // as its owner.
            EventManager.instance.AddListener<Events.Skins.SkinUnlocked>(this, e => unlocked = e.id);

            FeatureSteps.Press(Panel + "Buttons/BuyButton");

            Assert.True(Host.RunUntil(() => unlocked != null, 300));
            // Buying cost 500 gems: 700 - 500 = 200.
            Assert.Equal(200, FeatureSteps.Gems);
            // The random skin comes from the first page of the hat pack, checked against the names
            // of that page's children.
            Assert.Contains(unlocked, Host.Find(Panel + "Skins/hat/Content/1").transform.Cast<Transform>().Select(t => t.name));
            Engine.Frames(10);
            // After ten frames the game reboots on the same data, and the bought skin is still
            // unlocked.
            Boot.Game(data);
            Assert.False(IsLocked("hat", unlocked));
        }

        [Fact]
        public void SelectingSkinsOnTheTabsAndPagesDressesThePlayerAndThePreviewEndsOnClose()
        {
            Boot.Game();
            var camera = Camera.main.transform;
            var changed = new List<string>();
            EventManager.instance.AddListener<Events.Skins.SkinChanged>(this, e => changed.Add(e.type + ":" + e.skin.GetId()));
            // Unlocks every skin so any one can be selected.
            DebugLogConsole.ExecuteCommand("unlockall");
            UiManagerBase.main.Invoke("ShowSkinsMenu");
            Engine.Frames(30);
            // The preview looks at the skin stickman, parked at x 1000.
            Assert.True(camera.position.x > 900);

            // Selects a hat, then a color on the second page of the color tab after one press on
            // Next, then a character. SkinChanged fires once per selection, in this order.
            FeatureSteps.Press(Panel + "Skins/hat/Content/1/hat-1");
            PressTab("color");
            FeatureSteps.Press(Panel + "PageNavigationButtons/NextButton");
            FeatureSteps.Press(Panel + "Skins/color/Content/2/color-10");
            PressTab("character");
            FeatureSteps.Press(Panel + "Skins/character/Content/1/character-1");

            Assert.Equal(new[] { "hat:hat-1", "color:color-10", "character:character-1" }, changed);
            var player = LevelGenerator.instance.Player;
            // Color-10 maps to entry 10 of LevelSkins.Colors.
            Assert.Equal(LevelSkins.Colors[10], player.color);
            Assert.Equal("character-1", player.activeCharacterModel.ID);
            // The hat is instantiated under a Headgear object on the model's head bone.
            var headgear = player.activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).Find("Headgear");
            Assert.Contains("hat-1(Clone)", headgear.Cast<Transform>().Select(t => t.name));

            FeatureSteps.Press("UiManager/Canvas/SkinsMenu/TopBar/BackButton");
            // Closing the menu ends the preview, and the camera leaves the parked stickman.
            Assert.True(camera.position.x < 900);
        }

        [Fact]
        public void AFreshStartUnlocksEachPacksFirstSkinAndMigratesALegacyPackFileIntoSkinsBin()
        {
            // A legacy hat pack file (version below 100): worn skin, then id, locked, selected once, progress per skin.
            var data = FeatureSteps.BootWithSave("skins-hat.bin", 1, legacy =>
            {
                legacy.WriteString("hat-5");
                legacy.WriteInt(1);
                legacy.WriteString("hat-5");
                legacy.WriteBool(false);
                legacy.WriteBool(true);
                legacy.WriteInt(1);
            });

            // The migration removes the legacy file and writes skins.bin at version 100.
            Assert.False(GameSave.Exists("skins-hat.bin"));
            var save = new GameSave(GameSave.Type.READ);
            save.Load("skins.bin");
            Assert.Equal(100, save.GetVersion());

            // The next boot reads skins.bin alone.
            Boot.Game(data);
            // Each pack's default skin is unlocked on a fresh start, while other skins such as
            // color-1 and hat-4 stay locked.
            Assert.All(new[] { "color", "character", "block" }, pack => Assert.False(IsLocked(pack, "default")));
            Assert.True(IsLocked("color", "color-1") && IsLocked("hat", "hat-4"));
            // The legacy file's hat-5 is carried over unlocked and still worn.
            Assert.False(IsLocked("hat", "hat-5"));
            Assert.Equal("hat-5", SkinsManager.instance.GetCurrentSkin("hat").GetId());
        }

        [Fact]
        public void SevenWinsFillTheProgressBarAndAnAdUnlocksAndEquipsTheProgressSkin()
        {
            Boot.Game();
            LoadLevel(7);
            // Winning level 7 moves play on to level 8.
            DebugLogConsole.ExecuteCommand("win");
            var skin = ProgressSkinsManager.instance.GetCurrentSkinId();
            UiManagerBase.main.Invoke("ShowSpecialSkinProgressMenu");

            // Level 8 follows seven levels per skin: the bar fills from 6/7 to full.
            Assert.Equal("85%", Host.Find(Progress + "Bar/Text").GetComponent<TextMeshProUGUI>().text);
            // The ad counts as watched once the progress skin is the hat being worn.
            FeatureSteps.WatchAd(Progress + "ClaimButton", () => SkinsManager.instance.GetCurrentSkin("hat").GetId() == skin);
            Assert.Equal("100%", Host.Find(Progress + "Bar/Text").GetComponent<TextMeshProUGUI>().text);
            Assert.False(IsLocked("hat", skin));

            FeatureSteps.Press(Progress + "NextButton");
            // Next starts a level, which shows up as the third Init since boot.
            Assert.True(Host.RunUntil(() => Host.InitCount == 3, 600));
        }

        [Fact]
        public void TheFreeSpinPaysItsSlotSetsTheTimerFeedsTheMissionAndAdsGiveTwoMoreSpins()
        {
            FeatureSteps.OpenFromStartMenu("RouletteButton");
            var roulette = Roulette.instance;
            // The first daily mission is a spin mission, so each spin below counts toward it.
            var mission = Daily.instance.DailyMissions.GetMissionByIndex(0);
            Assert.IsType<Missions.SpinRouletteMission>(mission);
            long gems = FeatureSteps.Gems;
            int unlocked = SkinsManager.instance.GetUnlockedSkinCount();

            FeatureSteps.Press(Wheel + "SpinButton");
            Assert.True(Host.RunUntil(() => roulette.GetUsedRewardsCount() == 1, 600));
            // The free spin sets the next free time about 8 hours ahead, within a margin of 0.1
            // hour.
            Assert.InRange(roulette.NextTime, DateTime.Now.AddHours(7.9), DateTime.Now.AddHours(8));
            // A notification is scheduled for one second before the next free time.
            Assert.True(DailyTests.IsScheduled("Your free spin is ready!", roulette.NextTime.AddSeconds(-1)));
            var save = new GameSave(GameSave.Type.READ);
            save.Load("roulette.bin");
            // roulette.bin begins with the next free time stored as ticks.
            Assert.Equal(roulette.NextTime.Ticks, save.ReadLong());

            for (int used = 2; used <= 3; used++)
            {
                // Copied so the lambda reads this round's count rather than the shared loop
                // variable.
                int spins = used;
                FeatureSteps.WatchAd(Wheel + "ExtraSpinButton", () => roulette.GetUsedRewardsCount() == spins);
            }
            Engine.Frames(40);
            // After the third spin the extra spin button is hidden, and the mission has counted
            // all three spins.
            Assert.False(Host.Find(Wheel + "ExtraSpinButton").activeInHierarchy);
            Assert.Equal(3, mission.Progress);
            // Each slot pays once: gems, or a locked skin for the skin slots.
            var prizes = roulette.GetUsedRewards().Select(i => roulette.Config.GetPrizes()[i]).ToList();
            // Only the used slots pay: the gem balance grows by the sum of the used gem prizes,
            // and the unlocked skin count grows by one for each used skin prize.
            Assert.Equal(gems + prizes.Where(p => p.type == Roulette.PrizeType.GEM).Sum(p => p.count), FeatureSteps.Gems);
            Assert.Equal(unlocked + prizes.Count(p => p.type == Roulette.PrizeType.SKIN), SkinsManager.instance.GetUnlockedSkinCount());
        }

        [Fact]
        public void WithEverySkinUnlockedTheSkinSlotsShowTheirGemsAlsoWhenReopenedBeforeTheNextFreeSpin()
        {
            FeatureSteps.OpenFromStartMenu("RouletteButton", "unlockall");
            FeatureSteps.Press(Wheel + "SpinButton");
            Assert.True(Host.RunUntil(() => Roulette.instance.GetUsedRewardsCount() == 1, 600));
            // Leaving and reopening the roulette before the next free spin must redraw the slots
            // as they were.
            FeatureSteps.Press(Wheel + "BackButton");
            FeatureSteps.Press("UiManager/Canvas/StartMenu/ButtonsBar/RouletteButton(Clone)");

            var parts = Host.Find(Wheel + "Roulette/Parts").transform;
            var prizes = Roulette.instance.Config.GetPrizes();
            // With no locked skin left, every skin slot shows its Gem child instead.
            Assert.All(Enumerable.Range(0, prizes.Length).Where(i => prizes[i].type == Roulette.PrizeType.SKIN),
                i => Assert.True(parts.GetChild(i).Find("Gem").gameObject.activeSelf, "slot " + i));
        }
    }
}
