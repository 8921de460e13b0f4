/*
 * Plays levels through simulated touches and checks how the game responds: starting, steering,
 * stacking bricks, building bridges, riding devices, racing rivals, knock-downs, wins, fails,
 * revives, bonus levels, keys and power-ups. Most tests boot, may load a level through the debug
 * console, tap to start, and then hide the rivals so the result depends only on the player's
 * moves. They use PlayHelpers to steer toward bricks, bridge ends, devices and keys. Counters and
 * recorders are attached before the action they observe, because they only see events raised after
 * they subscribe. Checks on saved files poll until the written file reads back as expected.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using static Game.Tests.PlayHelpers;

namespace Game.Tests
{
    /// <summary>Playing a level: start, steer, collect, build, the devices, rivals, knock-downs, and the level's end.</summary>
    public class PlayTests
    {
        //======================================================================
        // Starting and moving
        //======================================================================

        [Fact]
        public void ATapStartsTheLevelOnlyFromTheIdleScreenAndSwapsTheStartMenuForTheInGameMenu()
        {
            Boot.Game();
            // The counter is attached before any tap, so every Start event from here on is
            // counted.
            var starts = Count<Events.Progression.Start>();
            Host.Press("UiManager/Canvas/StartMenu/SettingsButton");

            Host.Tap();
            // With the settings menu open, a tap does not start the level.
            Assert.Equal(0, starts());

            Host.Press("UiManager/Canvas/SettingsMenu/Panel/CloseButton");
            Host.Tap();
            Engine.Frames(60);

            // After the menu is closed, exactly one tap starts exactly one level.
            Assert.Equal(1, starts());
            Assert.Equal(GameManager.State.PLAYING, GameManager.instance.GetState());
            Assert.True(IsShowing("InGameMenu"));
            Assert.False(IsShowing("StartMenu"));
        }

        [Fact]
        public void ADragSteersTheRunnerAwayFromTheCameraAndTheFirstDragHidesTheTutorialHand()
        {
            Boot.Game();
            Host.Tap();
            // Counted after the start tap, so only starts made by the drag are seen.
            var playerStarts = Count<Events.Game.PlayerStart>();
            var start = Player.transform.position;

            Host.Drag(0, 300, 0.5f);
            Engine.Frames(120);

            // The runner moved more than 3 units along z and stayed within 1 unit on x.
            Assert.True(Player.transform.position.z - start.z > 3f);
            Assert.True(Mathf.Abs(Player.transform.position.x - start.x) < 1f);
            Assert.Equal(1, playerStarts());
            // The first drag fades the tutorial hand to alpha 0.
            Assert.Equal(0f, Host.Find("UiManager/Canvas/TutorialTouch").GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void WalkingOverBricksStacksThoseOfTheRunnersColourOnly()
        {
            Boot.Game();
            Host.Tap();
            WithoutRivals();
            // Picks the nearest brick of another colour whose scale is above zero, so one that is
            // shown.
            var foreign = Stage(0).GetComponentsInChildren<Collectible>().Where(c => c.Color != Player.color && c.transform.localScale.x > 0)
                .OrderBy(c => FlatDistance(c.transform.position, Player.transform.position)).First();

            Assert.True(WalkTo(foreign.transform.position));
            // Walking right over the foreign brick leaves it uncollected.
            Assert.False(foreign.Collected);
            Assert.True(CollectOwnBricks(3));
            Engine.Frames(30);

            var stack = Player.activeCharacterModel.CollectiblesParent.GetComponentsInChildren<Collectible>();
            // At least three bricks are stacked, and every brick on the stack is the runner's
            // colour.
            Assert.True(stack.Length >= 3);
            Assert.All(stack, c => Assert.True(c.Collected && c.Color == Player.color));
            Assert.DoesNotContain(foreign, stack);
        }

        //======================================================================
        // Building and crossing, and the devices
        //======================================================================

        [Fact]
        public void CrossingABridgeSpendsABrickOnEachPieceAndItsDoorShowsTheNextStagesBricks()
        {
            Boot.Game();
            Host.Tap();
            WithoutRivals();
            var bridge = Stage(0).Bridges[0];
            Assert.True(CollectOwnBricks(10));
            // Stops one unit short of the bridge start before walking across it.
            Assert.True(WalkTo(bridge.transform.position - Vector3.forward));
            // The count carried onto the bridge is kept so the spend can be checked.
            int carried = Player.GetCollectiblesCount(), left = 0;

            // The done check stores the count each frame. A count is never negative, so the >= 0
            // test only records the value, and the stage check decides when to stop.
            Assert.True(Steer(() => bridge.endPosition + Vector3.forward, () => (left = Player.GetCollectiblesCount()) >= 0 && Player.currentStage == 1));
            Engine.Frames(30);

            Assert.Equal(LevelMaps.BridgePieces, bridge.GetColorCraftPiecesCount(Player.color));
            // Each bridge piece took one brick from the stack.
            Assert.Equal(carried - LevelMaps.BridgePieces, left);
            Assert.Equal(Player.color, bridge.CompletedColor);
            Assert.Equal(1, Player.currentStage);
            // The door shows the next stage's bricks of the runner's colour by scaling them above
            // 0.9.
            Assert.Contains(Stage(1).GetColoredCollectibles(Player.color), c => c.transform.localScale.x > 0.9f);
        }

        [Fact]
        public void TheElevatorSlideLadderAndTrampolineCarryTheRunnerOnAsTheirCodeSays()
        {
            Boot.Game();
            // Level 3 holds the elevator, slide and ladder used below.
            LoadLevel(3);
            Host.Tap();
            WithoutRivals();
            var elevator = Stage(0).GetComponentInChildren<Elevator>();
            Assert.True(WalkTo(elevator.transform.position));
            Assert.True(Host.RunUntil(() => Player.currentStage == 1, 120));
            // The precision argument rounds both values to one decimal before comparing them.
            Assert.Equal(LevelMaps.DeviceHeight, Player.transform.position.y, 1);
            Assert.True(WalkTo(Player.transform.position + 14f * Vector3.forward));

            var slide = Stage(1).GetComponentInChildren<Slide>();
            var end = slide.GetComponentInChildren<Dreamteck.Splines.SplineFollower>().transform;
            // The runner is parented under the slide while it rides it.
            Assert.True(Steer(() => slide.transform.position + Vector3.forward, () => Player.transform.IsChildOf(slide.transform)));
            Assert.True(Host.RunUntil(() => !Player.transform.IsChildOf(slide.transform), 120));
            // The runner ends where the slide's spline follower ends, more than 33 units along z.
            Assert.True(FlatDistance(end.position, Player.transform.position) < 0.1f && end.position.z > 33f);

            var ladder = Stage(1).GetComponentInChildren<Ladder>().GetComponent<CraftableBridge>();
            // Collects DeviceHeight bricks, cut to an int, before the ladder.
            Assert.True(CollectOwnBricks((int)LevelMaps.DeviceHeight));
            Assert.True(WalkTo(ladder.transform.position - 4f * Vector3.forward));
            // The runner keeps walking forward until the ladder takes it to stage 2.
            Assert.True(Steer(() => Player.transform.position + Vector3.forward, () => Player.currentStage == 2, 300));
            Engine.Frames(30);
            // Each piece of the ladder is built in the runner's colour.
            Assert.Equal(ladder.GetComponentsInChildren<CraftPiece>().Length, ladder.GetColorCraftPiecesCount(Player.color));
            Assert.Equal(LevelMaps.DeviceHeight, Player.transform.position.y, 1);
            Assert.True(WalkTo(Player.transform.position + 12f * Vector3.forward));
            Engine.Frames(60);
            // Walking off the raised stage lands the runner at height 0 without failing.
            Assert.Equal(0f, Player.transform.position.y, 1);
            Assert.False(Player.failed);

            LoadLevel(2);
            Host.Tap();
            var trampoline = Stage(0).GetComponentInChildren<Trampoline>();
            Assert.True(Steer(() => trampoline.transform.position, () => Player.currentStage == 1));
            Engine.Frames(90);
            // The trampoline drops the runner within half a unit of its LandPoint.
            Assert.True(FlatDistance(trampoline.transform.Find("LandPoint").position, Player.transform.position) < 0.5f);
            Assert.Equal(0f, Player.transform.position.y, 1);
        }

        //======================================================================
        // Rivals
        //======================================================================

        [Fact]
        public void ARivalCollectsBuildsAndCrossesAndFinishingFirstFailsThePlayer()
        {
            Boot.Game();
            LoadLevel(2);
            Host.Tap();
            // Recorded before play so the first fail and its data are kept.
            var fails = Record<Events.Progression.Fail>();
            var trampoline = Stage(0).GetComponentInChildren<Trampoline>();
            Assert.True(Steer(() => trampoline.transform.position, () => Player.currentStage == 1));

            // Rivals stay in this test, and one is given up to 3000 frames to finish.
            Assert.True(Host.RunUntil(() => fails.Count > 0, 3000));

            // Exactly one rival has won.
            var winner = LevelGenerator.instance.NonPlayers.Single(n => n.won);
            // The winner's stage equals the number of stages, which means it is past the last one.
            Assert.Equal(LevelGenerator.instance.LevelStages.Length, winner.currentStage);
            // The winner built a bridge on every stage.
            Assert.All(LevelGenerator.instance.LevelStages, s => Assert.Contains(s.Bridges, b => b.CompletedColor == winner.color));
            // Losing the race cannot be revived.
            Assert.False(fails[0].canRevive);
            Assert.Equal(GameManager.State.FAILED, GameManager.instance.GetState());
        }

        [Fact]
        public void ARunnerWithTheBiggerStackKnocksASmallerOneDownAndItsBricksScatter()
        {
            Boot.Game();
            LoadLevel(2);
            Host.Press("UiManager/Canvas/StartMenu/ExtraBlocksButton");
            // The extra blocks ad gives the player 10 bricks before the level starts.
            Assert.True(Host.RunUntil(() => Player.GetCollectiblesCount() == 10, 600));
            Host.Tap();
            var knockOuts = Count<Events.Game.PlayerKnockOutEnemy>();
            // Runs at the nearest rival that carries some bricks, but fewer.
            Vector3 Target() => LevelGenerator.instance.NonPlayers
                .Where(n => n.GetCollectiblesCount() > 0 && n.GetCollectiblesCount() < Player.GetCollectiblesCount() && !n.IsOnBridge())
                .OrderBy(n => FlatDistance(n.transform.position, Player.transform.position)).FirstOrDefault()?.transform.position ?? Player.transform.position;

            // Steers until some brick on the first stage has fallen, which a knock-down causes.
            Assert.True(Steer(Target, () => Stage(0).collectiblesParent.GetComponentsInChildren<Collectible>().Any(c => c.fallen)));

            Assert.True(knockOuts() > 0);
            // A knocked-down rival is ragdolled and carries no bricks.
            Assert.Contains(LevelGenerator.instance.NonPlayers, n => n.GetComponentInChildren<RagdollController>().Ragdolled && n.GetCollectiblesCount() == 0);
            Assert.False(Player.GetComponentInChildren<RagdollController>().Ragdolled);
        }

        //======================================================================
        // End of a level
        //======================================================================

        [Fact]
        public void PassingTheLastStageWinsShowsTheWinMenuAndTheNextBootLoadsLevel2()
        {
            var data = Boot.Game();
            Host.Tap();
            WithoutRivals();
            var wins = Count<Events.Progression.Win>();

            Assert.True(CrossStage());
            // The second crossing is past the last stage and wins the level.
            Assert.True(CrossStage());
            Engine.Frames(120);

            Assert.Equal(1, wins());
            Assert.True(IsShowing("WinMenu"));
            // The first int of progress.bin is the next level number, 2.
            Assert.True(Saved("progress.bin", save => save.ReadInt() == 2));
            Boot.Game(data);
            Assert.Equal(2, LevelManager.instance.GetCommonLevelNumber());
        }

        [Fact]
        public void FallingOffTheStageFailsShowsTheFailMenuAndSavesTheBestProgress()
        {
            Boot.Game();
            LoadLevel(2);
            Host.Tap();
            WithoutRivals();
            var fails = Record<Events.Progression.Fail>();
            var trampoline = Stage(0).GetComponentInChildren<Trampoline>();
            // The trampoline carries the runner to the second stage of level 2.
            Assert.True(Steer(() => trampoline.transform.position, () => Player.currentStage == 1));
            Engine.Frames(60);

            // Steering sideways walks the runner off the edge until the fail is raised.
            Assert.True(Steer(() => Player.transform.position + Vector3.right, () => fails.Count > 0));
            Engine.Frames(60);

            // Falling on the second stage of level 2 reports 50 percent.
            Assert.Equal(50, fails.Single().progressPercent);
            Assert.True(fails[0].canRevive);
            Assert.True(IsShowing("FailMenu"));
            Assert.Equal(50, LevelManager.instance.GetCurrentLevelMaxProgressPercent());
            // progress.bin holds the level number, 2, then the best progress, 50.
            Assert.True(Saved("progress.bin", save => save.ReadInt() == 2 && save.ReadInt() == 50));
        }

        [Fact]
        public void ARivalTakingTheOnlyEntryToTheNextStageFailsThePlayerLeftBehind()
        {
            Boot.Game();
            Host.Tap();
            // Rivals are left in, and the player does not move.
            var fails = Record<Events.Progression.Fail>();

            Assert.True(Host.RunUntil(() => fails.Count > 0, 1800));

            // A rival reached stage 1, leaving the idle player behind.
            Assert.Contains(LevelGenerator.instance.NonPlayers, n => n.currentStage == 1);
            // The player made no progress and cannot revive.
            Assert.Equal(0, fails[0].progressPercent);
            Assert.False(fails[0].canRevive);
            Assert.True(Player.failed);
        }

        [Fact]
        public void TheRestartButtonReloadsTheLevelAndTheSkipButtonWinsItAfterARewardedAd()
        {
            Boot.Game();
            Host.Tap();
            Engine.Frames(60);
            int inits = Host.InitCount;

            Host.Press("UiManager/Canvas/InGameMenu/RestartButton");
            // The restart raises InitCount once the scene reloads.
            Assert.True(Host.RunUntil(() => Host.InitCount > inits, 300));
            Engine.Frames(30);
            Assert.Equal(GameManager.State.READY_TO_PLAY, GameManager.instance.GetState());
            // A restart stays on level 1.
            Assert.Equal(1, LevelManager.instance.GetCommonLevelNumber());

            Host.Tap();
            Engine.Frames(120);
            Host.Press("UiManager/Canvas/InGameMenu/SkipButton");
            Assert.True(Host.RunUntil(() => IsShowing("WinMenu"), 600));
            // Skipping wins the level and moves on to level 2.
            Assert.Equal(2, LevelManager.instance.GetCommonLevelNumber());
        }

        [Fact]
        public void AFallCanBeRevivedFromTheFailMenuWithARewardedAdAndPlayGoesOn()
        {
            Boot.Game();
            Host.Tap();
            WithoutRivals();
            Engine.Frames(60);
            var revives = Count<Events.Progression.Revive>();
            // Steering sideways takes the runner off the stage until the game is in the failed
            // state.
            Assert.True(Steer(() => Player.transform.position - Vector3.right, () => GameManager.instance.GetState() == GameManager.State.FAILED));
            Assert.True(Host.RunUntil(() => IsShowing("FailMenu"), 120));

            Host.Press("UiManager/Canvas/FailMenu/SecondChance/AdButton");
            // The revive is counted once the rewarded ad has finished.
            Assert.True(Host.RunUntil(() => revives() > 0, 600));
            Engine.Frames(60);

            Assert.Equal(GameManager.State.PLAYING, GameManager.instance.GetState());
            Assert.True(IsShowing("InGameMenu"));
            Assert.False(Player.failed);
            // The revived runner stands at one of the first stage's spawn places.
            Assert.Contains(Stage(0).transform.Find("SpawnPlaces").Cast<Transform>(), p => FlatDistance(p.position, Player.transform.position) < 0.5f);
            // It can walk again after the revive.
            Assert.True(WalkTo(Player.transform.position + 3f * Vector3.forward));
        }

        //======================================================================
        // Extras within a level
        //======================================================================

        [Fact]
        public void TheBonusLevelCountsTheGemsCollectedInItsTwentySecondsThenShowsTheBonusWinMenu()
        {
            Boot.Game();
            // Reload waits for the bonus level to be built before the baseline gems are read.
            Reload(() => DebugConsole.Execute("bonus 1"));
            long gems = InventoryManager.instance.GetGemCount();
            Host.Tap();
            float start = Time.time;
            // Counts every AddItem event. In this level each collected brick raises one.
            var gemItems = Count<Events.Progression.AddItem>();

            Assert.True(CollectOwnBricks(8));
            int collected = Player.GetCollectiblesCount();
            Assert.True(Host.RunUntil(() => IsShowing("BonusWinMenu"), 1500));

            // Each collected brick raised one AddItem event, and the balance grew by the same
            // amount.
            Assert.Equal(collected, gemItems());
            Assert.Equal(gems + collected, InventoryManager.instance.GetGemCount());
            // The bonus menu appears about 20 seconds after the tap, allowing 19.9 to 21.
            Assert.InRange(Time.time - start, 19.9f, 21f);
        }

        [Fact]
        public void AKeyIsPlacedWhenOneIsAvailableAndPickingItUpAddsASavedKey()
        {
            Boot.Game();
            // Finds the key across all stages, or returns null. SingleOrDefault throws if more
            // than one stage has a key.
            KeyController Key() => LevelGenerator.instance.LevelStages.Select(s => s.GetComponentInChildren<KeyController>()).SingleOrDefault(k => k != null);
            // Each level without a key raises the odds of one, until it is certain.
            for (int i = 0; i < 4 && Key() == null; i++)
            {
                // While no key is available, the level has none.
                Assert.False(ChestRoomManager.instance.IsKeyAvailable());
                // Each restart reloads the level and gives the key another chance to appear.
                Reload(() => EventManager.instance.Call<Events.Progression.Restart>(null));
            }
            Assert.True(ChestRoomManager.instance.IsKeyAvailable());
            var key = Key();
            Host.Tap();
            WithoutRivals();
            var keys = Count<Events.ChestRoom.AddKey>();

            // A key placed past the first stage needs a crossing before the runner can reach it.
            if (key.GetComponentInParent<LevelStage>() != Stage(0)) Assert.True(CrossStage());
            Assert.True(Steer(() => key.transform.position, () => key.collected));

            Assert.Equal(1, keys());
            Assert.Equal(1, ChestRoomManager.instance.GetKeyCount());
            // chestroom.bin's first int is the key count, 1.
            Assert.True(Saved("chestroom.bin", save => save.ReadInt() == 1));
        }

        [Fact]
        public void TheExtraBlocksAdGivesTenBricksOncePerLevel()
        {
            Boot.Game();
            // The extra blocks button is hidden on level 1.
            Assert.False(Host.Find("UiManager/Canvas/StartMenu/ExtraBlocksButton").activeInHierarchy);
            LoadLevel(2);

            Host.Press("UiManager/Canvas/StartMenu/ExtraBlocksButton");
            Assert.True(Host.RunUntil(() => Player.GetCollectiblesCount() == 10, 600));
            // The second press of the same button must add nothing.
            Host.Press("UiManager/Canvas/StartMenu/ExtraBlocksButton");
            Engine.Frames(300);

            Assert.Equal(10, Player.GetCollectiblesCount());
            // After its one use the button is faded out to alpha 0.
            Assert.Equal(0f, Host.Find("UiManager/Canvas/StartMenu/ExtraBlocksButton").GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void PowerUpsAppearOnThePlayersStageAndActWhenPickedUp()
        {
            Boot.Game();
            Host.Tap();
            WithoutRivals();
            Engine.Frames(10);
            var powerUp = Stage(0).GetComponentInChildren<PowerUp>();
            // The Model child is hidden once the power-up is picked up.
            var model = powerUp.transform.Find("Model");
            int bricks = Player.GetCollectiblesCount();

            Assert.True(Steer(() => powerUp.transform.position, () => !model.gameObject.activeSelf));

            // Which child of the model is active tells the kind of power-up. A magnet scales the
            // collector to 3, a speed power-up sets the speed coefficient to 1.2, and any other
            // kind adds at least five bricks.
            if (model.Find("Magnet").gameObject.activeSelf)
                Assert.Equal(3f, Player.transform.Find("Collector").localScale.x);
            else if (model.Find("Speed").gameObject.activeSelf)
                Assert.Equal(1.2f, Player.powerUpSpeedCoefficient);
            else
                Assert.True(Player.GetCollectiblesCount() >= bricks + 5);
            // The first stage is back to two power-ups within 330 frames of the pickup.
            Assert.True(Host.RunUntil(() => Stage(0).GetComponentsInChildren<PowerUp>().Length == 2, 330));
        }
    }
}
