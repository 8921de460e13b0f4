using System;
using System.Linq;
using Example;
using IngameDebugConsole;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    /// <summary>Steps shared by the chest room, daily and skins tests.</summary>
    static class FeatureSteps
    {
        public static long Gems => InventoryManager.instance.GetGemCount();

        /// <summary>Presses the button as soon as it shows and is interactable.</summary>
        public static void Press(string path, int maxFrames = 600) =>
            Assert.True(Host.RunUntil(() => Host.Press(path).StartsWith("pressed"), maxFrames), path);

        /// <summary>Presses a button that shows a rewarded ad once an ad has loaded, and waits for the reward.</summary>
        public static void WatchAd(string path, Func<bool> rewarded)
        {
            Assert.True(Host.RunUntil(() => AdManager.instance.IsRewardedAdReady(), 600));
            Press(path);
            Assert.True(Host.RunUntil(rewarded, 600), path);
        }

        /// <summary>
        /// Boots, runs the console commands, moves to level 5, where the start menu's bottom buttons are
        /// unlocked, and presses one.
        /// </summary>
        public static string OpenFromStartMenu(string button, params string[] commands)
        {
            var data = Boot.Game();
            foreach (var command in commands) DebugLogConsole.ExecuteCommand(command);
            LoadLevel(5);
            Press("UiManager/Canvas/StartMenu/ButtonsBar/" + button + "(Clone)");
            return data;
        }

        public static void RestartLevel() => Reload(() => SceneTransitionManager.instance.RestartGameScene());

        /// <summary>Boots on a fresh data folder that already holds one save file.</summary>
        public static string BootWithSave(string file, int version, Action<GameSave> write)
        {
            var data = Boot.NewDataFolder();
            Host.Setup(data);
            var save = new GameSave(GameSave.Type.WRITE, version);
            write(save);
            save.Save(file, true);
            Host.Boot();
            return data;
        }

        /// <summary>The skin whose model is the first child at the path.</summary>
        public static UnlockableSkin ModelSkin(string path)
        {
            var id = Host.Find(path).transform.GetChild(0).name.Replace("(Clone)", "");
            return Enumerable.Range(0, 4).Select(i => SkinsManager.instance.FindSkin(SkinsManager.instance.GetSkinPackId(i), id)).First(s => s != null);
        }
    }

    public class ChestRoomTests
    {
        const string Menu = "UiManager/Canvas/ChestRoomMenu/";

        static Transform Chest(int i) => Host.Find(Menu + "Panel/ChestRect/Blocks/Chest" + i).transform;

        /// <summary>Three keys picked up in play, then the chest room as the win menu's offer opens it.</summary>
        static void EnterChestRoom()
        {
            for (int i = 0; i < 3; i++) EventManager.instance.Call<Events.ChestRoom.AddKey>(null);
            UiManagerBase.main.Invoke("ShowChestRoomMenu");
        }

        /// <summary>Runs a typed command as the example does and gives what it printed before the state line.</summary>
        static string Run(string command)
        {
            var output = new System.IO.StringWriter();
            Host.Run(command, output);
            return output.ToString().Split(Environment.NewLine)[0];
        }

        /// <summary>Taps the chests one after another and waits until the last one shows its reward.</summary>
        static void OpenChests(int first, int count)
        {
            for (int i = first; i < first + count; i++) FeatureSteps.Press(Menu + "Panel/ChestRect/Blocks/Chest" + i + "/Button");
            Assert.True(Host.RunUntil(() => Chest(first + count - 1).Find("Reward").gameObject.activeSelf, 300));
        }

        [Fact]
        public void TheWinMenuOffersTheChestRoomWhereEachChestSpendsAKeyOnGemsOrASkin()
        {
            Boot.Game();
            // The console's commands, typed into the log window that five taps on the settings logo open.
            Host.Press("UiManager/Canvas/StartMenu/SettingsButton");
            for (int i = 0; i < 5; i++) Host.Press("UiManager/Canvas/SettingsMenu/Panel/Logo");
            Assert.Equal("ran setkeys 3", Run("console setkeys 3"));
            Host.Press("UiManager/Canvas/SettingsMenu/Panel/CloseButton");
            Host.Tap();
            Run("console win");
            FeatureSteps.Press("UiManager/Canvas/WinMenu/ClaimNoThanksButton");
            FeatureSteps.Press("UiManager/Canvas/WinMenu/ChestRoomOffer/ChestRoomButton", 1200);
            Assert.True(IsShowing("ChestRoomMenu"));
            // The best prizes: a locked chest skin of each of the first two packs.
            var prizes = new[] { "Prize0", "Prize1" }.Select(p => FeatureSteps.ModelSkin(Menu + "Panel/TopBar/SpecialRewards/" + p + "/Item")).ToList();
            Assert.Equal(new[] { "hat", "color" }, prizes.Select(skin => skin.GetId().Split('-')[0]));
            Assert.All(prizes, skin => Assert.True(skin.IsLocked()));
            long gems = FeatureSteps.Gems;
            int unlocked = SkinsManager.instance.GetUnlockedSkinCount();

            OpenChests(0, 3);

            Assert.Equal(0, ChestRoomManager.instance.GetKeyCount());
            var rewards = Enumerable.Range(0, 3).Select(i => Chest(i).Find("Reward")).ToList();
            var gemRewards = rewards.Where(r => r.Find("Gem").gameObject.activeSelf).Select(r => int.Parse(r.Find("Gem/Text").GetComponent<TextMeshProUGUI>().text)).ToList();
            int skinRewards = rewards.Count(r => r.Find("Special").gameObject.activeSelf);
            Assert.Equal(3, gemRewards.Count + skinRewards);
            Assert.Equal(gems + gemRewards.Sum(), FeatureSteps.Gems);
            Assert.Equal(unlocked + skinRewards, SkinsManager.instance.GetUnlockedSkinCount());
            var save = new GameSave(GameSave.Type.READ);
            save.Load("chestroom.bin");
            Assert.Equal(0, save.ReadInt());
        }

        [Fact]
        public void ARewardedAdRefillsTheKeysTwiceAfterWhichAllNineRewardsAreOut()
        {
            Boot.Game();
            EnterChestRoom();
            long gems = FeatureSteps.Gems;
            int unlocked = SkinsManager.instance.GetUnlockedSkinCount();

            for (int round = 0; round < 3; round++)
            {
                OpenChests(round * 3, 3);
                if (round == 2) break;
                // An unopened chest spins again once the opened one shows its reward.
                Assert.True(Enumerable.Range(0, 120).Select(_ => { Engine.Frames(1); return Chest(8).Find("Button/Model/Chest").localEulerAngles.y; }).Distinct().Count() > 1);
                FeatureSteps.WatchAd(Menu + "KeyRefillButton", () => ChestRoomManager.instance.GetKeyCount() == 3);
            }

            Assert.True(Host.RunUntil(() => Host.Find(Menu + "NextButton").activeInHierarchy, 120));
            Assert.False(Host.Find(Menu + "KeyRefillButton").activeInHierarchy);
            // Each of the nine configured rewards is drawn once: 525 gems and one skin of each of two packs.
            Assert.Equal(gems + 525, FeatureSteps.Gems);
            Assert.Equal(unlocked + 2, SkinsManager.instance.GetUnlockedSkinCount());
        }

        [Fact]
        public void LeavingShowsTheProgressSkinWhileOneIsLockedAndOtherwiseRestartsTheScene()
        {
            Boot.Game();
            EnterChestRoom();
            OpenChests(0, 3);
            FeatureSteps.Press(Menu + "NoThanksButton");
            Assert.True(IsShowing("ProgressSkinsMenu"));

            FeatureSteps.RestartLevel();
            DebugLogConsole.ExecuteCommand("unlockpack hat");
            EnterChestRoom();
            OpenChests(0, 3);
            FeatureSteps.Press(Menu + "NoThanksButton");
            Assert.True(Host.RunUntil(() => Host.InitCount == 3, 600));
            Assert.False(IsShowing("ProgressSkinsMenu"));
        }

        [Fact]
        public void TheSkinsMenuShowsTheKeysThatTheConsoleSets()
        {
            Boot.Game();
            DebugLogConsole.ExecuteCommand("setkeys 2");
            UiManagerBase.main.Invoke("ShowSkinsMenu");
            FeatureSteps.Press("UiManager/Canvas/SkinsMenu/Panel/PageNavigationButtons/NextButton");

            // Page 1 holds the chest skins: the keys show instead of the buy and ad buttons.
            var keys = Host.Find("UiManager/Canvas/SkinsMenu/Panel/ChestGroup/Keys").transform;
            Assert.Equal(new[] { true, true, false }, keys.Cast<Transform>().Select(k => k.Find("Active").gameObject.activeSelf));
            Assert.False(Host.Find("UiManager/Canvas/SkinsMenu/Panel/Buttons/BuyButton").activeInHierarchy);
            Assert.Equal(2, ChestRoomManager.instance.GetKeyCount());
        }
    }
}
