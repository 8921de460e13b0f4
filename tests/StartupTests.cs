/*
 * Checks that boot completes loading and reaches one Init in GameScene, and that the runtime queue
 * still runs new actions after a core End event. It also checks that GameSave reads back its
 * version and values in the order they were written. Finally, it checks that an emptied save falls
 * back to its backup. Holds polls the raw file until a write has landed, so each write is complete
 * before the next one or the truncation.
 */
using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartupTests
    {
        [Fact]
        public void BootRunsTheLoadingQueueAndReachesInit()
        {
            Boot.Game();

            Assert.True(ResourceManager.instance.IsLoadingDone());
            Assert.Equal(1, Host.InitCount);
            Assert.Equal("GameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            // An action queued at run time still runs after a scene's end dropped the queue mid-wait.
            ResourceManager.instance.AddToRuntimeQueue(() => { });
            Engine.Frames(1);
            EventManager.instance.Call<Events.Core.End>(null);
            Engine.Frames(5);
            bool ran = false;
            ResourceManager.instance.AddToRuntimeQueue(() => ran = true);
            Engine.Frames(10);
            Assert.True(ran);
        }

        [Fact]
        public void AGameSaveReadsBackWhatWasWritten()
        {
            Boot.Game();
            // Writes version 3 with an int, a string and a bool; reads must follow that order.
            var save = new GameSave(GameSave.Type.WRITE, 3);
            save.WriteInt(42);
            save.WriteString("bridge");
            save.WriteBool(true);
            save.Save("test-save.bin", true);

            var read = new GameSave(GameSave.Type.READ);
            read.Load("test-save.bin");

            Assert.Equal(3, read.GetVersion());
            Assert.Equal(42, read.ReadInt());
            Assert.Equal("bridge", read.ReadString());
            Assert.True(read.ReadBool());
        }

        [Fact]
        public void AnEmptySaveFallsBackToItsBackup()
        {
            var data = Boot.Game();
            var path = Path.Combine(data, "Saves", "backed-up.bin");
            // Writes 1, then 2, waiting each time until the file on disk holds the value, so the
            // second save leaves the first as its backup.
            for (int value = 1; value <= 2; value++)
            {
                var save = new GameSave(GameSave.Type.WRITE, 0);
                save.WriteInt(value);
                save.Save("backed-up.bin");
                Assert.True(Host.RunUntil(() => Holds(path, value), 600));
            }
            // Emptying the main file makes Load read the backup, which still holds 1.
            File.WriteAllBytes(path, new byte[0]);

            var read = new GameSave(GameSave.Type.READ);
            read.Load("backed-up.bin");

            Assert.Equal(1, read.ReadInt());
        }

        static bool Holds(string path, int value)
        {
            // Pauses 1 ms per poll. A file that is missing or locked mid-write throws an
            // IOException and counts as not yet written.
            System.Threading.Thread.Sleep(1);
            try
            {
                var bytes = File.ReadAllBytes(path);
                // The file must be exactly 8 bytes, with the int at offset 4 equal to the expected
                // value.
                return bytes.Length == 8 && BitConverter.ToInt32(bytes, 4) == value;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
