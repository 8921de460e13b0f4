/*
 * Checks the menus that follow play, and the state behind them, by booting the game, starting a
 * level with a tap, and raising progression events such as Win, Fail, AddItem and SpendItem
 * directly instead of playing. Assertions read TextMeshPro labels by path under the canvas and
 * query the inventory, score, leaderboards and ad managers. Many tests boot again on the same data
 * folder to check what was saved. BootAndPlay waits until a rewarded ad is ready, because the
 * claim, skip and revive buttons depend on one. Win waits 150 frames so the menu is up before its
 * labels are read.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    /// <summary>The win, bonus-win, fail and in-game menus, with the gems, score and leaderboards behind them.</summary>
    public class MenuTests
    {
        const string Canvas = "UiManager/Canvas/";

        /// <summary>
        /// Returns the TextMeshPro text of the object at the given path under the canvas.
        /// </summary>
        static string Text(string path) => Host.Find(Canvas + path).GetComponent<TextMeshProUGUI>().text;

        /// <summary>Boots, waits for a rewarded ad to load, and starts the level with a tap.</summary>
        static string BootAndPlay(string dataFolder = null)
        {
            // Passing null lets Boot.Game choose a folder. The returned folder is handed back so
            // callers can boot into the same save again.
            dataFolder = Boot.Game(dataFolder);
            // Waits at most 600 frames for a rewarded ad to load.
            Assert.True(Host.RunUntil(() => AdManager.instance.IsRewardedAdReady(), 600));
            Host.Tap();
            Engine.Frames(60);
            return dataFolder;
        }

        static void Win(int reward, bool perfect = false, int perfectReward = 0)
        {
            // The event carries the base reward, whether the level was perfect, and the extra
            // reward for a perfect level.
            EventManager.instance.Call(new Events.Progression.Win(reward, perfect, perfectReward));
            Engine.Frames(150);
        }

        [Fact]
        public void ClaimingTheWinRewardWithTheAdPaysTheBaseAndPerfectGemsTimesThePointersMultiplier()
        {
            var data = BootAndPlay();
            Win(100, true, 20);
            // The no-thanks label shows the base plus the perfect reward: 100 + 20 = 120.
            Assert.Equal("120", Text("WinMenu/ClaimNoThanksButton/RewardGroup/Text"));

            Host.Press(Canvas + "WinMenu/ClaimButton");
            Engine.Frames(120);

            // The claim label reads like "+240", so the plus sign is trimmed before parsing.
            int paid = int.Parse(Text("WinMenu/ClaimButton/Text").TrimStart('+'));
            // 120 multiplied by 2, 3 or 5 gives 240, 360 or 600, depending on where the multiplier
            // settles.
            Assert.Contains(paid, new[] { 240, 360, 600 });
            // A fresh boot starts with no gems, so the whole balance is the paid amount.
            Assert.Equal(paid, InventoryManager.instance.GetGemCount());
            Assert.Equal(paid.ToString(), Text("Inventory/Gems/Text"));
            Boot.Game(data);
            // The same balance after a reboot shows the gems were saved.
            Assert.Equal(paid, InventoryManager.instance.GetGemCount());
        }

        [Fact]
        public void NoThanksAndTheRewardButtonWithoutTheMultiplierPayOnce()
        {
            BootAndPlay();
            Win(100, true, 20);
            Host.Press(Canvas + "WinMenu/ClaimNoThanksButton");
            // No thanks pays 120 once, with no multiplier.
            Assert.Equal(120, InventoryManager.instance.GetGemCount());

            SceneTransitionManager.instance.RestartGameScene();
            Engine.Frames(60);
            // Switching the multiplier off in the config makes the win menu show RewardButton in
            // place of the claim pair.
            CommonUi.instance.Config.showLevelRewardsMultiplier = false;
            Host.Tap();
            Engine.Frames(60);
            Win(100, true, 20);
            Assert.Equal("120", Text("WinMenu/RewardButton/Text"));
            Host.Press(Canvas + "WinMenu/RewardButton");
            // 120 from the first win plus 120 from this one gives 240.
            Assert.Equal(240, InventoryManager.instance.GetGemCount());
        }

        [Fact]
        public void TheWinMenuOffersNoAdsThroughIapManager()
        {
            Boot.Game();
            // OfferManager's cooldown counts level starts, from 4 to 6 of them.
            for (int i = 0; i < 7; i++)
            {
                Host.Tap();
                Engine.Frames(60);
                Host.Press(Canvas + "InGameMenu/RestartButton");
                Engine.Frames(60);
            }
            // This eighth start is past the largest cooldown in the comment above, so the offer is
            // due at this win.
            Host.Tap();
            Engine.Frames(60);
            Win(100);
            Assert.True(Host.Find(Canvas + "WinMenu/NoAdsOffer").activeSelf);

            Host.Press(Canvas + "WinMenu/NoAdsOffer/NoAdsButton");
            Engine.Frames(90);

            // Pressing the offer's button completes the no-ads purchase, and the offer hides.
            Assert.True(IapManager.instance.IsNoAdsPurchased());
            Assert.False(Host.Find(Canvas + "WinMenu/NoAdsOffer").activeSelf);
        }

        [Fact]
        public void TheInstagramOfferOpensTheProfileAndPays50GemsOnce()
        {
            Boot.Game();
            // The debug command moves to level 6, where the win menu shows this offer.
            IngameDebugConsole.DebugLogConsole.ExecuteCommand("level 6");
            Engine.Frames(120);
            Host.Tap();
            Engine.Frames(60);
            // A zero reward keeps the win itself from adding gems, so any gems come from the offer
            // alone.
            Win(0);
            Assert.True(Host.Find(Canvas + "WinMenu/InstagramOffer").activeSelf);
            // The URLs already opened are counted so that only those opened by the presses are
            // compared below.
            int urls = Application.openedUrls.Count;

            Host.Press(Canvas + "WinMenu/InstagramOffer/FollowButton");
            // A second press is made on purpose. The asserts expect 50 gems and exactly two URLs,
            // so it must add nothing.
            Host.Press(Canvas + "WinMenu/InstagramOffer/FollowButton");
            Engine.Frames(60);

            Assert.Equal(50, InventoryManager.instance.GetGemCount());
            Assert.Equal(new[] { "instagram://user?username=example_studio", "https://www.instagram.com/example_studio/" }, Application.openedUrls.Skip(urls));
        }

        [Fact]
        public void AfterAWinTheLeaderboardRanksThePlayerByTheLevelsScoreAndKeepsTheirName()
        {
            var data = BootAndPlay();
            // A knocked-out rival's praise, as Character.Die gives it.
            UiManager.instance.ShowVerbalReward(2);
            Win(100);
            Host.Press(Canvas + "WinMenu/ClaimNoThanksButton");
            // Waits 360 frames so the leaderboard has time to update and show the ranks.
            Engine.Frames(360);

            var leaderboards = LeaderboardsManager.instance;
            // The verbal reward gave 50 score on level 1, and the win adds exactly that to the
            // leaderboard score.
            Assert.Equal(50, leaderboards.GetCurrentScore() - leaderboards.GetPreviousScore());
            // A lower rank number means a better place.
            Assert.True(leaderboards.GetCurrentRank() < leaderboards.GetPreviousRank());
            // The label is one-based and uses the culture's group separators: rank 1233 shows
            // "#1,234" under an English culture.
            Assert.Equal("#" + (leaderboards.GetCurrentRank() + 1).ToString("n0"), Text("WinMenu/Leaderboards/Panel/Player/Rank/Text"));
            var rivals = Host.Find(Canvas + "WinMenu/Leaderboards/Panel/List/Container").GetComponentsInChildren<LeaderboardsElementRival>();
            Assert.All(rivals, r => Assert.NotEqual("", r.transform.Find("Player/Name").GetComponent<TextMeshProUGUI>().text));
            Assert.All(rivals, r => Assert.NotNull(r.transform.Find("Player/Flag").GetComponent<UnityEngine.UI.Image>().sprite));

            // Host.Press returns a status string that starts with "pressed" when the press
            // succeeded.
            Assert.StartsWith("pressed", Host.Press(Canvas + "WinMenu/Leaderboards/Panel/Player/Player/RenameButton"));
            // Types a name into the rename field. The command's output is discarded.
            Host.Run("type Sahand", TextWriter.Null);
            Boot.Game(data);
            Assert.Equal("Sahand", LeaderboardsManager.instance.GetPlayerName());
            // The leaderboard score of 50 is loaded back after the reboot.
            Assert.Equal(50, LeaderboardsManager.instance.GetCurrentScore());
        }

        [Fact]
        public void TheBonusWinClaimAddsNineTimesTheCollectedGemsThenRestarts()
        {
            Boot.Game();
            // The debug command starts bonus level 1.
            IngameDebugConsole.DebugLogConsole.ExecuteCommand("bonus 1");
            Assert.True(Host.RunUntil(() => AdManager.instance.IsRewardedAdReady(), 600));
            Host.Tap();
            Engine.Frames(60);
            // Three single gems are collected during the bonus level, and the label below shows 3.
            for (int i = 0; i < 3; i++) EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, 1));
            Win(100);
            Engine.Frames(60);
            Assert.Equal("3", Text("BonusWinMenu/CollectedGroup/GemGroup/Text"));

            // InitCount is read before the press, so the assert can see exactly one scene reload.
            int inits = Host.InitCount;
            Host.Press(Canvas + "BonusWinMenu/ClaimButton");
            Engine.Frames(180);

            // The 3 gems added during play plus nine times 3 give 3 + 27 = 30.
            Assert.Equal(30, InventoryManager.instance.GetGemCount());
            Assert.Equal(inits + 1, Host.InitCount);
        }

        [Fact]
        public void NoThanksOnTheBonusWinRestarts()
        {
            Boot.Game();
            IngameDebugConsole.DebugLogConsole.ExecuteCommand("bonus 1");
            Engine.Frames(60);
            Host.Tap();
            Engine.Frames(60);
            Win(100);
            // The 240 frames let the bonus-win menu finish showing before its button is pressed.
            Engine.Frames(240);
            int inits = Host.InitCount;

            Host.Press(Canvas + "BonusWinMenu/NoThanksButton");
            Engine.Frames(60);

            Assert.Equal(inits + 1, Host.InitCount);
            Assert.True(IsShowing("StartMenu"));
        }

        [Fact]
        public void TheFailMenuShowsThePercentAndTheRecordAndRestarts()
        {
            BootAndPlay();
            // The verbal reward sets the score to 50, and that score is the new record the fail
            // menu shows.
            UiManager.instance.ShowVerbalReward(2);
            // A fail at 42 percent with revive allowed.
            EventManager.instance.Call(new Events.Progression.Fail(42, true));
            Engine.Frames(90);

            Assert.Equal("42% Completed", Text("FailMenu/ProgressInfo"));
            Assert.Equal("50", Text("FailMenu/NewRecordScore"));
            Assert.True(Host.Find(Canvas + "FailMenu/NewRecordTitle").activeSelf);

            int inits = Host.InitCount;
            Host.Press(Canvas + "FailMenu/DeclineButton");
            Engine.Frames(60);
            Assert.Equal(inits + 1, Host.InitCount);
            // Declining reloads the scene once and returns to the waiting-to-play state.
            Assert.Equal(GameManager.State.READY_TO_PLAY, GameManager.instance.GetState());
        }

        [Fact]
        public void TheInGameMenuShowsSkipWithAnAdAndDrawsTheJoystick()
        {
            BootAndPlay();
            // An alpha of 1 means the skip button is fully visible during play.
            Assert.Equal(1f, Host.Find(Canvas + "InGameMenu/SkipButton").GetComponent<CanvasGroup>().alpha);

            var start = new Vector2(Screen.width / 2f, Screen.height / 2f);
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = start, phase = TouchPhase.Began });
            Engine.Frame();
            // The finger moves 60 pixels right from where it touched down.
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = start + new Vector2(60, 0), deltaPosition = new Vector2(60, 0), phase = TouchPhase.Moved });
            Engine.Frames(10);
            var joystick = Host.Find(Canvas + "InGameMenu/Joystick");
            Assert.True(joystick.GetComponent<CanvasGroup>().alpha > 0);
            var background = ((RectTransform)joystick.transform.Find("Background")).anchoredPosition;
            var handle = ((RectTransform)joystick.transform.Find("Handle")).anchoredPosition;
            // The handle follows the drag to the right of the joystick's background.
            Assert.True(handle.x > background.x);
            // Ending the touch releases the finger the joystick is tracking.
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = start + new Vector2(60, 0), phase = TouchPhase.Ended });
            Engine.Frame();
        }

        [Fact]
        public void InventoryAddsAndSpendsGemsRefusesOverspendingAndReadsAV0GemsFile()
        {
            var data = Boot.NewDataFolder();
            Directory.CreateDirectory(Path.Combine(data, "Saves"));
            // Writes an int 0 followed by an int 70, in the machine's byte order, as gems.bin. The
            // test name calls this a version 0 gems file.
            File.WriteAllBytes(Path.Combine(data, "Saves", "gems.bin"), BitConverter.GetBytes(0).Concat(BitConverter.GetBytes(70)).ToArray());
            Boot.Game(data);
            Assert.Equal(70, InventoryManager.instance.GetGemCount());

            EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, 30));
            EventManager.instance.Call(new Events.Progression.SpendItem(BasicItems.GEM, 40));
            // 70 + 30 - 40 leaves 60. Spending 100 from 60 is refused, so the balance stays at 60.
            EventManager.instance.Call(new Events.Progression.SpendItem(BasicItems.GEM, 100));
            Engine.Frames(60);

            Assert.Equal(60, InventoryManager.instance.GetGemCount());
            Boot.Game(data);
            // The refused spend is not saved either.
            Assert.Equal(60, InventoryManager.instance.GetGemCount());
        }

        [Fact]
        public void ScoreIsMultipliedByTheLevelKeptAsHighscoreAndRestoredOnRevive()
        {
            var data = Boot.Game();
            IngameDebugConsole.DebugLogConsole.ExecuteCommand("level 12");
            Assert.True(Host.RunUntil(() => AdManager.instance.IsRewardedAdReady(), 600));
            Host.Tap();
            Engine.Frames(60);
            // Levels 1-10 and the even levels from 11 make 11 multiplier steps at level 12.
            UiManager.instance.ShowVerbalReward(2);
            // 50 times 11 multiplier steps gives 550.
            Assert.Equal(550, ScoreManager.instance.GetScore());

            EventManager.instance.Call(new Events.Progression.Fail(30, true));
            Engine.Frames(90);
            // The fail resets the score to 0 but keeps 550 as the highscore.
            Assert.Equal(0, ScoreManager.instance.GetScore());
            Assert.Equal(550, ScoreManager.instance.GetHighscore());
            // The revive ad restores the score the run had before the fail.
            Host.Press(Canvas + "FailMenu/SecondChance/AdButton");
            Engine.Frames(60);
            Assert.Equal(550, ScoreManager.instance.GetScore());

            Boot.Game(data);
            Assert.Equal(550, ScoreManager.instance.GetScore());
            Assert.Equal(550, ScoreManager.instance.GetHighscore());
        }

        [Fact]
        public void GemAndKeyParticlesUpdateTheCountersWhenTheyLand()
        {
            Boot.Game();
            EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, 30));
            // Particles for 20 gems fly on top of the 30 already added to the inventory.
            EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, Vector3.zero, 20));
            EventManager.instance.Call(new Events.ChestRoom.AddKey());
            InventoryEffectsManager.instance.AddKey(Vector3.zero);
            Engine.Frames(5);
            // Five frames in, nothing has landed, so both counters still show their old values.
            Assert.Equal("0", Text("Inventory/Gems/Text"));
            Assert.Equal("0/3", Text("Inventory/Keys/Text"));

            Engine.Frames(180);

            // Once the particles land, the gem label shows the inventory's 30, not the particle
            // count of 20.
            Assert.Equal("30", Text("Inventory/Gems/Text"));
            Assert.Equal("1/3", Text("Inventory/Keys/Text"));
        }
    }
}
