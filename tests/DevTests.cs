using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// The dev console's commands, and the editor-only tools under the host's --editor.
    public class DevTests : GameTest, IDisposable
    {
        /// Runs host commands and returns what they printed.
        static string Log(params string[] lines)
        {
            // Console.Out is process-wide, so the finally puts it back even when a command throws;
            // otherwise later output would go into this dead writer.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { foreach (string line in lines) Program.Execute(line); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// Started as `--editor --scene Level_1`.
        static void EditorLevel()
        {
            // These statics must be set before Start so the host takes the editor path; Dispose
            // puts them back for later tests.
            Application.isEditor = true;
            Application.platform = RuntimePlatform.WindowsEditor;
            Program.Start("Level_1");
            Program.Execute("wait 1");
        }

        /// <summary>
        /// xUnit disposes through IDisposable, so this runs first. It resets the statics the tests
        /// here change, then the inherited Dispose shuts the game down.
        /// </summary>
        void IDisposable.Dispose()
        {
            Application.isEditor = false;
            Application.platform = RuntimePlatform.WindowsPlayer;
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Dispose();
        }

        [Fact]
        public void DevConsoleRunsCommandsByNameAndReportsWrongOnes()
        {
            Program.Start();
            Run("wait 5");
            // The three bad commands must only report and must not stop the rest. The trailing
            // wait lets the destroy take effect, since Unity destroys at the end of a frame.
            string log = Log("setTimeScale 0.5", "setGravity 0 -20 0", "destroy MenuCamera", "destroy Nothing", "setTimeScale fast", "jump high", "wait 0.1");
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal(new Vector3(0f, -20f, 0f), Physics.gravity);
            Assert.Null(GameObject.Find("MenuCamera"));
            Assert.Contains("Time.timeScale set to 0.5", log);
            Assert.Contains("Physics.gravity set to (0.00, -20.00, 0.00)", log);
            Assert.Contains("Destroyed MenuCamera", log);
            Assert.Contains("Nothing does not exist. Cannot destroy.", log);
            Assert.Contains("Invalid arguments for command setTimeScale", log);
            Assert.Contains("Unknown command jump", log);

            Run("loadLevel 3", "wait 3");
            Assert.Equal("Level_3", Scene);
            Assert.Contains("[screen] Screen_StoryMode", Program.Screen());
        }

        [Fact]
        public void EditorStartInALevelBringsUpTheManagersLoadsTheSaveAndPlays()
        {
            EditorLevel();
            Assert.Equal("Level_1", Scene);
            foreach (Type t in new[] { typeof(UIManager), typeof(AudioManager), typeof(NetworkManager), typeof(SBM_InputManager) })
                Assert.Single(UnityEngine.Object.FindObjectsOfType(t));
            Assert.True(SaveLoad.Loaded);
            Assert.Equal(new Vector3(0f, 0.73f, 0f), Player.GetByIndex(1).transform.position);
            Assert.Contains("[screen] Screen_StoryMode", Program.Screen());

            // The carrot is placed first and the player a second later on the same spot, so the
            // carrot is collected. Both badges must be unlocked by the end of the six seconds.
            Run("tap 0 Jump", "put Carrot 12 1 0", "wait 1", "put Player 1 12 1 0", "wait 6");
            Assert.True(SaveLoad.BadgeIsUnlocked(1, BadgeType.Completion));
            Assert.True(SaveLoad.BadgeIsUnlocked(1, BadgeType.Carrot));
        }

        [Fact]
        public void EditorKeysKillTakeScreenshotsAndMoveTheCameras()
        {
            EditorLevel();
            Run("key Alpha5");
            Assert.False(Player.GetByIndex(1).Alive);

            Transform camera = Camera.main.transform;
            Vector3 start = camera.position;
            // Alpha7 sets timeScale to 0 and hides the UI, yet the camera still moves below, so
            // the free camera does not run on scaled time.
            Run("key Alpha7");
            Assert.Equal(0f, Time.timeScale);
            Assert.False(UIManager.Instance.gameObject.activeSelf);
            // Held for 0.5 s at one unit a second gives 0.5; the 0.03 of slack covers about a
            // frame more before the key-up registers.
            Run("key Keypad8 down", "wait 0.5", "key Keypad8 up");
            Assert.InRange(camera.position.z - start.z, 0.5f, 0.53f); // 1 unit a second, forward

            string cwd = Environment.CurrentDirectory;
            try
            {
                // The screenshot goes to a folder relative to the current directory, so the key is
                // pressed from DataPath and the directory restored afterwards.
                Environment.CurrentDirectory = DataPath;
                Run("key KeypadMultiply");
            }
            finally { Environment.CurrentDirectory = cwd; }
            byte[] png = File.ReadAllBytes(Directory.GetFiles(Path.Combine(DataPath, "SBM_Screenshots")).Single());
            // The first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
            // Bytes 16 to 19 are the big-endian width in the IHDR chunk, so the shot is four times
            // the screen width.
            Assert.Equal(Screen.width * 4, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);

            Run("key Alpha7");
            Assert.Equal(1f, Time.timeScale);
            Assert.True(UIManager.Instance.gameObject.activeSelf);

            // The editor scenes' camera moves with the keypad (ManualCameraControl).
            UnityEngine.SceneManagement.SceneManager.LoadScene("LevelGenerator");
            // One second at one unit a second from x 0 gives 1; 0.04 of slack.
            Run("wait 0.1", "key Keypad6 down", "wait 1", "key Keypad6 up");
            Assert.InRange(Camera.main.transform.position.x, 1f, 1.04f);
        }
    }
}
