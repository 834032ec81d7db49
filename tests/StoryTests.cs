/*
 * Drives story mode end to end through Program command lines. It covers world select, level
 * loading, the play timer, death and restart, completion with badges and records, pausing, the
 * replay ghost and save-file backup recovery. The helpers build on one another: Menu starts the
 * program and writes chosen badges to the save file, WorldSelect goes on to the world select
 * screen, and Level loads a story level directly. Each test records the names of one-shot sounds.
 * The constructor also empties SaveLoad's static save dictionary so badges from earlier tests do
 * not carry over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StoryTests : GameTest, IDisposable
    {
        readonly List<string> sounds = new List<string>();
        /// <summary>
        /// The handler is kept in a field so Dispose removes this same delegate from the static
        /// event. A new lambda there would not match, and the handler would stay subscribed. A null
        /// clip adds a null name.
        /// </summary>
        readonly Action<AudioSource, AudioClip> onSound;

        public StoryTests()
        {
            onSound = (source, clip) => sounds.Add(clip?.name);
            AudioSource.OneShotPlayed += onSound;
            // This runs after the GameTest constructor has reset the program, so the next
            // Program.Start begins with an empty dictionary.
            ClearSaveData();
        }

        /// A fresh save file: the badges of earlier tests (or runs) must not stay in SaveLoad's dictionary.
        static void ClearSaveData() =>
            ((Dictionary<string, string>)typeof(SaveLoad).GetField("SaveData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();

        /// <summary>
        /// xUnit disposes through IDisposable, so this explicit implementation runs instead of the
        /// base one. It unhooks the sound handler and sets the static player count back to 1, then
        /// calls the base cleanup.
        /// </summary>
        void IDisposable.Dispose()
        {
            AudioSource.OneShotPlayed -= onSound;
            Player.PlayerCount = 1;
            Dispose();
        }

        /// <summary>
        /// The member is named by a string, so renaming a field in a game class only shows up when
        /// the test runs.
        /// </summary>
        static T Get<T>(object o, string field) => Scenes.Get<T>(o, field);
        static GameManagerStory Game => GameManagerStory.Instance;
        static UIScreenStoryMode Hud => UIScreenStoryMode.Instance;
        static UIScreenStoryWorldSelect Select => UIScreenStoryWorldSelect.Instance;

        /// The menu scene, with the given badges unlocked in the save file (level, badge).
        void Menu(params (int level, BadgeType badge)[] badges)
        {
            Program.Start();
            Run("wait 3.5"); // the logo, then the menu
            // The badges are set after start-up, and then Save writes them into the data folder's
            // save file.
            foreach (var (level, badge) in badges) SaveLoad.SetBadgeUnlocked_CampaignLevel(level, badge);
            SaveLoad.Save(SBMFileType.SaveData);
        }

        /// Title → main menu → Story (or Co-op Story) → the world select screen.
        void WorldSelect(params (int, BadgeType)[] badges)
        {
            Menu(badges);
            Run("wait 1.5", "tap 0 Menu_Submit", "wait 1", "tap 0 Menu_Submit", "wait 1.5");
            Assert.Equal(WorldLevelSelectState.SelectingWorld, Select.currentState);
        }

        /// Story level N loaded from the menu, as Submit on its button does.
        void Level(int n, int players = 1, params (int, BadgeType)[] badges)
        {
            Menu(badges);
            // This is set before the scene change, so the level scene starts with this many
            // players.
            Player.PlayerCount = players;
            UIManager.Instance.FadeOutToScene("Level_" + n, playTransitionImmediately: true);
            Run("wait 1");
            Assert.Equal("Level_" + n, Scene);
        }

        [Fact]
        public void WorldSelectBrowsesWorldsRefusesLockedOnesAndOpensTheLevelGrid()
        {
            WorldSelect();
            Text lockText = Get<Text>(Select, "UIText_WorldLockBadgeCount");
            Text[] titles = Get<Text[]>(Select, "WorldTitleTexts");
            // World indices start at 1, so one Right selects world 2. World 2's title is the
            // second of the five title texts, and the top bar takes its colour, compared by the
            // length of the RGBA difference.
            Run("tap 0 Menu_Right", "wait 1");
            Assert.Equal(2, Select.SelectedWorldIndex);
            Assert.Equal(new[] { false, true, false, false, false }, titles.Select(t => t.gameObject.activeSelf));
            Assert.True(((Vector4)(UIManager.Instance.GetWorldColor(2) - Get<RawImage>(Get<UIBars>(Select, "UI_Bars"), "UIBar_Top").color)).magnitude < 0.01f);
            Assert.True(Get<UIRectLerper>(Select, "UIImage_WorldLock").IsShown());
            Assert.Equal("15", lockText.text);
            sounds.Clear();
            Run("tap 0 Menu_Submit", "wait 1");
            Assert.Contains("Invalid", sounds);
            Assert.Equal(WorldLevelSelectState.SelectingWorld, Select.currentState);

            // Three Rights go from world 2 to world 5, which shows Coming soon!. Four Lefts then
            // return to world 1, whose lock image is inactive.
            Run("tap 0 Menu_Right", "wait 1", "tap 0 Menu_Right", "wait 1", "tap 0 Menu_Right", "wait 1");
            Assert.Equal(5, Select.SelectedWorldIndex);
            Assert.Equal("Coming soon!", lockText.text);
            Run("tap 0 Menu_Left", "wait 1", "tap 0 Menu_Left", "wait 1", "tap 0 Menu_Left", "wait 1", "tap 0 Menu_Left", "wait 1");
            Assert.False(Get<UIRectLerper>(Select, "UIImage_WorldLock").gameObject.activeSelf);

            Run("tap 0 Menu_Submit", "wait 1");
            Assert.Equal(WorldLevelSelectState.SelectingLevel, Select.currentState);
            var buttons = Get<UILevelButton[]>(Select, "levelButtons");
            // World 1 holds levels 1 to 10. With no badges, only level 1 is open and level 2 has a
            // padlock.
            Assert.Equal(Enumerable.Range(1, 10), buttons.Select(b => b.LevelIndex));
            Assert.Equal(new[] { false, true }, buttons.Take(2).Select(b => b.Panel_Padlock.gameObject.activeSelf));
            Run("tap 0 Menu_Right");
            Assert.Same(buttons[1], Get<UILevelButton>(Select, "selectedLevelButton"));
            sounds.Clear();
            // Submit on padlocked level 2 plays Invalid and starts no transition. The two Cancels
            // then step back to world select and then to the main menu.
            Run("tap 0 Menu_Submit", "wait 2");
            Assert.Contains("Invalid", sounds);
            Assert.False(Select.IsTransitioningOutToStoryLevel);
            Run("tap 0 Menu_Cancel", "wait 1");
            Assert.Equal(WorldLevelSelectState.SelectingWorld, Select.currentState);
            Run("tap 0 Menu_Cancel", "wait 1");
            Assert.StartsWith("[screen] Screen_MainMenu", Program.Screen());
        }

        [Fact]
        public void SubmitOnAnOpenLevelSucksTheBunnyIntoTheWormholeAndLoadsIt()
        {
            // The Completion badge on level 1 opens level 2. Submit opens world 1's grid, Right
            // selects level 2, and Submit starts the wormhole transition. Within six seconds
            // Level_2 is loaded and saved to file as the last played story level.
            WorldSelect((1, BadgeType.Completion));
            Run("tap 0 Menu_Submit", "wait 1", "tap 0 Menu_Right", "tap 0 Menu_Submit", "wait 0.5");
            Assert.True(Select.IsTransitioningOutToStoryLevel);
            Assert.True(Wormhole.Instance.gameObject.activeSelf);
            Run("wait 6");
            Assert.Equal("Level_2", Scene);
            Assert.Equal(2, SaveLoad.LastPlayedStoryLevel);
            Assert.Contains("PlayerData.LastPlayedLevelCampaign: 2", File.ReadAllText(Path.Combine(DataPath, "SBM_SaveData.sav")));
        }

        [Fact]
        public void TimerStartsAtFirstInputRestartAndDeathResetTheWorldAndTheCarrotShowsItsIcon()
        {
            Level(1);
            Player p = Player.GetByIndex(1);
            Run("wait 1");
            // The timer stays at zero until the first input, and one second after Jump it reads
            // about one second.
            Assert.Equal(0f, Game.PlayTime);
            Run("tap 0 Jump", "wait 1");
            Assert.InRange(Game.PlayTime, 0.9f, 1.1f);

            // Restart counts a world reset, zeroes the timer and moves the player back to (0,
            // 0.73, 0) from wherever he was.
            Run("put Player 1 5 5 0", "tap 0 Restart");
            Assert.Equal(1, Game.WorldResetCount);
            Assert.Equal(0f, Game.PlayTime);
            Assert.Equal(new Vector3(0f, 0.73f, 0f), p.transform.position);

            // Dropping him to y -30 kills him and stops the timer. About two seconds later the
            // world resets by itself, which raises the reset count to 2.
            Run("tap 0 Jump", "wait 0.5", "put Player 1 0 -30 0", "wait 0.1");
            Assert.True(p.Dead);
            float stopped = Game.PlayTime;
            Run("wait 1.5");
            Assert.Equal(stopped, Game.PlayTime);
            Assert.True(p.Dead);
            Run("wait 0.5");
            Assert.True(p.Alive);
            Assert.Equal(2, Game.WorldResetCount);

            Run("put Carrot 12 1 0", "wait 1");
            Assert.True(Game.CarrotCaptured);
            Assert.True(Get<UIRectLerper>(Hud, "Image_Carrot").IsShown());
        }

        [Fact]
        public void TwoPlayersInTheWormholeCompleteTheLevelWithBadgesAndRecordThenRestartNextAndMenuWork()
        {
            Level(1, 2);
            // Jump starts the timer. Then the carrot and both players are put at (12, 1), and six
            // seconds lets the completion sequence run.
            Run("tap 0 Jump", "wait 0.5", "put Carrot 12 1 0", "wait 0.5", "put Player 1 12 1 0", "put Player 2 12 1 0", "wait 6");
            Assert.True(Game.LevelComplete);
            foreach (BadgeType badge in new[] { BadgeType.Completion, BadgeType.CoopCompletion, BadgeType.Carrot, BadgeType.TimeAttack })
                Assert.True(SaveLoad.BadgeIsUnlocked(1, badge), badge.ToString());
            Assert.Equal(Game.PlayTime_ms, SaveLoad.GetStoryLevelTimeRecord_ms(1));
            string save = File.ReadAllText(Path.Combine(DataPath, "SBM_SaveData.sav"));
            Assert.Contains("LevelData.1.BadgeUnlocked_CoopCompletion: True", save);
            Assert.Contains("LevelData.1.TimeRecord_ms: " + Game.PlayTime_ms, save);
            Assert.True(Get<UIRectLerper>(Hud, "Panel_LC").IsShown());
            Assert.Equal("Record: " + TimeConverter.ConvertMillisecondsToStopwatchString(Game.PlayTime_ms), Get<Text>(Hud, "Text_TimeRecord").text);
            Assert.True(new[] { "Badge_LC_Completion", "Badge_LC_Carrot", "Badge_LC_TimeAttack" }.All(b => Get<UIRectLerper>(Hud, b).IsShown()));
            // Four badges were unlocked, but the story count leaves out CoopCompletion, as the
            // badge test shows. Completion, Carrot and TimeAttack make 3.
            Assert.Equal("3", Get<Text>(Hud, "Text_StoryBadgeCount").text);

            // On the completion panel, Down then Submit restarts the same level.
            Run("tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 1");
            Assert.False(Game.LevelComplete);
            Assert.Equal(0f, Game.PlayTime);
            Assert.False(Get<UIRectLerper>(Hud, "Panel_LC").gameObject.activeSelf);

            // The world is already reset here, so each later completion needs a Jump to start the
            // timer before both players are put at (12, 1).
            void Complete() => Run("wait 1", "tap 0 Jump", "put Player 1 12 1 0", "put Player 2 12 1 0", "wait 6");
            Complete();
            // Submit on the panel's first entry loads the next level.
            Run("tap 0 Menu_Submit", "wait 3");
            Assert.Equal("Level_2", Scene);
            Complete();
            // Down then Right reaches the entry that leaves for the menu. The menu opens on the
            // level grid with the level just played, 2, selected.
            Run("tap 0 Menu_Down", "tap 0 Menu_Right", "tap 0 Menu_Submit", "wait 4");
            Assert.Equal("Menu", Scene);
            Assert.Equal(WorldLevelSelectState.SelectingLevel, Select.currentState);
            Assert.Equal(2, Get<UILevelButton>(Select, "selectedLevelButton").LevelIndex);
        }

        [Fact]
        public void PauseStopsTimeAndResumeAndMenuWork()
        {
            Level(1);
            // Pausing sets the time scale to 0, so a second of waiting leaves PlayTime unchanged.
            Run("tap 0 Jump", "wait 0.5", "tap 0 Pause", "wait 0.5");
            Assert.True(UIManager.Instance.GameIsPaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Get<UIRectLerper>(Hud, "Panel_Pause").IsShown());
            Assert.Equal("Paused!", Get<Text>(Hud, "Text_BarsTitle").text);
            float paused = Game.PlayTime;
            Run("wait 1");
            Assert.Equal(paused, Game.PlayTime);

            Run("tap 0 Menu_Submit", "wait 0.5");
            Assert.False(UIManager.Instance.GameIsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Game.PlayTime > paused);

            // Down then Submit in the pause menu leaves for the menu, which opens on the level
            // grid at level 1.
            Run("wait 0.5", "tap 0 Pause", "wait 0.5", "tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 4");
            Assert.Equal("Menu", Scene);
            Assert.Equal(WorldLevelSelectState.SelectingLevel, Select.currentState);
            Assert.Equal(1, Get<UILevelButton>(Select, "selectedLevelButton").LevelIndex);
        }

        [Fact]
        public void RecorderWritesTheReplayAndTheGhostPlaysItWithCompletionAndCarrotButNoTimeAttack()
        {
            // The current directory, Application.isEditor and Application.platform are changed for
            // this test. They are restored in finally so that later tests get the player settings
            // back even if an assertion fails.
            string cwd = Environment.CurrentDirectory;
            try
            {
                Directory.CreateDirectory(DataPath);
                Environment.CurrentDirectory = DataPath;
                Application.isEditor = true;
                Application.platform = RuntimePlatform.WindowsEditor;
                Level(1);
                // The recorded run goes like this: Alpha1 is pressed before the first Jump, the
                // carrot is put at x 12, and the player is put at x 6 after 3 s and at x 12 after
                // 6 s. This time does not unlock TimeAttack.
                Run("wait 0.1", "key Alpha1", "tap 0 Jump", "put Carrot 12 1 0", "wait 3", "put Player 1 6 1 0", "wait 3", "put Player 1 12 1 0", "wait 6");
                Assert.False(SaveLoad.BadgeIsUnlocked(1, BadgeType.TimeAttack));
                byte[] replay = File.ReadAllBytes(Scenes.ReplayPath(1));
                // The file must be a whole number of 520-byte blocks, and the frame count is its
                // length divided by 520.
                Assert.Equal(0, replay.Length % (13 * 40));
                int frames = replay.Length / (13 * 40);
                Assert.InRange(frames, 250, 350); // 50 physics steps a second for about 6 s
                // This reads the float at byte offset frame × 40, with frame clamped to 0 through
                // frames − 1. For example, frame 200 reads bytes 8000 to 8003.
                float ChestX(int frame) => BitConverter.ToSingle(replay, Math.Clamp(frame, 0, frames - 1) * 40);
                Assert.Equal(0f, ChestX(0), 1);
                Assert.Equal(12f, ChestX(frames - 1), 0);

                SceneManager.LoadScene("Level_1");
                Run("wait 1");
                // After the level reloads, the ghost is active, but its mesh stays hidden until
                // the timer starts.
                var ghost = Game.GetComponentInChildren<TimeAttackGhost>(true);
                Assert.True(ghost.gameObject.activeSelf);
                Assert.False(Get<SkinnedMeshRenderer>(ghost, "meshRenderer").enabled);
                Run("tap 0 Jump", "wait 4");
                int frame = Get<int>(ghost, "CurrentFrame");
                Assert.InRange(frame, 195, 205); // a frame each physics step since the timer started
                Assert.True(Get<SkinnedMeshRenderer>(ghost, "meshRenderer").enabled);
                // Frame 200 is 4 s after Jump at 50 frames a second. That falls in the 3 to 6 s
                // span when the recorded player stood at x 6, and the ghost's chest matches the
                // recorded value to three decimals.
                Assert.Equal(6f, ghost.T_Chest.transform.position.x, 1);
                Assert.Equal(ChestX(frame), ghost.T_Chest.transform.position.x, 3);
                Assert.True(Get<Material>(ghost, "mat_TimeAttackGhost").color.a > 0.4f);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Application.isEditor = false;
                Application.platform = RuntimePlatform.WindowsPlayer;
            }
        }

        [Fact]
        public void BadgesUnlockByTheirOwnKeysAndOnlyStoryBadgesUnlockLevels()
        {
            Menu((1, BadgeType.Completion));
            // CoopCompletion has its own key, so Completion alone leaves it locked until it is set
            // itself.
            Assert.False(SaveLoad.BadgeIsUnlocked(1, BadgeType.CoopCompletion));
            SaveLoad.SetBadgeUnlocked_CampaignLevel(1, BadgeType.CoopCompletion);
            Assert.True(SaveLoad.BadgeIsUnlocked(1, BadgeType.CoopCompletion));
            Assert.Equal(1, SaveLoad.GetStoryBadgeCount());
            BadgeData data = BadgeData.LoadFromSaveFile();
            Assert.Equal(1, data.BadgeCount);
            Assert.True(data.HasBadge(BadgeType.Completion, 1) && data.HasBadge(BadgeType.CoopCompletion, 1));
            Assert.False(data.HasBadge(BadgeType.Carrot, 1) || data.HasBadge(BadgeType.Completion, 2));
            // Completion on level 1 opens level 2, so levels 1 and 2 are open and level 3 is
            // locked. The last story level is locked as well.
            Assert.Equal(new[] { false, false, true }, new[] { 1, 2, 3 }.Select(data.LevelIsLocked));
            Assert.True(data.LevelIsLocked(LevelManager.StoryLevels.Length));
        }

        [Fact]
        public void AMissingSaveFileComesBackFromItsBackupAndAnUnreadableFileAndBackupMakeANewOne()
        {
            Menu((1, BadgeType.Completion));
            SaveLoad.Save(SBMFileType.SaveData); // the badge is in the .bak too
            string file = Path.Combine(DataPath, "SBM_SaveData.sav");
            File.Delete(file); // a save stopped between the backup and the write
            // This restarts the program on the same folder and empties the static dictionary, so
            // only what is read from disk counts.
            void Start()
            {
                ResetProgram();
                ClearSaveData();
                Program.Start();
                Run("wait 3.5");
            }
            Start();
            Assert.True(SaveLoad.BadgeIsUnlocked(1, BadgeType.Completion));

            // With an unparsable main file and an empty backup, there is nothing left to load.
            File.WriteAllText(file, "%%% not yaml");
            File.WriteAllText(file + ".bak", "");
            Start();
            Assert.Contains("PlayerData.LastPlayedLevelCampaign: 1", File.ReadAllText(file)); // a new file with the defaults
        }

        [Fact]
        public void FifteenBadgesOpenWorldTwoWhoseLockedLevelsKeepTheLockedColour()
        {
            // Completion, Carrot and TimeAttack on levels 1 to 5 make 15 badges, the number world
            // 2 asks for. World 3 stays locked and asks for 40.
            WorldSelect(Enumerable.Range(1, 5).SelectMany(l => new[] { (l, BadgeType.Completion), (l, BadgeType.Carrot), (l, BadgeType.TimeAttack) }).ToArray());
            Run("tap 0 Menu_Right", "wait 1");
            Assert.False(Get<bool>(Select, "selectedWorldIsLocked"));
            Run("tap 0 Menu_Right", "wait 1");
            Assert.True(Get<bool>(Select, "selectedWorldIsLocked"));
            Assert.Equal("40", Get<Text>(Select, "UIText_WorldLockBadgeCount").text);
            Run("tap 0 Menu_Left", "wait 1", "tap 0 Menu_Submit", "wait 1");
            var buttons = Get<UILevelButton[]>(Select, "levelButtons");
            // World 2's grid starts at level 11. Level 11 is open; level 12 is locked and shows
            // the locked colour, which level 11 does not.
            Assert.Equal(new[] { 11, 12 }, buttons.Take(2).Select(b => b.LevelIndex));
            Assert.Equal(new[] { false, true }, buttons.Take(2).Select(b => b.IsLocked));
            Assert.Equal(UIManager.Instance.LockedLevelColor, buttons[1].GetComponent<Image>().color);
            Assert.NotEqual(UIManager.Instance.LockedLevelColor, buttons[0].GetComponent<Image>().color);
        }

        [Fact]
        public void OnlyABetterTimeReplacesTheRecordAndShowsTheGain()
        {
            Level(1);
            // Each pass resets the world, sets the time by hand, completes the level and waits.
            // First, 10 s sets the record. Then 12 s is slower and leaves it. Finally 8 s beats 10
            // s by 2 s, giving 8000 ms and a gain of -00:02:00.
            foreach (float time in new[] { 10f, 12f, 8f })
            {
                Game.ResetStoryWorld(true);
                Game.PlayTime = time;
                Game.CompleteLevel();
                Run("wait 3");
            }
            Assert.Equal(8000, SaveLoad.GetStoryLevelTimeRecord_ms(1));
            Assert.True(Get<GameObject>(Hud, "Panel_NewRecord").activeSelf);
            Assert.Equal("-00:02:00", Get<Text>(Hud, "Text_RecordDiff").text);
            Assert.False(SaveLoad.BadgeIsUnlocked(1, BadgeType.TimeAttack));
            // The format is minutes, seconds and hundredths. For example, 62345 ms is 1 min 2.345
            // s and shows as 01:02:34, with the last digit dropped.
            Assert.Equal("00:00:00", TimeConverter.ConvertMillisecondsToStopwatchString(0));
            Assert.Equal("01:02:34", TimeConverter.ConvertMillisecondsToStopwatchString(62345));
        }
    }
}
