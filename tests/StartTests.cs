using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// A fresh engine, input and data folder for each test; runs the host's commands.
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "sbm-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("SBM_DATA_PATH", DataPath);
            Engine.Reset();
            Rewired.ReInput.Reset();
            foreach (string f in new[] { "SaveDataLoaded", "SettingsLoaded" })
                typeof(SaveLoad).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        protected void Run(params string[] lines)
        {
            foreach (string line in lines) Program.Execute(line);
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }

    public class StartTests : GameTest
    {
        [Fact]
        public void LogoFadesThenMenuComesUpOnceWithTitleScreen()
        {
            Program.Start();
            Assert.Equal("Logo", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Run("wait 4");
            Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<UIManager>());
            Assert.True(File.Exists(Path.Combine(DataPath, "SBM_Settings.set")));
            Assert.Contains("Early Access V", Program.Screen());
        }
    }
}
