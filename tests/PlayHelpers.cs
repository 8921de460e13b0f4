using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Plays a level as a player does: a finger held down and dragged toward where the runner should go.</summary>
    public static class PlayHelpers
    {
        public static PlayerCharacter Player => LevelGenerator.instance.Player;

        public static LevelStage Stage(int index) => LevelGenerator.instance.LevelStages[index];

        public static bool IsShowing(string menu) => Host.Status().Split('|')[0].Contains(menu);

        /// <summary>The events of type T, raised with their data from now on.</summary>
        public static List<T> Record<T>() where T : IGameEvent
        {
            var raised = new List<T>();
            EventManager.instance.AddListener<T>(raised, data => raised.Add(data));
            return raised;
        }

        /// <summary>How many events of type T have been raised from now on, with or without data.</summary>
        public static Func<int> Count<T>() where T : IGameEvent
        {
            int count = 0;
            EventManager.instance.AddListener<T>(new object(), () => count++);
            return () => count;
        }

        /// <summary>Runs frames until the save file reads back as check wants (saves are written in the background).</summary>
        public static bool Saved(string file, Func<GameSave, bool> check) => Host.RunUntil(() =>
        {
            System.Threading.Thread.Sleep(1);
            try
            {
                var save = new GameSave(GameSave.Type.READ);
                save.Load(file);
                return check(save);
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }, 600);

        /// <summary>Loads common level n as the debug console's "level" command does, and waits for its Init.</summary>
        public static void LoadLevel(int n) => Reload(() => DebugConsole.Execute("level " + n));

        /// <summary>Does what reloads the game scene, and waits for the new Init, with the level built around the player.</summary>
        public static void Reload(Action action)
        {
            int inits = Host.InitCount;
            action();
            Assert.True(Host.RunUntil(() => Host.InitCount > inits && LevelGenerator.instance != null && LevelGenerator.instance.Player != null, 2000));
            Engine.Frames(60);
        }

        /// <summary>Takes the rivals out of the race, so that a test of the player's own moves does not hang on how they fare.</summary>
        public static void WithoutRivals()
        {
            foreach (var rival in LevelGenerator.instance.NonPlayers) rival.gameObject.SetActive(false);
        }

        public static float FlatDistance(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;

        /// <summary>
        /// Drags from the joystick's centre toward target() each frame until done() or maxFrames, then
        /// lifts the finger; true when done.
        /// </summary>
        public static bool Steer(Func<Vector3> target, Func<bool> done, int maxFrames = 600)
        {
            var finger = new Vector2(Screen.width / 2f, Screen.height / 2f);
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = finger, phase = TouchPhase.Began });
            Engine.Frame();
            bool reached = false;
            for (int i = 0; i < maxFrames && !(reached = done()); i++)
            {
                var to = target() - Player.transform.position;
                var next = DJoystick.StartPosition + new Vector2(to.x, to.z).normalized * 100f;
                UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = next, deltaPosition = next - finger, deltaTime = Time.FrameStep, phase = TouchPhase.Moved });
                finger = next;
                Engine.Frame();
            }
            UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = finger, phase = TouchPhase.Ended });
            Engine.Frame();
            return reached;
        }

        public static bool WalkTo(Vector3 point, int maxFrames = 600) =>
            Steer(() => point, () => FlatDistance(Player.transform.position, point) < 0.3f, maxFrames);

        /// <summary>The nearest brick that the runner can take on its stage, of its colour.</summary>
        public static Collectible NextOwnBrick() => Stage(Player.currentStage).GetColoredCollectibles(Player.color)
            .Where(c => c.CanBeCollected(Player.color) && c.gameObject.activeInHierarchy)
            .OrderBy(c => FlatDistance(c.transform.position, Player.transform.position)).FirstOrDefault();

        /// <summary>Walks over the nearest bricks of the runner's colour on its stage until it carries count of them.</summary>
        public static bool CollectOwnBricks(int count) =>
            Steer(() => NextOwnBrick()?.transform.position ?? Player.transform.position, () => Player.GetCollectiblesCount() >= count, 1200);

        /// <summary>Walks to the bridge's foot, then along it until its door has changed the stage.</summary>
        public static bool CrossBridge(CraftableBridge bridge)
        {
            int stage = Player.currentStage;
            return WalkTo(bridge.transform.position - Vector3.forward) && Steer(() => bridge.endPosition + Vector3.forward, () => Player.currentStage > stage);
        }

        /// <summary>Gathers ten bricks and crosses the current stage's first bridge.</summary>
        public static bool CrossStage() => CollectOwnBricks(10) && CrossBridge(Stage(Player.currentStage).Bridges[0]);
    }
}
