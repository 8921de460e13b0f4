/*
 * Exercises the challenges feature from the start menu: the badge that appears by level 20,
 * unlocking a challenge through its video box and starting its level, recording a win in the save,
 * and leaving a challenge through the home button. Each test boots a fresh game, presses UI paths
 * built from Menu and Button, and waits for Host.InitCount to rise to know that the game scene has
 * initialised again after a challenge starts or ends.
 */
using Example;
using IngameDebugConsole;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    public class ChallengeTests
    {
        const string Menu = "UiManager/Canvas/ChallengesMenu/";
        const string Button = "UiManager/Canvas/StartMenu/ButtonsBar/ChallengesButton(Clone)";


        /// <summary>
        /// The badge is on when its CanvasGroup alpha is 1 and off at 0.
        /// </summary>
        static float Badge() => Host.Find(Button + "/ChallengesNotification").GetComponent<CanvasGroup>().alpha;

        [Fact]
        public void FromLevel20AChallengeUnlockedWithAnAdStartsItsChallengeLevel()
        {
            Boot.Game();
            Assert.Equal(0f, Badge());
            LoadLevel(20);
            Assert.Equal(1f, Badge());

            Host.Press(Button);
            Host.Press(Menu + "ScrollRect/ListParent/Challenges/Challenge2");
            // Pressing the second challenge opens neither box, while the first opens the video box
            // whose Start unlocks it.
            Assert.False(Host.Find(Menu + "VideoBox").activeSelf || Host.Find(Menu + "ChallengeBox").activeSelf);
            Host.Press(Menu + "ScrollRect/ListParent/Challenges/Challenge1");
            Host.Press(Menu + "VideoBox/Box/Buttons/Start");
            Assert.Equal("Win the level to complete the challenge.", Host.Find(Menu + "ChallengeBox/Box/Description").GetComponent<TextMeshProUGUI>().text);
            // The count is read before Start is pressed so that the wait sees the Init of the
            // newly loaded challenge level.
            int inits = Host.InitCount;
            Host.Press(Menu + "ChallengeBox/Box/Buttons/Start");
            Assert.True(Host.RunUntil(() => Host.InitCount > inits, 2000));
            Engine.Frames(60);

            Assert.True(IsShowing("ChallengeStartMenu"));
            // The first stage sits under the first challenge's prefab clone instead of a map.
            Assert.Equal("Challenge1(Clone)", LevelGenerator.instance.LevelStages[0].transform.parent.name);
        }

        [Fact]
        public void WinningAChallengeMarksItFinishedInTheSave()
        {
            var data = Boot.Game();
            Reload(() => DebugLogConsole.ExecuteCommand("challenge 1"));
            Host.Tap();
            DebugLogConsole.ExecuteCommand("win");
            Engine.Frames(120);

            // Booting again on the same data folder reloads the save, so the checks read what the
            // win wrote; index 0 is challenge 1.
            Boot.Game(data);

            Assert.True(ChallengesManager.instance.GetChallenge(0).IsFinishedOnce());
            Assert.False(ChallengesManager.instance.GetChallenge(1).IsFinishedOnce());
        }

        [Fact]
        public void TheChallengeStartMenusHomeButtonLeavesTheChallengeForItsBox()
        {
            Boot.Game();
            Reload(() => DebugLogConsole.ExecuteCommand("challenge 1"));
            Assert.True(IsShowing("ChallengeStartMenu"));

            int inits = Host.InitCount;
            Host.Press("UiManager/Canvas/ChallengeStartMenu/HomeButton");
            Assert.True(Host.RunUntil(() => Host.InitCount > inits, 2000));
            Engine.Frames(60);

            Assert.False(ChallengesManager.instance.IsAnyChallengeActive());
            // Back on the normal map, with the challenges menu open and its challenge box taking
            // input again.
            Assert.Equal("Map1(Clone)", LevelGenerator.instance.LevelStages[0].transform.parent.name);
            Assert.True(IsShowing("ChallengesMenu"));
            Assert.True(Host.Find(Menu + "ChallengeBox").GetComponent<CanvasGroup>().blocksRaycasts);
        }
    }
}
