/*
 * Gives each test a fresh game and runs one start-up test. GameTest points SBM_DATA_PATH at a new
 * temporary folder, resets the engine, Rewired input and SaveLoad's static flags, seeds Unity's
 * random generator with 0 and sets one player. Dispose resets the engine again and deletes the
 * folder. Tests steer the game only through Program.Execute command lines, and they share static
 * state, so the assembly attribute makes xUnit run them one after another.
 */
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
        /// <summary>
        /// Each test class instance gets a new GUID folder name, so files written in one test never
        /// reach the next. The folder is only a path until the game writes to it.
        /// </summary>
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "sbm-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            // This is set first, before anything in this constructor or in the test starts the
            // program.
            Environment.SetEnvironmentVariable("SBM_DATA_PATH", DataPath);
            ResetProgram();
            UnityEngine.Random.InitState(0);
            Player.PlayerCount = 1;
        }

        /// The engine, the input and SaveLoad's loaded flags as before the program starts.
        protected static void ResetProgram()
        {
            Engine.Reset();
            Rewired.ReInput.Reset();
            // These are non-public statics found by name. If either field is renamed in SaveLoad,
            // GetField returns null and SetValue throws when the test runs, not when it compiles.
            foreach (string f in new[] { "SaveDataLoaded", "SettingsLoaded" })
                typeof(SaveLoad).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        /// A new start of the program on the same data folder.
        protected void Restart()
        {
            ResetProgram();
            Program.Start();
        }

        protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        protected void Run(params string[] lines)
        {
            foreach (string line in lines) Program.Execute(line);
        }

        public void Dispose()
        {
            Engine.Reset();
            // The folder exists only if the game wrote to it, so the recursive delete is guarded.
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }

    public class StartTests : GameTest
    {
        [Fact]
        public void LogoFadesThenMenuComesUpOnceWithTitleScreenFilesAndTheme()
        {
            Program.Start();
            Assert.Equal("Logo", Scene);
            var logo = UnityEngine.Object.FindObjectOfType<UnityEngine.UI.Image>();
            // The timing checked here: at 1.5 s the logo is fully opaque, by 2.8 s its alpha has
            // fallen into 0.01 to 0.5, and by 4.0 s the menu scene is active.
            Run("wait 1.5");
            Assert.Equal(1f, logo.color.a, 3);
            Run("wait 1.3");
            Assert.InRange(logo.color.a, 0.01f, 0.5f);
            Run("wait 1.2");
            Assert.Equal("Menu", Scene);
            Assert.True(File.Exists(Path.Combine(DataPath, "SBM_Settings.set")));
            Assert.True(File.Exists(Path.Combine(DataPath, "SBM_SaveData.sav")));
            Assert.Contains("[screen] Screen_Start", Program.Screen());
            Assert.Contains("Early Access V", Program.Screen());
            Assert.Equal("Theme0_Main", AudioManager.Instance.GetComponent<AudioSource>().clip.name);

            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu"); // the menu again: the managers stay, once each
            Run("wait 1");
            foreach (Type t in new[] { typeof(UIManager), typeof(AudioManager), typeof(NetworkManager), typeof(SBM_InputManager) })
            {
                var found = UnityEngine.Object.FindObjectsOfType(t);
                Assert.Single(found);
                Assert.Equal("DontDestroyOnLoad", ((Component)found[0]).gameObject.scene.name);
            }
        }
    }
}
