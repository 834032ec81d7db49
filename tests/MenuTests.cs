/*
 * Drives the game's menu end to end through the host, which takes command strings such as "tap 0
 * Menu_Submit" or "wait 1" through Run, and then checks the resulting Unity, Rewired and save-file
 * state. Each test starts with Program.Start and usually ToMainMenu, and tests that check
 * persistence call Restart and read what was saved under DataPath. The name of every one-shot clip
 * is collected through the static AudioSource.OneShotPlayed event, so sound order can be asserted.
 * Small static helpers read the active screens, a binding button's label, a keyboard map and mixer
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// The menu jobs through the host: navigation, settings, controls, quit, music and sound, localized text.
    public class MenuTests : GameTest, IDisposable
    {
        /// <summary>
        /// Clip names in the order they were played. Tests clear it right before the step they
        /// check, because start-up and earlier taps have already added sounds.
        /// </summary>
        readonly List<string> Sounds = new List<string>();

        /// <summary>
        /// xUnit makes a new instance for each test, so each test subscribes its own handler and
        /// gets its own list.
        /// </summary>
        public MenuTests() => AudioSource.OneShotPlayed += Heard;

        void Heard(AudioSource source, AudioClip clip) => Sounds.Add(clip.name);

        /// <summary>
        /// The class lists IDisposable itself, so the interface call lands on this method rather
        /// than the base one. Leaving the static event first stops a finished test's handler from
        /// collecting later sounds.
        /// </summary>
        public new void Dispose()
        {
            AudioSource.OneShotPlayed -= Heard;
            base.Dispose();
        }

        /// <summary>
        /// The first wait gets past start-up so the start screen accepts Submit, and the last one
        /// lets the main menu's transition finish.
        /// </summary>
        void ToMainMenu() => Run("wait 5", "tap 0 Menu_Submit", "wait 1");

        /// <summary>
        /// Each tap is a separate Run call.
        /// </summary>
        void Tap(string action, int times = 1)
        {
            for (int i = 0; i < times; i++) Run("tap 0 " + action);
        }

        /// <summary>
        /// Without the includeInactive flag, FindObjectsOfType returns only active screens, so the
        /// result lists just the screens being shown.
        /// </summary>
        static string[] Active() => UnityEngine.Object.FindObjectsOfType<UIScreen>().Select(s => s.name).ToArray();

        /// <summary>
        /// Inactive bindings are searched too. Single throws unless exactly one button has the name
        /// "Button_&lt;controller&gt;_&lt;action&gt;", and the label's text is returned.
        /// </summary>
        static string Binding(string controller, string action) =>
            UnityEngine.Object.FindObjectsOfType<UIButtonActionBinding>(true).Single(b => b.name == "Button_" + controller + "_" + action).Text.text;

        /// <summary>
        /// Uses the player's first keyboard map in the "Game" category. The result is null when no
        /// element is mapped to the action.
        /// </summary>
        static string Mapped(int player, string action) => ReInput.players.GetPlayer(player).controllers.maps
            .GetAllMapsInCategory("Game", ControllerType.Keyboard).First().GetFirstElementMapWithAction(action)?.elementIdentifierName;

        [Fact]
        public void MenuNavigatesToEachScreenAndBackWithSlidesAndSounds()
        {
            Program.Start();
            ToMainMenu();
            Assert.Equal(new[] { "Screen_MainMenu" }, Active());
            Sounds.Clear();
            // The selection starts on the top item, and Up there plays "Invalid" instead of
            // wrapping.
            Tap("Menu_Up");
            Assert.Equal(new[] { "Invalid" }, Sounds);
            // One expected screen for each main-menu item from top to bottom. The first two items
            // both open world select.
            string[] screens = { "Screen_StoryWorldSelect", "Screen_StoryWorldSelect", "Screen_PartyMode", "Screen_Settings", "Screen_Quit" };
            for (int i = 0; i < screens.Length; i++)
            {
                Sounds.Clear();
                // On the first pass the top item is already selected, so no Move sound is played.
                if (i > 0) Tap("Menu_Down");
                Run("tap 0 Menu_Submit", "wait 0.27");
                var main = (RectTransform)UnityEngine.Object.FindObjectOfType<UIScreenMainMenu>(true).transform;
                // 0.27 s after Submit the main menu is sliding: its offset is neither at its rest
                // position nor at the far end.
                Assert.True(main.anchoredPosition.magnitude > 1f && main.anchoredPosition.magnitude < 1079f, "sliding out");
                Run("wait 1.5");
                Assert.Equal(new[] { screens[i] }, Active());
                // Only the first sounds are compared, because more can follow. Items after the
                // first also play Move.
                Assert.Equal(i > 0 ? new[] { "Move", "Submit" } : new[] { "Submit" }, Sounds.Take(i > 0 ? 2 : 1));
                // The first two items set the player count to 1 and 2.
                if (i < 2) Assert.Equal(i + 1, Player.PlayerCount);
                Run("tap 0 Menu_Cancel", "wait 1.5");
                Assert.Equal(new[] { "Screen_MainMenu" }, Active());
                Assert.Equal("Cancel", Sounds.Last());
            }
            // Cancel on the main menu itself goes back to the start screen.
            Run("tap 0 Menu_Cancel", "wait 1.5");
            Assert.Equal(new[] { "Screen_Start" }, Active());
        }

        void OpenSettings(bool graphics)
        {
            // Three Downs reach Settings, the fourth item. The next screen's first entry opens
            // graphics and the second opens controls.
            Tap("Menu_Down", 3);
            Run("tap 0 Menu_Submit", "wait 1");
            if (!graphics) Tap("Menu_Down");
            Run("tap 0 Menu_Submit", "wait 1");
        }

        static float Mixer(string name)
        {
            // Reads an exposed parameter of the mixer behind the music group on the AudioManager.
            Scenes.Get<AudioMixerGroup>(AudioManager.Instance, "AMG_Music").audioMixer.GetFloat(name, out float value);
            return value;
        }

        [Fact]
        public void SettingsRowsStepDownAndUpAreAppliedSavedAndReadBack()
        {
            Program.Start();
            ToMainMenu();
            OpenSettings(true);
            Sounds.Clear();
            for (int row = 0; row < 10; row++) // each row's "<" from the top
                Run("tap 0 Menu_Submit", row < 9 ? "tap 0 Menu_Down" : "wait 0");
            // Move sounds from the Downs are filtered out. The fourth row, V-sync, is already off,
            // so its "<" plays Invalid and stays Off.
            Assert.Equal(new[] { "Submit", "Submit", "Submit", "Invalid", "Submit", "Submit", "Submit", "Submit", "Submit", "Submit" },
                Sounds.Where(s => s != "Move"));
            string screen = Program.Screen();
            foreach (string shown in new[] { "Resolution  1280x720, 60 Hz", "Fullscreen  No", "Antialiasing  Off", "V-sync  Off", "Frame limit  120 fps",
                "Shadow quality  High", "Shadow resolution  High", "Ambient occlusion  Off", "Music volume  90%", "Sound volume  90%" })
                Assert.Contains(shown, screen);
            // "High" shadow quality corresponds to 2 cascades here, and "Very High" below to 4.
            Assert.Equal((1280, false, 0, 120, 2, ShadowResolution.High), (Screen.currentResolution.width, Screen.fullScreen,
                QualitySettings.antiAliasing, Application.targetFrameRate, QualitySettings.shadowCascades, QualitySettings.shadowResolution));
            // One step lowers each volume by 10 points, from 100% to 90%.
            Assert.Equal(AudioManager.Instance.VolumeToAttenuation(0.9f), Mixer("VolumeMusic"));
            Assert.Equal(AudioManager.Instance.VolumeToAttenuation(0.9f), Mixer("VolumeSound"));

            // Right moves the bottom row's selection from "<" to ">".
            Tap("Menu_Right");
            for (int row = 9; row >= 0; row--) // each row's ">" from the bottom: frame limit back to 144, then V-sync on
                Run("tap 0 Menu_Submit", row > 0 ? "tap 0 Menu_Up" : "wait 0");
            screen = Program.Screen();
            // The frame limit shows "V-sync" while the file keeps 144.
            foreach (string shown in new[] { "Resolution  1920x1080, 60 Hz", "Fullscreen  Yes", "Antialiasing  2x", "V-sync  On", "Frame limit  V-sync",
                "Shadow quality  Very High", "Shadow resolution  Very High", "Ambient occlusion  On", "Music volume  100%", "Sound volume  100%" })
                Assert.Contains(shown, screen);
            Assert.Equal((1920, 1, 4), (Screen.currentResolution.width, QualitySettings.vSyncCount, QualitySettings.shadowCascades));
            string file = File.ReadAllText(Path.Combine(DataPath, "SBM_Settings.set"));
            Assert.Contains("Settings.VSync: 1", file);
            Assert.Contains("Settings.FrameLimit: 144", file);

            // Clearing V-sync in the engine means a value of 1 after the restart can only come
            // from the saved file.
            QualitySettings.vSyncCount = 0;
            Restart();
            ToMainMenu();
            Assert.Equal(1, QualitySettings.vSyncCount);
            OpenSettings(true);
            Assert.Contains("V-sync  On", Program.Screen());
        }

        [Fact]
        public void SettingsFileKeepsBackupRestoresAndAppliesItAndRenamesAnInvalidFile()
        {
            Program.Start();
            Run("wait 4");
            string file = Path.Combine(DataPath, "SBM_Settings.set");
            // The first start writes no backup.
            Assert.False(File.Exists(file + ".bak"));
            SaveLoad.Settings_Antialiasing = 8;
            // Saving moves the previous file, which held antialiasing 2, to .bak and writes the
            // new value 8.
            SaveLoad.Save(SBMFileType.Settings);
            Assert.Contains("Settings.Antialiasing: 2", File.ReadAllText(file + ".bak"));
            Assert.Contains("Settings.Antialiasing: 8", File.ReadAllText(file));

            // With unparseable content, zeroing antialiasing first makes the later value 2 prove
            // the backup was applied.
            File.WriteAllText(file, "%%% not yaml");
            QualitySettings.antiAliasing = 0;
            Restart();
            Run("wait 4");
            // The unreadable file is renamed with an "_INVALID_" suffix instead of being deleted.
            Assert.Single(Directory.GetFiles(DataPath, "SBM_Settings.set_INVALID_*"));
            Assert.Equal(2, QualitySettings.antiAliasing); // restored from the .bak, and applied
            Assert.Contains("Settings.Antialiasing: 2", File.ReadAllText(file));

            File.Delete(file + ".bak");
            // With no backup left, an empty file is also set aside, so there are two renamed files
            // and defaults are written.
            File.WriteAllText(file, "");
            Restart();
            Run("wait 4");
            Assert.Equal(2, Directory.GetFiles(DataPath, "SBM_Settings.set_INVALID_*").Length);
            Assert.Contains("Settings.VolumeMusic: 100", File.ReadAllText(file)); // a new file with the defaults
        }

        [Fact]
        public void ControlsRemapCancelRestoreVibrationAndJoystickAreSavedAndLoaded()
        {
            Program.Start();
            ToMainMenu();
            OpenSettings(false);
            Assert.Contains("Player 1", Program.Screen());
            Run("tap 0 Menu_Submit", "wait 0.2", "key D", "wait 0.2"); // RollLeft takes D from RollRight
            Assert.Equal(("D", ""), (Binding("Keyboard", "RollLeft"), Binding("Keyboard", "RollRight")));
            Sounds.Clear();
            // Escape cancels the remap and keeps D, so the sounds are just Submit then Cancel.
            Run("tap 0 Menu_Submit", "wait 0.2", "key Escape", "wait 0.2");
            Assert.Equal("D", Binding("Keyboard", "RollLeft"));
            Assert.Equal(new[] { "Submit", "Cancel" }, Sounds);

            Tap("Menu_Up", 3); // wraps from the player row to the bottom: Restore defaults
            Run("tap 0 Menu_Submit");
            // Restore defaults puts back A and D.
            Assert.Equal(("A", "D"), (Binding("Keyboard", "RollLeft"), Binding("Keyboard", "RollRight")));
            Run("tap 0 Menu_Down", "tap 0 Menu_Submit"); // vibration of player 1
            Assert.Contains("[Vibration: OFF]", Program.Screen());
            Assert.False(ControllerVibration.VibrationSetting[0]);
            // Remaps after the restore, so J confirms the new binding reached the Rewired map.
            Run("tap 0 Menu_Down", "tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 0.2", "key J", "wait 0.2");
            Assert.Equal("J", Mapped(0, "RollLeft"));

            ReInput.AddJoystick("Pad"); // plugged in: goes to player 1; assigned to player 2 below
            // On the player row, Right switches the page to Player 2.
            Run("tap 0 Menu_Up", "tap 0 Menu_Right", "tap 0 Menu_Submit");
            Assert.Contains("Player 2", Program.Screen());
            // Goes up to the joystick row and waits before the joystick press assigns the pad to
            // the player shown.
            Run("tap 0 Menu_Left", "tap 0 Menu_Up", "tap 0 Menu_Up", "tap 0 Menu_Up", "tap 0 Menu_Submit", "wait 0.6", "jtap 0 0");
            Assert.Contains("Assigned joystick: / Pad", Program.Screen());
            // The pad leaves player 1 for player 2.
            Assert.Equal((0, 1), (ReInput.players.GetPlayer(0).controllers.joystickCount, ReInput.players.GetPlayer(1).controllers.joystickCount));

            // After the restart, the keymap, the vibration flag and the pad's assignment all come
            // back from saved settings, and a pad added again goes to player 2.
            Restart();
            Run("wait 4");
            Assert.Equal("J", Mapped(0, "RollLeft"));
            Assert.False(SaveLoad.Settings_ControllerVibration_P1);
            ReInput.AddJoystick("Pad");
            Assert.Equal(1, ReInput.players.GetPlayer(1).controllers.joystickCount);
        }

        [Fact]
        public void UnpluggingTheJoystickMovesTheSelectionFromItsBindingsToTheKeyboard()
        {
            Program.Start();
            ToMainMenu();
            OpenSettings(false);
            // Attaches a pad, then moves the selection onto that pad's bindings.
            Run("joystick Pad", "tap 0 Menu_Down", "tap 0 Menu_Right", "tap 0 Menu_Down");
            Assert.Contains(">Jump=[A]", Program.Screen()); // the joystick's Jump binding
            // After the unplug, the selection falls to the keyboard's first binding.
            Run("unplug 0");
            Assert.Equal(0, ReInput.players.GetPlayer(0).controllers.joystickCount);
            Assert.Contains("Keyboard: >RollLeft=[A]", Program.Screen());
            Assert.Contains("Assigned joystick: / None", Program.Screen());
        }

        [Fact]
        public void MenuCloudsOrbitTheWormholeTurnsAndTheEggsShowOnlyAtEaster()
        {
            Program.Start();
            Run("wait 4");
            var clouds = UnityEngine.Object.FindObjectsOfType<OrbitAroundObject>();
            Assert.Equal(50, clouds.Length);
            Vector3 cloud = clouds[0].transform.position;
            var wormhole = UnityEngine.Object.FindObjectOfType<MenuWormhole>();
            Quaternion turn = Scenes.Get<Transform>(wormhole, "Armature").rotation;
            Run("wait 1");
            Assert.NotEqual(cloud, clouds[0].transform.position);
            // The cloud's distance from the vertical axis in the x-z plane stays equal to three
            // decimals, so it moves on a circle around that axis.
            Assert.Equal(new Vector2(cloud.x, cloud.z).magnitude, new Vector2(clouds[0].transform.position.x, clouds[0].transform.position.z).magnitude, 3);
            Assert.NotEqual(turn, Scenes.Get<Transform>(wormhole, "Armature").rotation);
            Assert.True(wormhole.GetComponent<AudioSource>().isPlaying);
            Assert.Equal("SE_WormholeAmbient", wormhole.GetComponent<AudioSource>().clip.name);
            var eggs = UnityEngine.Object.FindObjectsOfType<EasterEgg>(true);
            Assert.Equal(3, eggs.Length);
            // Passes on any date: each egg is active exactly when the Easter check is true.
            Assert.All(eggs, egg => Assert.Equal(Easter.IsEasterPeriod, egg.gameObject.activeSelf));
        }

        [Fact]
        public void QuitNoReturnsYesFadesOutAndEndsAfterThreeSeconds()
        {
            Program.Start();
            ToMainMenu();
            // Four Downs select Quit, the fifth item.
            Tap("Menu_Down", 4);
            // The dialog opens on No, and submitting it returns to the main menu.
            Run("tap 0 Menu_Submit", "wait 1", "tap 0 Menu_Submit", "wait 1");
            Assert.Equal(new[] { "Screen_MainMenu" }, Active());
            // Reopens the dialog and moves to Yes.
            Run("tap 0 Menu_Submit", "wait 1", "tap 0 Menu_Right");
            Sounds.Clear();
            // 2.8 s is just short of the three seconds before the end.
            Run("tap 0 Menu_Submit", "wait 2.8");
            Assert.Equal(new[] { "Submit", "SBM_Scream" }, Sounds);
            Assert.Contains("[fade]", Program.Screen());
            Assert.Equal(0f, AudioManager.Instance.GetComponent<AudioSource>().volume);
            Assert.False(Application.QuitRequested);
            // Half a second more passes the three-second mark. Execute returns false for this
            // step, and the quit request is now set.
            Assert.False(Program.Execute("wait 0.5"));
            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void MusicPlaysMenuThemeVolumesGoToMixerAndClipsUseThePool()
        {
            Program.Start();
            Run("wait 4");
            var music = AudioManager.Instance.GetComponent<AudioSource>();
            // The intro is played as a one-shot while the main theme waits on the music source.
            Assert.Contains("Theme0_Intro", Sounds);
            Assert.Equal(("Theme0_Main", true, true), (music.clip.name, music.loop, music.isPlaying));
            Assert.Equal(0f, music.time); // the loop waits for the intro
            Run("wait 7");
            // Seven seconds later the intro is over and the looped theme is between 0.01 and 2 s
            // in.
            Assert.InRange(music.time, 0.01f, 2f);

            AudioManager.Instance.ApplySettings_Volume_Music(25);
            // A music volume of 25 gives -40 in the mixer.
            Assert.Equal(-40f, Mixer("VolumeMusic"), 3);

            var clip = new AudioClip("Splash", 1f);
            // 31 one-second clips at x = 0 to 30.
            for (int i = 0; i < 31; i++) AudioManager.Instance.PlayClipAtPosition(clip, new Vector3(i, 0f, 0f), 1f);
            var pool = AudioManager.Instance.transform.Find("OneShotAudioPool").GetComponentsInChildren<AudioSource>();
            Assert.Equal(30, pool.Length);
            // The pool holds 30 sources, at x = 0 to 29, so the 31st clip gets none.
            Assert.Equal(Enumerable.Range(0, 30).Select(i => (float)i), pool.Select(a => a.transform.position.x));
            Run("wait 1.1");
            // After 1.1 s every one-second clip has ended, and no sources are left under the pool.
            Assert.Empty(AudioManager.Instance.transform.Find("OneShotAudioPool").GetComponentsInChildren<AudioSource>());
        }

        [Fact]
        public void LocalizedTextsGetTheStringAndFontOfTheLanguage()
        {
            Program.Start();
            ToMainMenu();
            // Single fails unless exactly one localizable text sits under "Button_Settings".
            Text settings = UnityEngine.Object.FindObjectsOfType<LocalizableText>().Select(l => l.GetComponent<Text>()).Single(t => t.transform.parent.name == "Button_Settings");
            Assert.Equal(("Settings", 30), (settings.text, settings.fontSize));
            // Assert.Same requires the exact font object stored for English, not just an equal
            // one.
            Assert.Same(LocalizationManager.LanguageFonts[Language.English], settings.font);
            Assert.Contains("[Quit]", Program.Screen());
        }

        [Fact]
        public void ButtonSoundsPlayOnceForOneSubmit()
        {
            Program.Start();
            Run("wait 4");
            var go = new GameObject("Button", typeof(RectTransform));
            var button = go.AddComponent<Button>();
            // Adding UIButtonSounds gives the object the EventTrigger that is fetched below.
            go.AddComponent<UIButtonSounds>();
            // Waits a frame so the new components finish setting up.
            Run("wait 0.1");
            Sounds.Clear();
            var submit = new BaseEventData(EventSystem.current);
            button.OnSubmit(submit); // the event system sends Submit to each handler of the object
            go.GetComponent<EventTrigger>().OnSubmit(submit);
            // Both handlers received the same Submit, yet only one sound was played.
            Assert.Equal(new[] { "Submit" }, Sounds);
        }
    }
}
