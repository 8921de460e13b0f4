/*
 * Boots a fresh game and checks the start state: level 1, the start menu showing, the game ready
 * to play, and four racers each standing within 0.5 units of a spawn place on the first stage. A
 * second test checks that the settings button replaces the start menu with the settings menu.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void AFreshBootShowsTheStartMenuOfLevel1WithTheRacersOnTheirSpawnPlaces()
        {
            Boot.Game();

            Assert.Equal(1, LevelManager.instance.GetCommonLevelNumber());
            Assert.True(IsShowing("StartMenu"));
            Assert.Equal(GameManager.State.READY_TO_PLAY, GameManager.instance.GetState());
            var spawnPlaces = LevelGenerator.instance.LevelStages[0].transform.Find("SpawnPlaces").Cast<Transform>().Select(t => t.position).ToList();
            var racers = LevelGenerator.instance.GetAllCharacters();
            Assert.Equal(4, racers.Count);
            // Each racer must be near some spawn place; two racers on one place would also pass.
            Assert.All(racers, r => Assert.Contains(spawnPlaces, p => Vector3.Distance(p, r.transform.position) < 0.5f));
        }

        [Fact]
        public void TheSettingsButtonOpensTheSettingsMenu()
        {
            Boot.Game();

            Host.Press("UiManager/Canvas/StartMenu/SettingsButton");

            Assert.True(IsShowing("SettingsMenu"));
            Assert.False(IsShowing("StartMenu"));
        }
    }
}
