// The host's story part: what a "Level_N" scene holds and the Menu's world-select objects, as the Unity scenes and the
// UIManager and TimeAttackGhost prefabs held them (only the roots and the references the code reads).
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// Where PlayerReplayRecorder writes the time-attack replays (Unity's Resources folder, from the working folder);
        /// the ghost prefab's ReplayFiles are the TextAssets found there.
        public static string ReplayPath(int level) => "Assets/Resources/Replays/TimeAttack_" + level + ".bytes";

        /// <summary>
        /// Builds a Level_N scene's roots: the ghost prefab, the story game manager, two spawn
        /// flags 1.5 apart at the origin, a wormhole at (12, 1), a resettable carrot prop at (6,
        /// 1), the game camera and a kill zone.
        /// </summary>
        static partial void BuildStoryLevel(int level)
        {
            // GhostPrefab runs again on each level build, so its ReplayFiles hold the replay files
            // that exist on disk at that moment.
            Resources.Register("Prefabs/Level/TimeAttackGhost", GhostPrefab());
            Obj("GameManagerStory").AddComponent<GameManagerStory>();
            SpawnFlag(Vector3.zero);
            SpawnFlag(new Vector3(1.5f, 0f, 0f));
            BuildWormhole(At(Obj("Wormhole"), 12f, 1f));
            CarrotProp(At(Obj("Carrot"), 6f, 1f)).AddComponent<ResettableTransform>();
            GameCamera();

            // The kill zone is a trigger box 1000 wide, 10 high and 100 deep, placed 30 units
            // below the origin, with OutOfBoundsTrigger on the same object.
            var kill = At(Obj("KillZone"), 0f, -30f);
            var zone = kill.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.size = new Vector3(1000f, 10f, 100f);
            kill.AddComponent<OutOfBoundsTrigger>();
        }

        /// The Resources/Prefabs/Level/TimeAttackGhost prefab: 13 recorded body parts and the replay of each level.
        static GameObject GhostPrefab()
        {
            var go = Engine.Prefab("TimeAttackGhost");
            var ghost = go.AddComponent<TimeAttackGhost>();
            // GetFields() without binding flags returns public fields only. Each public
            // TransformRecordPlayer field gets its own child, named after the field without its
            // first two characters, and the field then points to the new TransformRecordPlayer on
            // that child.
            foreach (FieldInfo f in typeof(TimeAttackGhost).GetFields().Where(f => f.FieldType == typeof(TransformRecordPlayer)))
                f.SetValue(ghost, Obj(f.Name.Substring(2), go.transform).AddComponent<TransformRecordPlayer>());
            Set(ghost, "TimeAttackFPS", 60); // plays a recorded frame each physics step, as PlayerReplayRecorder records them
            // There is one entry per level from 1 to LevelManager.MaxLevelIndex, so level i sits
            // at index i - 1. A level with no replay file keeps a null slot rather than being
            // skipped, which keeps that alignment. For example, with a maximum of 3 and only
            // TimeAttack_2.bytes on disk, the list is [null, asset, null].
            Set(ghost, "ReplayFiles", Enumerable.Range(1, LevelManager.MaxLevelIndex)
                .Select(i => File.Exists(ReplayPath(i)) ? new TextAsset(File.ReadAllBytes(ReplayPath(i))) : null).ToList());
            return go;
        }

        /// <summary>
        /// Fills in the world select and story screens found under the UI root.
        /// GetComponentInChildren with true also searches inactive children, so both screens are
        /// found whether or not they are showing. It adds the components their scripts read, nests
        /// elements as the prefab did, and sets curves and button navigation.
        /// </summary>
        static partial void BuildWorldSelect(GameObject ui)
        {
            var screen = ui.GetComponentInChildren<UIScreenStoryWorldSelect>(true);
            Bars(Get<UIBars>(screen, "UI_Bars"));
            // The invite button gets the rect and colour lerpers. The rect lerper added here is
            // the one linked to the invite panel further down.
            var invite = Get<UIButton>(screen, "Button_NetworkInvite").gameObject;
            invite.AddComponent<UIRectLerper>();
            invite.AddComponent<UIColorLerper>();
            foreach (string f in new[] { "ArrowLeft", "ArrowRight" })
            {
                // Each arrow is reached through the screen's UIRectLerper field of that name and
                // gets an Image, a colour lerper and a scaler.
                var arrow = Get<UIRectLerper>(screen, f).gameObject;
                arrow.AddComponent<Image>();
                arrow.AddComponent<UIColorLerper>();
                arrow.AddComponent<UIScaler>();
            }
            Get<UIRectLerper>(screen, "UIImage_WorldLock").gameObject.AddComponent<UIScaler>();
            var invitePanel = Get<UIPanelNetworkInvite>(screen, "Panel_NetworkInvite").gameObject;
            invitePanel.AddComponent<UIRectLerper>();
            // The invite panel's outside parts: the world select's invite button and its players' info.
            var inviteScript = invitePanel.GetComponent<UIPanelNetworkInvite>();
            Link(inviteScript, "Button_NetworkInvite", invite.GetComponent<UIRectLerper>());
            Link(inviteScript, "NetworkPlayerInfo", Get<UIRectLerper>(screen, "uiRectLerper_NetworkPlayerInfo"));
            // The two disconnect panels and the invite panel all start inactive.
            foreach (string f in new[] { "Panel_NetworkDisconnect", "Panel_NetworkDisconnectMessage" })
                Get<UIRectLerper>(screen, f).gameObject.SetActive(false);
            invitePanel.SetActive(false);
            // Move nests the named fields under the first one, for example the Yes and No buttons
            // under the disconnect panel, keeping their local placement.
            Move(screen, "Panel_NetworkDisconnect", "Button_NetworkDisconnect_Yes", "Button_NetworkDisconnect_No");
            Move(screen, "Panel_NetworkDisconnectMessage", "Button_NetworkDisconnectMsg_Ok");
            Move(screen, "UIImage_WorldLock", "UIText_WorldLockBadgeCount", "UIImage_WorldLock_RemotePlayerIcon");
            // The pulse scales from 1 up to 1.3 at 0.15 s and back to 1 at 0.3 s. The arrow and
            // world lock animations share this one curve object.
            var pulse = Curve(0f, 1f, 0.15f, 1.3f, 0.3f, 1f);
            Set(screen, "ArrowScaleAnimOnNav", pulse);
            Set(screen, "WorldLock_OnSubmitDeclinedScaleAnim", pulse);
            // Falls from 4 at time 0 to 0 at 0.5.
            Set(screen, "VerticalHeightVsLerpTime", Curve(0f, 4f, 0.5f, 0f));
            // Five Text children, Text_WorldTitle_1 to 5, reading "World 1" to "World 5", go into
            // WorldTitleTexts as an array in world order.
            Set(screen, "WorldTitleTexts", Enumerable.Range(1, 5).Select(w =>
            {
                var title = UI("Text_WorldTitle_" + w, screen.transform).AddComponent<Text>();
                title.text = "World " + w;
                return title;
            }).ToArray());

            // The level grid: 2 rows of 5 buttons, hidden until a world is opened.
            var grid = Get<UIRectLerper>(screen, "Panel_LevelButtons").gameObject;
            grid.SetActive(false);
            var buttons = Enumerable.Range(0, 10).Select(i =>
            {
                // Object names count from 1 while ButtonIndex counts from 0, so UILevelButton_1
                // has index 0.
                var go = UI("UILevelButton_" + (i + 1), grid.transform);
                go.AddComponent<Image>();
                var button = go.AddComponent<UILevelButton>();
                button.ButtonIndex = i;
                button.Panel_Padlock.gameObject.AddComponent<UIScaler>();
                // SetParent with false keeps the text's local values, so it sits relative to the
                // padlock panel instead of keeping its world position.
                Get<Text>(button, "Text_UnlockRequirement").transform.SetParent(button.Panel_Padlock, false);
                Move(button, "Panel_Badges", "Badge_Completion", "Badge_Carrot", "Badge_TimeAttack");
                // Each badge gets a Text naming it. Substring(6) drops the six-character "Badge_"
                // prefix, so Badge_Carrot shows "(Carrot)".
                foreach (string f in new[] { "Badge_Completion", "Badge_Carrot", "Badge_TimeAttack" })
                    Get<Image>(button, f).gameObject.AddComponent<Text>().text = "(" + f.Substring(6) + ")"; // the badge's art
                UI("RemotePlayerIcon", go.transform).AddComponent<UINetworkRemotePlayerIcon>();
                return button;
            }).ToArray();
            // Index i is row i / 5 and column i % 5. Links stop at the grid edges and do not wrap.
            // Button 4 (top right) gets Left 3, Right null and Down 9; button 5 gets Left null and
            // Up 0.
            for (int i = 0; i < 10; i++)
            {
                buttons[i].ButtonLeft = i % 5 > 0 ? buttons[i - 1] : null;
                buttons[i].ButtonRight = i % 5 < 4 ? buttons[i + 1] : null;
                buttons[i].ButtonUp = i >= 5 ? buttons[i - 5] : null;
                buttons[i].ButtonDown = i < 5 ? buttons[i + 5] : null;
            }

            // The story level HUD, pause and level-complete panels.
            var story = ui.GetComponentInChildren<UIScreenStoryMode>(true);
            Bars(Get<UIBars>(story, "UI_Bars"));
            Get<UIRectLerper>(story, "Panel_Pause").gameObject.AddComponent<Image>();
            Get<UIRectLerper>(story, "Panel_LC").gameObject.AddComponent<Image>();
            Get<UIRectLerper>(story, "RectLerper_NetworkTimeout").gameObject.AddComponent<Text>();
            // The pause panel holds its level name, badges, buttons and networking panel. The
            // level-complete panel below does likewise, with the next-level arrow and lock nested
            // one level deeper and the unlock text two levels deeper.
            Move(story, "Panel_Pause", "Text_Pause_LevelName", "Badge_Pause_Completion", "Badge_Pause_Carrot", "Badge_Pause_TimeAttack",
                "Button_Pause_Resume", "Button_Pause_Menu", "Panel_Networking");
            Move(story, "Panel_LC", "Text_LC_LevelName", "Badge_LC_Completion", "Badge_LC_Carrot", "Badge_LC_TimeAttack", "Button_LC_Restart",
                "Button_LC_Menu", "Button_LC_NextLevel", "Text_LC_MoreLevelsComingSoon", "nextLevelLocked_RemotePlayerIcon");
            Move(story, "Button_LC_NextLevel", "Image_LC_NextLevelArrow", "Image_LC_NextLevelLock");
            Move(story, "Image_LC_NextLevelLock", "Text_LC_NextLevelUnlockRequirement");
            Move(story, "Panel_TimeDetails", "Text_TimeAttack", "Text_TimeRecord", "Panel_NewRecord");
            Move(story, "Panel_NewRecord", "Text_RecordDiff");
            // Each of the six badges and Image_Carrot gets a child named with "_Icon" added, whose
            // Text is the part after the last underscore. Badge_LC_TimeAttack shows "(TimeAttack)"
            // and Image_Carrot shows "(Carrot)". Get<Component> needs each field to hold a
            // component.
            foreach (string f in new[] { "Badge_LC_Completion", "Badge_LC_Carrot", "Badge_LC_TimeAttack", "Badge_Pause_Completion", "Badge_Pause_Carrot", "Badge_Pause_TimeAttack", "Image_Carrot" })
                UI(f + "_Icon", Get<Component>(story, f).transform).AddComponent<Text>().text = "(" + f.Split('_').Last() + ")"; // the icon's art
            UIButton resume = Get<UIButton>(story, "Button_Pause_Resume"), menu = Get<UIButton>(story, "Button_Pause_Menu"),
                restart = Get<UIButton>(story, "Button_LC_Restart"), lcMenu = Get<UIButton>(story, "Button_LC_Menu"),
                next = Get<UIButton>(story, "Button_LC_NextLevel");
            // All four links of the five buttons are cleared first, so only the links set below
            // remain.
            foreach (UIButton b in new[] { resume, menu, restart, lcMenu, next })
                b.Button_Up = b.Button_Down = b.Button_Left = b.Button_Right = null;
            // On the pause panel, Resume and Menu link up and down. On level complete, Next is
            // above Restart, both Restart and Menu go up to Next, and Restart and Menu link
            // sideways. Down from Next lands on Restart.
            resume.Button_Down = menu;
            menu.Button_Up = resume;
            next.Button_Down = restart;
            restart.Button_Up = lcMenu.Button_Up = next;
            restart.Button_Right = lcMenu;
            lcMenu.Button_Left = restart;
        }

        /// The Menu scene's part of world select: the 3D world models, 5 units apart, their camera and the wormhole.
        static void BuildWorldModels()
        {
            // Five models are children of UIWorldModels at local x 0, 5, 10, 15 and 20, so world w
            // sits at (w - 1) * 5.
            var models = Obj("UIWorldModels");
            for (int w = 1; w <= 5; w++)
                Obj("WorldModel_" + w, models.transform).transform.localPosition = new Vector3((w - 1) * 5f, 0f, 0f);
            models.AddComponent<UIWorldModels>();
            // The camera's object also gets WorldModelCamera.
            Obj("WorldModelCamera").AddComponent<Camera>().gameObject.AddComponent<WorldModelCamera>();
            var hole = Obj("Wormhole");
            hole.transform.position = new Vector3(0f, 1f, 25f);
            BuildWormhole(hole);
        }

        /// The colour lerpers of a UIBars' two scrolling bars.
        static void Bars(UIBars bars)
        {
            Get<RawImage>(bars, "UIBar_Top").gameObject.AddComponent<UIColorLerper>();
            Get<RawImage>(bars, "UIBar_Bottom").gameObject.AddComponent<UIColorLerper>();
        }

        /// Puts UI elements (fields of owner) under another of its elements, as the prefab nested them.
        static void Move(Component owner, string parent, params string[] children)
        {
            // Resolves a field of owner to a transform. A GameObject field gives its own
            // transform; any other value is cast to Component. Every named field must therefore
            // hold a GameObject or a Component.
            Transform T(string f) => Get<Object>(owner, f) is GameObject g ? g.transform : ((Component)Get<Object>(owner, f)).transform;
            foreach (string child in children)
                T(child).SetParent(T(parent), false);
        }

        /// <summary>
        /// Creates a UI element: the object is made with a RectTransform, then put under parent
        /// keeping its local values.
        /// </summary>
        static GameObject UI(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
