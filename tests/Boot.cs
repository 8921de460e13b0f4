using System;
using System.IO;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Boots the game through the example's own setup, in a fresh data folder.</summary>
    public static class Boot
    {
        public static string NewDataFolder() =>
            Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        /// <summary>Sets up the engine on that folder and boots to the game scene's first Init.</summary>
        public static string Game(string dataFolder = null)
        {
            dataFolder ??= NewDataFolder();
            Host.Setup(dataFolder);
            Host.Boot();
            return dataFolder;
        }
    }
}
