/*
 * Drives the Settings menu screen, which has three sliding panels: a chooser, a graphics and audio
 * list, and a per-player controls page. Submit, back and navigation input arrive through the
 * UIScreen overrides, and all three are ignored while any panel lerp is running or while a
 * joystick is being assigned. The graphics rows are built once from a prefab and reloaded from
 * SaveLoad each time the screen opens. Every step through IncrementSetting or DecrementSetting
 * writes the new value back to SaveLoad, applies it and saves the settings file. On the controls
 * page, Update polls Rewired for joystick assignment and for Escape, while remapping is handed to
 * UIButtonActionBinding components whose end event hides the instruction text.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using MEC;

/// <summary>
/// Script attached to the Settings screen. When active, this screen allows the player to change game settings:
/// 1) Graphics
/// 2) Control inputs
/// </summary>
public class UIScreenSettings : UIScreen
{
    /// <summary>
    /// Handles of the three panel slide coroutines. Submit, back and navigation each check
    /// IsRunning on all three and drop input while any panel is still moving, so a new press can't
    /// start another lerp partway through a slide.
    /// </summary>
    private CoroutineHandle ch_LerpPanel_SettingsSelect, ch_LerpPanel_GraphicsSettings, ch_LerpPanel_ControlSettings;

    //----------------------------------------------------------------------------------------------------------------------------

    [Header("Panels")]
    [SerializeField] UIRectLerper Panel_SettingsSelect = null;
    /// <summary>
    /// The graphics and controls panels are never opened directly: each is lerped in only as the
    /// chooser panel is lerped out, and back lerps the chooser in again.
    /// </summary>
    [SerializeField] UIRectLerper Panel_GraphicsSettings = null;
    [SerializeField] UIRectLerper Panel_ControlSettings = null;

    [Header("Buttons - Settings Select")]
    [SerializeField] UIButton Button_Select_Graphics = null;
    [SerializeField] UIButton Button_Select_Controls = null;

    [Header("Controls")]
    [SerializeField] Text Text_PlayerIndex = null;
    /// <summary>
    /// Prev and Next step selectedPlayerIndex by one. ControlsScreen_SetPlayerIndex clamps the
    /// result to 1..4, so Prev on Player 1 stays on Player 1.
    /// </summary>
    [SerializeField] UIButton Button_PlayerIndex_Prev = null;
    [SerializeField] UIButton Button_PlayerIndex_Next = null;
    /// <summary>
    /// Starts the joystick assignment mode that Update polls. Text_AssignedJoystick shows the
    /// selected player's first joystick, or None.
    /// </summary>
    [SerializeField] UIButton Button_AssignJoystick = null;
    [SerializeField] Text Text_AssignedJoystick = null;
    /// <summary>
    /// True from pressing Assign joystick until a joystick button is taken or Escape cancels. While
    /// it is true, submit, back and navigation are all ignored.
    /// </summary>
    private bool assigningJoystick = false;
    /// <summary>
    /// Seconds since assignment began. It is reset to zero on each Assign press, and Update doesn't
    /// read joysticks until it reaches 0.5.
    /// </summary>
    private float joystickAssignmentCooldownElapsed = 0.0f;
    [SerializeField] UIButton Button_RestoreDefaults = null;
    /// <summary>
    /// Toggles the selected player's vibration flag in SaveLoad. Its label is rebuilt by
    /// ControlsScreen_RefreshControllerVibrationText.
    /// </summary>
    [SerializeField] UIButton Button_ControllerVibration = null;
    //
    // 2020-05-07: Moved all UI elements related to ActionBinding into a separate component
    private int selectedPlayerIndex = 1;
    /// <summary>
    /// Each binding button shows and remaps one action for one controller type. Their PlayerIndex
    /// is rewritten from the 1-based selected player whenever the page refreshes, while Rewired
    /// players are addressed as selectedPlayerIndex - 1.
    /// </summary>
    [SerializeField] UIButtonActionBinding Button_Keyboard_RollLeft = null;
    [SerializeField] UIButtonActionBinding Button_Keyboard_RollRight = null;
    [SerializeField] UIButtonActionBinding Button_Keyboard_Jump = null;
    [SerializeField] UIButtonActionBinding Button_Keyboard_Grab = null;
    [SerializeField] UIButtonActionBinding Button_Keyboard_Restart = null;
    /// <summary>
    /// The joystick binding buttons are made unselectable while the selected player has no joystick
    /// assigned.
    /// </summary>
    [SerializeField] UIButtonActionBinding Button_Joystick_RollLeft = null;
    [SerializeField] UIButtonActionBinding Button_Joystick_RollRight = null;
    [SerializeField] UIButtonActionBinding Button_Joystick_Jump = null;
    [SerializeField] UIButtonActionBinding Button_Joystick_Grab = null;
    [SerializeField] UIButtonActionBinding Button_Joystick_Restart = null;
    /// <summary>
    /// Pause exists here only as a joystick binding. Restart exists for both types, but the
    /// keyboard one is always tied to player 1.
    /// </summary>
    [SerializeField] UIButtonActionBinding Button_Joystick_Pause = null;
    /// <summary>
    /// The button that last began a remap. It stays set after the remap ends, so every check on it
    /// also tests IsBusy. Escape, back and a joystick disconnect use it to cancel a running remap
    /// or wait for it to finish.
    /// </summary>
    private UIButtonActionBinding lastSelectedActionBindingButton = null;
    /// <summary>
    /// Filled in OnTransitionInStart with every binding button under this screen, inactive ones
    /// included. The Controls helpers loop over it, so it must be filled before they run.
    /// </summary>
    [HideInInspector] public UIButtonActionBinding[] UIButtons_ActionBinding;
    //
    [SerializeField] Text Text_Instructions = null;

    //----------------------------------------------------------------------------------------------------------------------------

    #region Graphics Settings

    [Header("Graphics Settings")]
    [SerializeField] Transform GfxSettingsRowGridGroup = null;
    /// <summary>
    /// Row prefab instantiated once per setting under GfxSettingsRowGridGroup. It must carry a
    /// UISettingsRow component, because GenerateGFXSettingsRow reads that component straight away.
    /// </summary>
    [SerializeField] GameObject Prefab_GraphicsSettingsRow = null;
    /// <summary>
    /// Rows are created in CacheSceneObjects. OnSubmitButtonPressed compares the selected button
    /// against each row's Prev and Next buttons to pick the setting to change.
    /// </summary>
    private UISettingsRow Setting_Resolution;
    private UISettingsRow Setting_Fullscreen;
    private UISettingsRow Setting_Antialiasing;
    private UISettingsRow Setting_VSync;
    private UISettingsRow Setting_FrameLimit;
    private UISettingsRow Setting_ShadowQuality;
    private UISettingsRow Setting_ShadowResolution;
    private UISettingsRow Setting_AmbientOcclusion;
    private UISettingsRow Setting_VolumeMusic;
    private UISettingsRow Setting_VolumeSound;
    /// <summary>
    /// Guards row creation, so repeated CacheSceneObjects calls don't add a second set of rows to
    /// the grid.
    /// </summary>
    private bool rowsGenerated = false;

    /// <summary>
    /// Working copies of the settings, loaded from SaveLoad when the screen opens. Each step
    /// changes the copy, shows it through a SetUI_ method and writes it back to SaveLoad.
    /// </summary>
    private Resolution settings_gfx_resolution;
    /// <summary>
    /// Position in Screen.resolutions. It is taken from the first entry whose width and height
    /// match the current screen resolution; refresh rate isn't compared.
    /// </summary>
    private int settings_gfx_resolutionIndex;
    private bool settings_gfx_fullscreen;
    private int settings_gfx_antialiasing;
    /// <summary>
    /// 0 means off and 1 means on. While the value is nonzero, the frame limit row reads V-sync and
    /// refuses changes.
    /// </summary>
    private int settings_gfx_vsync;
    /// <summary>
    /// Stepped along 0, 30, 60, 75, 90, 100, 120, 144 and 240. Values under 30 are shown as Off.
    /// </summary>
    private int settings_gfx_framelimit;
    private ShadowQualitySetting settings_gfx_ShadowQuality;
    private ShadowResolution settings_gfx_ShadowResolution;
    private bool settings_gfx_AmbientOcclusion;
    /// <summary>
    /// Volumes are percentages, stepped by 10 and clamped to 0..100.
    /// </summary>
    private int settings_gfx_VolumeMusic;
    private int settings_gfx_VolumeSound;

    #endregion

    //----------------------------------------------------------------------------------------------------------------------------

    [Header("Menu Camera Settings")]
    [SerializeField] Vector3 CamTargetPos = default(Vector3);
    /// <summary>
    /// Found by tag in CacheSceneObjects. It is enabled and set dancing while the screen opens, and
    /// disabled again when the out transition ends.
    /// </summary>
    private RagdollMenu settingsRagdoll;

    //----------------------------------------------------------------------------------------------------------------------------

    private static UIScreenSettings _instance;

    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static UIScreenSettings Instance
    {
        // Set in Awake and null until then. If several instances wake, the last one to run wins.
        get
        {
            return _instance;
        }
    }

    //----------------------------------------------------------------------------------------------------------------------------

    private void Awake()
    {
        _instance = this;
        // Connect and disconnect both go to the same handler, which re-reads the selected player's
        // joystick count. SBM_InputManager.Instance must already exist when this Awake runs.
        SBM_InputManager.Instance.Event_OnJoystickConnected.AddListener(ControlsScreen_OnJoystickChanged);
        SBM_InputManager.Instance.Event_OnJoystickDisconnected.AddListener(ControlsScreen_OnJoystickChanged);
    }

    /// <summary>
    /// Runs every frame, even when the controls page isn't shown. The assignment polling below does
    /// nothing unless assigningJoystick is set.
    /// </summary>
    private void Update()
    {
        // Escape is read straight from the Rewired keyboard rather than through screen input, so
        // it still works while submit and back are being ignored. Both checks below can run on the
        // same press, and each plays its own Cancel sound.
        if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Escape))
        {
            if (lastSelectedActionBindingButton != null && lastSelectedActionBindingButton.IsBusy)
            {
                lastSelectedActionBindingButton.CancelRemapping();
                UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);
            }
            // Cancelling assignment only clears the flag and hides the prompt. The player's
            // joysticks are left as they were.
            if (assigningJoystick)
            {
                assigningJoystick = false;
                UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);
                Text_Instructions.gameObject.SetActive(false);
            }
        }

        if (assigningJoystick)
        {
            // The cooldown grows by frame time and delays polling for half a second. This keeps a
            // joystick press made at the same moment Assign joystick was chosen from being taken
            // as the answer.
            joystickAssignmentCooldownElapsed += Time.deltaTime;
            if (joystickAssignmentCooldownElapsed < 0.5f)
                return; // Arbitrary assignment cooldown

            // The first joystick in Rewired's order that has a button pressed on this frame is
            // assigned, and break stops the loop after that one.
            foreach (Joystick joystick in ReInput.controllers.Joysticks)
            {
                if (joystick.GetAnyButtonDown())
                {
                    // Rewired players are zero-based while the page shows Player 1..4, hence the
                    // minus one.
                    Rewired.Player player = ReInput.players.GetPlayer(selectedPlayerIndex - 1);
                    // Every joystick the player already has is removed first. The loop walks a
                    // copied array so that removal doesn't alter the collection being enumerated.
                    // The new joystick is then the only one added.
                    foreach(Joystick j in player.controllers.Joysticks.ToArray())
                    {
                        player.controllers.RemoveController(ControllerType.Joystick, j.id);
                    }
                    // After the joystick is added, the mapping data is saved. The joystick label
                    // and binding buttons are then refreshed so that the joystick bindings become
                    // selectable, and the prompt is hidden.
                    player.controllers.AddController(ControllerType.Joystick, joystick.id, true);
                    SBM_InputManager.Instance.UserDataStorePlayerPrefs.Save();
                    ControlsScreen_UpdateAssignedJoystickText();
                    ControlsScreen_RefreshActionBindingButtonsSelectability();
                    Text_Instructions.gameObject.SetActive(false);
                    UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
                    assigningJoystick = false;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Instantiates one row under the grid and chains it to the row above, both upward and
    /// downward: Prev links to Prev and Next links to Next, so vertical navigation moves along a
    /// column. Passing null starts a chain with no up link. For example, building Fullscreen after
    /// Resolution sets Fullscreen's Prev up-link to Resolution's Prev, and Resolution's Prev
    /// down-link to Fullscreen's Prev.
    /// </summary>
    private UISettingsRow GenerateGFXSettingsRow(string title, UISettingsRow previousRow)
    {
        UISettingsRow newSettingsRow = Instantiate(Prefab_GraphicsSettingsRow, GfxSettingsRowGridGroup).GetComponent<UISettingsRow>();
        newSettingsRow.TextTitle = title;
        // The buttons are named after the row title, which gives every row's buttons distinct
        // names such as Button_Prev_Resolution.
        newSettingsRow.ButtonPrev.name = "Button_Prev_" + title;
        newSettingsRow.ButtonNext.name = "Button_Next_" + title;

        if (previousRow != null)
        {
            newSettingsRow.ButtonPrev.Button_Up = previousRow.ButtonPrev;
            newSettingsRow.ButtonNext.Button_Up = previousRow.ButtonNext;

            previousRow.ButtonPrev.Button_Down = newSettingsRow.ButtonPrev;
            previousRow.ButtonNext.Button_Down = newSettingsRow.ButtonNext;
        }

        return newSettingsRow;
    }

    /// <summary>
    /// Does nothing outside the scene named Menu. The settings ragdoll stays hidden until the
    /// screen opens, and the ten rows are built in display order, each linked to the one before it.
    /// </summary>
    public override void CacheSceneObjects()
    {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Menu")
            return;

        settingsRagdoll = FindObjectsOfType<RagdollMenu>().FirstOrDefault(r => r.RagdollTag == "Settings");
        settingsRagdoll.gameObject.SetActive(false);

        if (!rowsGenerated)
        {
            // This order is both the on-screen order and the navigation order. The first row's
            // Prev button is the one the Graphics button selects.
            Setting_Resolution = GenerateGFXSettingsRow("Resolution", null);
            Setting_Fullscreen = GenerateGFXSettingsRow("Fullscreen", Setting_Resolution);
            Setting_Antialiasing = GenerateGFXSettingsRow("Antialiasing", Setting_Fullscreen);
            Setting_VSync = GenerateGFXSettingsRow("V-sync", Setting_Antialiasing);
            Setting_FrameLimit = GenerateGFXSettingsRow("Frame limit", Setting_VSync);
            Setting_ShadowQuality = GenerateGFXSettingsRow("Shadow quality", Setting_FrameLimit);
            Setting_ShadowResolution = GenerateGFXSettingsRow("Shadow resolution", Setting_ShadowQuality);
            Setting_AmbientOcclusion = GenerateGFXSettingsRow("Ambient occlusion", Setting_ShadowResolution);
            Setting_VolumeMusic = GenerateGFXSettingsRow("Music volume", Setting_AmbientOcclusion);
            Setting_VolumeSound = GenerateGFXSettingsRow("Sound volume", Setting_VolumeMusic);

            rowsGenerated = true;
        }
    }

    //----------------------------------------------------------------------------------------------------------------------------

    #region UIScreen Intrinsic Functions

    public override void OnTransitionInStart()
    {
        // The camera turns toward the settings target, moves to CamTargetPos and starts a
        // field-of-view lerp toward 90, while the ragdoll is shown dancing.
        MenuCamera.Instance.SetLookTarget(MenuCameraTarget.Settings);
        MenuCamera.Instance.LookAtEnabled = true;
        MenuCamera.Instance.SetTargetPos(CamTargetPos);
        MenuCamera.Instance.LerpFOV(90.0f, 1.0f);
        settingsRagdoll.gameObject.SetActive(true);
        settingsRagdoll.SetDanceMove(1);

        // All three panels are hidden first, so every opening starts from the chooser, whichever
        // panel was left showing. Only the chooser is then lerped in, and its handle is stored so
        // input waits for the slide.
        Panel_SettingsSelect.SetHidden(true);
        Panel_GraphicsSettings.SetHidden(true);
        Panel_ControlSettings.SetHidden(true);

        ch_LerpPanel_SettingsSelect = Panel_SettingsSelect.DoLerp(LerpType.In);

        SelectedButton = Button_Select_Graphics;

        //----------------------------------------------------------------------------------------------------------------------------

        // Graphics settings

        // Cache current screen resolution
        for (int i = 0; i < Screen.resolutions.Count(); i++)
        {
            // Picks the first resolution that matches the current screen's width and height. If
            // none matches, the index keeps its previous value, which is zero on the first
            // opening.
            if (Screen.currentResolution.width == Screen.resolutions[i].width && Screen.currentResolution.height == Screen.resolutions[i].height)
            {
                settings_gfx_resolutionIndex = i;
                break;
            }
        }
        //
        settings_gfx_resolution = new Resolution() { width = SaveLoad.Settings_ScreenWidth, height = SaveLoad.Settings_ScreenHeight, refreshRate = SaveLoad.Settings_RefreshRate };
        // The resolution label uses the saved width, height and refresh rate, which need not equal
        // the entry at settings_gfx_resolutionIndex. The remaining fields are copied from SaveLoad
        // as they are.
        settings_gfx_fullscreen = SaveLoad.Settings_Fullscreen;
        settings_gfx_antialiasing = SaveLoad.Settings_Antialiasing;
        settings_gfx_vsync = SaveLoad.Settings_VSync;
        settings_gfx_framelimit = SaveLoad.Settings_FrameLimit;
        settings_gfx_ShadowQuality = SaveLoad.Settings_ShadowQuality;
        settings_gfx_ShadowResolution = SaveLoad.Settings_ShadowResolution;
        settings_gfx_AmbientOcclusion = SaveLoad.Settings_AmbientOcclusion;
        settings_gfx_VolumeMusic = SaveLoad.Settings_VolumeMusic;
        settings_gfx_VolumeSound = SaveLoad.Settings_VolumeSound;
        //
        SetUI_Resolution(settings_gfx_resolution);
        // All fields are loaded before any SetUI_ call, because SetUI_VSync and SetUI_FrameLimit
        // read settings_gfx_vsync and settings_gfx_framelimit directly rather than only their
        // argument. SetUI_AmbientOcclusion also switches the scene's occlusion effects to the
        // saved state here.
        SetUI_Fullscreen(settings_gfx_fullscreen);
        SetUI_AntialiasingLevel(settings_gfx_antialiasing);
        SetUI_VSync(settings_gfx_vsync);
        SetUI_FrameLimit(settings_gfx_framelimit);
        SetUI_ShadowQuality(settings_gfx_ShadowQuality);
        SetUI_ShadowResolution(settings_gfx_ShadowResolution);
        SetUI_AmbientOcclusion(settings_gfx_AmbientOcclusion);
        SetUI_VolumeMusic(settings_gfx_VolumeMusic);
        SetUI_VolumeSound(settings_gfx_VolumeSound);


        //----------------------------------------------------------------------------------------------------------------------------

        // Control settings

        // Cached array of all UIButtonActionBinding in this UIScreen
        UIButtons_ActionBinding = GetComponentsInChildren<UIButtonActionBinding>(true);
    }

    public override void OnTransitionOutStart()
    {
        // Look-at is turned off as soon as the screen starts leaving. The ragdoll stays visible
        // until OnTransitionOutEnd.
        MenuCamera.Instance.LookAtEnabled = false;
    }

    public override void OnTransitionOutEnd()
    {
        // The ragdoll is hidden only once the out transition has finished.
        settingsRagdoll.gameObject.SetActive(false);
    }

    public override void OnSubmitButtonPressed()
    {
        // Submit is ignored while any panel is still sliding or while a joystick is awaited.
        if (ch_LerpPanel_SettingsSelect.IsRunning || ch_LerpPanel_GraphicsSettings.IsRunning || ch_LerpPanel_ControlSettings.IsRunning)
            return;

        if (assigningJoystick)
            return;

        // Chooser buttons: each slides the chooser out and one settings panel in, then moves
        // selection to that panel's first button. Opening Controls also resets the page to Player
        // 1 and hides any leftover instructions.
        if (SelectedButton == Button_Select_Graphics)
        {
            ch_LerpPanel_SettingsSelect = Panel_SettingsSelect.DoLerp(LerpType.Out);
            ch_LerpPanel_GraphicsSettings = Panel_GraphicsSettings.DoLerp(LerpType.In);
            // After this reassignment the Button_Select_Controls check below can no longer match,
            // so at most one panel opens per press.
            SelectedButton = Setting_Resolution.ButtonPrev;
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
        }
        if (SelectedButton == Button_Select_Controls)
        {
            ch_LerpPanel_SettingsSelect = Panel_SettingsSelect.DoLerp(LerpType.Out);
            ch_LerpPanel_ControlSettings = Panel_ControlSettings.DoLerp(LerpType.In);
            SelectedButton = Button_Keyboard_RollLeft;
            ControlsScreen_SetPlayerIndex(1);
            ControlsScreen_RefreshActionBindingButtonsSelectability();
            Text_Instructions.gameObject.SetActive(false);
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
        }

        // On the graphics panel, each row's Prev button steps its setting down and Next steps it
        // up. Only the row owning the selected button changes. The sound is played by
        // IncrementSetting or DecrementSetting, not here.
        if (Panel_GraphicsSettings.IsShown())
        {
            if (SelectedButton == Setting_Resolution.ButtonPrev)
            {
                DecrementSetting(SettingsType.Resolution);
            }
            if (SelectedButton == Setting_Resolution.ButtonNext)
            {
                IncrementSetting(SettingsType.Resolution);
            }
            if (SelectedButton == Setting_Fullscreen.ButtonPrev)
            {
                DecrementSetting(SettingsType.Fullscreen);
            }
            if (SelectedButton == Setting_Fullscreen.ButtonNext)
            {
                IncrementSetting(SettingsType.Fullscreen);
            }
            if (SelectedButton == Setting_Antialiasing.ButtonPrev)
            {
                DecrementSetting(SettingsType.Antialiasing);
            }
            if (SelectedButton == Setting_Antialiasing.ButtonNext)
            {
                IncrementSetting(SettingsType.Antialiasing);
            }
            if (SelectedButton == Setting_VSync.ButtonPrev)
            {
                DecrementSetting(SettingsType.VSync);
            }
            if (SelectedButton == Setting_VSync.ButtonNext)
            {
                IncrementSetting(SettingsType.VSync);
            }
            if (SelectedButton == Setting_FrameLimit.ButtonPrev)
            {
                DecrementSetting(SettingsType.FrameLimit);
            }
            if (SelectedButton == Setting_FrameLimit.ButtonNext)
            {
                IncrementSetting(SettingsType.FrameLimit);
            }
            if (SelectedButton == Setting_ShadowQuality.ButtonPrev)
            {
                DecrementSetting(SettingsType.ShadowQuality);
            }
            if (SelectedButton == Setting_ShadowQuality.ButtonNext)
            {
                IncrementSetting(SettingsType.ShadowQuality);
            }
            if (SelectedButton == Setting_ShadowResolution.ButtonPrev)
            {
                DecrementSetting(SettingsType.ShadowResolution);
            }
            if (SelectedButton == Setting_ShadowResolution.ButtonNext)
            {
                IncrementSetting(SettingsType.ShadowResolution);
            }
            if (SelectedButton == Setting_AmbientOcclusion.ButtonPrev)
            {
                DecrementSetting(SettingsType.AmbientOcclusion);
            }
            if (SelectedButton == Setting_AmbientOcclusion.ButtonNext)
            {
                IncrementSetting(SettingsType.AmbientOcclusion);
            }
            if (SelectedButton == Setting_VolumeMusic.ButtonPrev)
            {
                DecrementSetting(SettingsType.VolumeMusic);
            }
            if (SelectedButton == Setting_VolumeMusic.ButtonNext)
            {
                IncrementSetting(SettingsType.VolumeMusic);
            }
            if (SelectedButton == Setting_VolumeSound.ButtonPrev)
            {
                DecrementSetting(SettingsType.VolumeSound);
            }
            if (SelectedButton == Setting_VolumeSound.ButtonNext)
            {
                IncrementSetting(SettingsType.VolumeSound);
            }
        }
        // On the controls page, the Player Prev/Next and Restore buttons are checked first. Assign
        // joystick, vibration and the binding buttons are then exclusive branches of one if-else
        // chain.
        if (Panel_ControlSettings.IsShown())
        {
            if (SelectedButton == Button_PlayerIndex_Prev)
            {
                // ControlsScreen_SetPlayerIndex clamps the index to 1..4 and refreshes every label
                // for the new player. The Submit sound plays even when the clamp leaves the index
                // unchanged.
                ControlsScreen_SetPlayerIndex(selectedPlayerIndex - 1);
                UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
            }
            if (SelectedButton == Button_PlayerIndex_Next)
            {
                ControlsScreen_SetPlayerIndex(selectedPlayerIndex + 1);
                UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
            }
            if (SelectedButton == Button_RestoreDefaults)
            {
                // The defaults replace the current mappings and are saved right away. Only the
                // binding texts are refreshed afterwards, not selectability or the joystick label.
                SBM_InputManager.Instance.RestoreDefaultMappings();
                SBM_InputManager.Instance.UserDataStorePlayerPrefs.Save();
                UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
                ControlsScreen_RefreshActionBindingTexts();
            }
            if (SelectedButton == Button_AssignJoystick)
            {
                // Show instructions
                Text_Instructions.text = "Press any joystick button...\n";
                // Entering assignment mode resets the cooldown, so Update waits its half second
                // again before reading joysticks.
                Text_Instructions.gameObject.SetActive(true);

                UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
                assigningJoystick = true;
                joystickAssignmentCooldownElapsed = 0.0f;
            }
            else if (SelectedButton == Button_ControllerVibration)
            {
                UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);

                // Only players 1 to 4 have a vibration flag, and ControlsScreen_SetPlayerIndex
                // keeps selectedPlayerIndex in that range.
                switch(selectedPlayerIndex)
                {
                    case 1: SaveLoad.Settings_ControllerVibration_P1 = !SaveLoad.Settings_ControllerVibration_P1; break;
                    case 2: SaveLoad.Settings_ControllerVibration_P2 = !SaveLoad.Settings_ControllerVibration_P2; break;
                    case 3: SaveLoad.Settings_ControllerVibration_P3 = !SaveLoad.Settings_ControllerVibration_P3; break;
                    case 4: SaveLoad.Settings_ControllerVibration_P4 = !SaveLoad.Settings_ControllerVibration_P4; break;
                }
                // Apply settings
                SaveLoad.ApplySettings();

                // Save settings
                SaveLoad.Save(SBMFileType.Settings);

                // Refresh text
                ControlsScreen_RefreshControllerVibrationText();

                // Test run vibration effect
                bool vibrationOn = false;
                // The new flag is read back after saving. When it is now on, both motors are
                // pulsed with the values below as a test; turning it off gives no pulse.
                switch (selectedPlayerIndex)
                {
                    case 1: vibrationOn = SaveLoad.Settings_ControllerVibration_P1; break;
                    case 2: vibrationOn = SaveLoad.Settings_ControllerVibration_P2; break;
                    case 3: vibrationOn = SaveLoad.Settings_ControllerVibration_P3; break;
                    case 4: vibrationOn = SaveLoad.Settings_ControllerVibration_P4; break;
                }
                if (vibrationOn)
                {
                    ControllerVibration.Vibrate(selectedPlayerIndex, ControllerVibration.MotorSide.Left, 1f, 0.15f);
                    ControllerVibration.Vibrate(selectedPlayerIndex, ControllerVibration.MotorSide.Right, 1f, 0.3f);
                }
            }
            else if (SelectedButton is UIButtonActionBinding)
            {
                // While a remap is in progress, further submits on binding buttons are swallowed,
                // so a second remap can't start and the end listener isn't added twice.
                if (lastSelectedActionBindingButton != null && lastSelectedActionBindingButton.IsBusy)
                    return; // Do nothing when remapping

                // Remap
                lastSelectedActionBindingButton = (UIButtonActionBinding)SelectedButton;
                // The end listener is added at every remap start and removed in
                // ControlsScreen_OnRemapEnd, which keeps at most one registration at a time. The
                // prompt text depends on whether the button remaps a keyboard or a joystick
                // element.
                lastSelectedActionBindingButton.BeginActionRemap();
                lastSelectedActionBindingButton.Event_OnRemapEnd.AddListener(ControlsScreen_OnRemapEnd);
                switch (lastSelectedActionBindingButton.controllerType)
                {
                    case ControllerType.Keyboard:
                        Text_Instructions.text = "Press a keyboard button...";
                        break;
                    case ControllerType.Joystick:
                        Text_Instructions.text = "Press a joystick axis/button...";
                        break;
                }
                Text_Instructions.gameObject.SetActive(true);
            }
        }
    }

    public override void OnBackButtonPressed()
    {
        // Back follows the panel stack: a settings panel returns to the chooser with its button
        // reselected, and the chooser itself leaves for the main menu. Input is dropped during
        // lerps and during joystick assignment.
        if (ch_LerpPanel_SettingsSelect.IsRunning || ch_LerpPanel_GraphicsSettings.IsRunning || ch_LerpPanel_ControlSettings.IsRunning)
            return;

        if (assigningJoystick)
            return;

        if (Panel_ControlSettings.IsShown())
        {
            // Leaving the controls page is blocked while a remap is running. Escape in Update
            // cancels the remap instead.
            if (lastSelectedActionBindingButton != null && lastSelectedActionBindingButton.IsBusy)
                return; // Do nothing when remapping

            ch_LerpPanel_ControlSettings = Panel_ControlSettings.DoLerp(LerpType.Out);
            ch_LerpPanel_SettingsSelect = Panel_SettingsSelect.DoLerp(LerpType.In);
            SelectedButton = Button_Select_Controls;
        }
        else if (Panel_GraphicsSettings.IsShown())
        {
            ch_LerpPanel_GraphicsSettings = Panel_GraphicsSettings.DoLerp(LerpType.Out);
            ch_LerpPanel_SettingsSelect = Panel_SettingsSelect.DoLerp(LerpType.In);
            SelectedButton = Button_Select_Graphics;
        }
        else if (Panel_SettingsSelect.IsShown())
        {
            ch_LerpPanel_SettingsSelect = Panel_SettingsSelect.DoLerp(LerpType.Out);
            // This screen transitions out to the center while the main menu comes in from the
            // right.
            UIManager.Instance.BeginTransition(UIScreenType.Settings, TransitionType.Out, TransitionDirection.Center);
            UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.In, TransitionDirection.Right);
        }

        // The Cancel sound plays on every back press that passes the guards, even when no panel
        // reports being shown.
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);
    }

    public override void OnNavigation(NavigationDirection dir)
    {
        // Navigation is blocked during panel lerps and joystick assignment. Otherwise UIScreen
        // moves the selection.
        if (ch_LerpPanel_SettingsSelect.IsRunning || ch_LerpPanel_GraphicsSettings.IsRunning || ch_LerpPanel_ControlSettings.IsRunning)
            return;

        if (assigningJoystick)
            return;

        base.OnNavigation(dir);
    }

    #endregion

    //----------------------------------------------------------------------------------------------------------------------------

    #region Control Settings

    private void ControlsScreen_SetPlayerIndex(int playerIndex)
    {
        // The clamp keeps the player in 1..4; for example, Next on Player 4 gives 5, which clamps
        // back to 4. The keyboard Restart button is selectable only for Player 1, which matches
        // ControlsScreen_RefreshActionBindingTexts binding it to player 1 every time.
        selectedPlayerIndex = Mathf.Clamp(playerIndex, 1, 4);
        ControlsScreen_RefreshActionBindingTexts();
        ControlsScreen_RefreshControllerVibrationText();

        Text_PlayerIndex.text = "Player " + selectedPlayerIndex;

        Button_Keyboard_Restart.IsSelectable = (selectedPlayerIndex == 1);

        ControlsScreen_UpdateAssignedJoystickText();
        // The joystick binding buttons become selectable or not depending on whether the new
        // player has a joystick.
        ControlsScreen_RefreshActionBindingButtonsSelectability();
    }

    private void ControlsScreen_UpdateAssignedJoystickText()
    {
        // Shows only the first joystick of the selected Rewired player, at player index minus one.
        // A player with no joystick reads None.
        Joystick assignedJoystick = ReInput.players.GetPlayer(selectedPlayerIndex - 1).controllers.Joysticks.FirstOrDefault();
        Text_AssignedJoystick.text = "Assigned joystick:\n" + (assignedJoystick == null ? "None" : assignedJoystick.name);
    }

    private void ControlsScreen_RefreshActionBindingTexts()
    {
        foreach (UIButtonActionBinding b in UIButtons_ActionBinding)
        {
            // Each button is pointed at the selected player before its text is refreshed. The
            // keyboard Restart binding is then forced back to player 1, whichever player is
            // selected.
            b.PlayerIndex = selectedPlayerIndex;
            if (b.ActionName == "Restart" && b.controllerType == ControllerType.Keyboard)
                b.PlayerIndex = 1; // Exception - P2-P4 cannot reset
            b.RefreshActionElementText();
        }
    }

    private void ControlsScreen_RefreshControllerVibrationText()
    {
        bool vibrationEnabled = false;
        // Player numbers outside 1..4 match no case and show OFF.
        switch (selectedPlayerIndex)
        {
            case 1: vibrationEnabled = SaveLoad.Settings_ControllerVibration_P1; break;
            case 2: vibrationEnabled = SaveLoad.Settings_ControllerVibration_P2; break;
            case 3: vibrationEnabled = SaveLoad.Settings_ControllerVibration_P3; break;
            case 4: vibrationEnabled = SaveLoad.Settings_ControllerVibration_P4; break;
        }
        Button_ControllerVibration.Text.text = "Vibration: " + (vibrationEnabled ? "ON" : "OFF");
    }

    private void ControlsScreen_RefreshActionBindingButtonsSelectability()
    {
        // A joystick counts as assigned when the selected Rewired player owns at least one. Only
        // joystick-type binding buttons change here; keyboard ones keep their selectability.
        bool joystickAssigned = ReInput.players.GetPlayer(selectedPlayerIndex - 1).controllers.Joysticks.Count() > 0;

        foreach (UIButtonActionBinding actionBindingButton in UIButtons_ActionBinding.Where(b => b.controllerType == ControllerType.Joystick))
        {
            actionBindingButton.IsSelectable = joystickAssigned;
        }

        ControlsScreen_RefreshActionBindingTexts();
    }

    private void ControlsScreen_OnJoystickChanged()
    {
        // Runs when any joystick connects or disconnects, for any player, but only the player
        // currently selected on the page is checked.
        bool hasJoystick = ReInput.players.GetPlayer(selectedPlayerIndex - 1).controllers.joystickCount > 0;

        // Refresh assigned joystick UI text
        ControlsScreen_UpdateAssignedJoystickText();

        // If mid-remapping for a joystick button, cancel remapping (if was sudden removal)
        if (lastSelectedActionBindingButton != null && !hasJoystick && lastSelectedActionBindingButton.controllerType == ControllerType.Joystick && lastSelectedActionBindingButton.IsBusy)
        {
            // A joystick remap still waiting for input is cancelled when the selected player no
            // longer has a joystick. Keyboard remaps carry on.
            lastSelectedActionBindingButton.CancelRemapping();
        }

        // Refresh joystick bindings selectability
        ControlsScreen_RefreshActionBindingButtonsSelectability();

        // If highlighted button is joystick-based, move up to keyboard
        if (SelectedButton is UIButtonActionBinding && !hasJoystick && ((UIButtonActionBinding)SelectedButton).controllerType == ControllerType.Joystick)
        {
            // If selection sits on a joystick binding that has just become unselectable, it moves
            // to the keyboard Roll Left button.
            SelectedButton = Button_Keyboard_RollLeft;
        }
    }

    private void ControlsScreen_OnRemapEnd()
    {
        // Called by the button's remap end event. It hides the prompt and unregisters itself, so
        // the next remap adds a single fresh listener.
        Text_Instructions.gameObject.SetActive(false);
        lastSelectedActionBindingButton.Event_OnRemapEnd.RemoveListener(ControlsScreen_OnRemapEnd);
    }
    
    #endregion

    //----------------------------------------------------------------------------------------------------------------------------

    #region Graphics Settings

    private void SetUI_Resolution(Resolution resolution)
    {
        // The label is width x height plus refresh rate, for example 1920x1080, 60 Hz.
        Setting_Resolution.TextValue = resolution.width + "x" + resolution.height + ", " + resolution.refreshRate + " Hz";
    }

    private void SetUI_Fullscreen(bool isFullscreen)
    {
        Setting_Fullscreen.TextValue = isFullscreen ? "Yes" : "No";
    }

    private void SetUI_AntialiasingLevel(int XTimes)
    {
        // Only 0, 2, 4 and 8 set a label. For 1, 3 or any other value, the row keeps its previous
        // text.
        switch (XTimes)
        {
            case 0:
                Setting_Antialiasing.TextValue = "Off";
                break;
            case 1:
            case 3:
                break;
            case 2:
                Setting_Antialiasing.TextValue = "2x";
                break;
            case 4:
                Setting_Antialiasing.TextValue = "4x";
                break;
            case 8:
                Setting_Antialiasing.TextValue = "8x";
                break;
        }
    }

    private void SetUI_VSync(int vsyncCount)
    {
        // Values other than 0 and 1 leave the label unchanged. The frame limit row is redrawn
        // afterwards because its text depends on V-sync.
        switch (vsyncCount)
        {
            case 0:
                Setting_VSync.TextValue = "Off";
                break;
            case 1:
                Setting_VSync.TextValue = "On";
                break;
        }

        SetUI_FrameLimit(settings_gfx_framelimit);
    }

    private void SetUI_FrameLimit(int fps)
    {
        // Later checks override earlier ones. For example, 60 gives 60 fps and 0 gives Off, and
        // any value reads V-sync while settings_gfx_vsync is nonzero.
        Setting_FrameLimit.TextValue = fps + " fps";

        if (fps < 30)
            Setting_FrameLimit.TextValue = "Off";

        if (settings_gfx_vsync != 0)
            Setting_FrameLimit.TextValue = "V-sync";

    }

    private void SetUI_ShadowQuality(ShadowQualitySetting qualityLevel)
    {
        // Values without a case leave the label unchanged.
        switch (qualityLevel)
        {
            case ShadowQualitySetting.Off:
                Setting_ShadowQuality.TextValue = "Off";
                break;
            case ShadowQualitySetting.Low:
                Setting_ShadowQuality.TextValue = "Low";
                break;
            case ShadowQualitySetting.Medium:
                Setting_ShadowQuality.TextValue = "Medium";
                break;
            case ShadowQualitySetting.High:
                Setting_ShadowQuality.TextValue = "High";
                break;
            case ShadowQualitySetting.VeryHigh:
                Setting_ShadowQuality.TextValue = "Very High";
                break;
        }
    }

    private void SetUI_ShadowResolution(ShadowResolution shadowResolution)
    {
        // Covers the four members of Unity's ShadowResolution; any other value leaves the label as
        // it was.
        switch (shadowResolution)
        {
            case ShadowResolution.Low:
                Setting_ShadowResolution.TextValue = "Low";
                break;
            case ShadowResolution.Medium:
                Setting_ShadowResolution.TextValue = "Medium";
                break;
            case ShadowResolution.High:
                Setting_ShadowResolution.TextValue = "High";
                break;
            case ShadowResolution.VeryHigh:
                Setting_ShadowResolution.TextValue = "Very High";
                break;
        }
    }

    private void SetUI_AmbientOcclusion(bool AO_on)
    {
        Setting_AmbientOcclusion.TextValue = AO_on ? "On" : "Off";
        // Besides setting the label, every active AmplifyOcclusionEffect in the loaded scenes is
        // enabled or disabled to match, so the change is visible at once.
        foreach (AmplifyOcclusionEffect effect in FindObjectsOfType<AmplifyOcclusionEffect>())
            effect.enabled = AO_on;
    }

    private void SetUI_VolumeMusic(float volume)
    {
        // Integer percentages arrive converted to float and are shown as, for example, 70%.
        Setting_VolumeMusic.TextValue = volume + "%";
    }

    private void SetUI_VolumeSound(float volume)
    {
        Setting_VolumeSound.TextValue = volume + "%";
    }

    #endregion

    //----------------------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Increment setting of 'type' by one step. Automatically plays UI sound event depending on how successful the activity is.
    /// </summary>
    public void IncrementSetting(SettingsType type)
    {
        // Used to decide which UI sound event to trigger
        bool success = true;

        // Each case changes one working field, updates its row and copies the value to SaveLoad. A
        // case already at its top sets success to false, which only chooses the Error sound. The
        // settings are still applied and saved after the switch either way.
        switch (type)
        {
            case SettingsType.Resolution:
                // At the last entry of Screen.resolutions nothing changes. Otherwise the next
                // entry is shown, stored in SaveLoad and applied immediately with the current
                // fullscreen flag.
                if (settings_gfx_resolutionIndex == Screen.resolutions.Count() - 1)
                {
                    success = false; // (Maximum resolution)
                }
                else
                {
                    settings_gfx_resolutionIndex = Mathf.Clamp(settings_gfx_resolutionIndex + 1, 0, Screen.resolutions.Length);
                    Resolution res = Screen.resolutions[settings_gfx_resolutionIndex];
                    SetUI_Resolution(res);
                    SaveLoad.Settings_ScreenWidth = res.width;
                    SaveLoad.Settings_ScreenHeight = res.height;
                    SaveLoad.Settings_RefreshRate = res.refreshRate;
                    Screen.SetResolution(res.width, res.height, settings_gfx_fullscreen, res.refreshRate);
                }
                break;
            case SettingsType.Fullscreen:
                // Fullscreen has two states: Next always turns it on, and the Error sound plays if
                // it was already on.
                if (settings_gfx_fullscreen) // (Maximum fullscreen)
                {
                    success = false;
                }
                settings_gfx_fullscreen = true;
                SetUI_Fullscreen(settings_gfx_fullscreen);
                SaveLoad.Settings_Fullscreen = settings_gfx_fullscreen;
                
                break;
            case SettingsType.Antialiasing:
                // Antialiasing steps 0 to 2 to 4 to 8. At 8 it stays put and reports failure,
                // while 1 or 3 are left as they are and count as success. The clamp then bounds
                // the value to 0..8.
                switch (settings_gfx_antialiasing)
                {
                    case 0:
                        settings_gfx_antialiasing = 2;
                        break;
                    case 1:
                    case 3:
                        break;
                    case 2:
                        settings_gfx_antialiasing = 4;
                        break;
                    case 4:
                        settings_gfx_antialiasing = 8;
                        break;
                    case 8:
                        success = false;
                        break;
                }
                settings_gfx_antialiasing = Mathf.Clamp(settings_gfx_antialiasing, 0, 8);
                SetUI_AntialiasingLevel(settings_gfx_antialiasing);
                SaveLoad.Settings_Antialiasing = settings_gfx_antialiasing;
                break;
            case SettingsType.VSync:
                // V-sync goes from 0 to 1, and the clamp keeps it at 1 when it is already on.
                // SetUI_VSync also redraws the frame limit row so that it reads V-sync.
                if (settings_gfx_vsync == 1) // (Maximum VSync)
                {
                    success = false;
                }
                settings_gfx_vsync = Mathf.Clamp(settings_gfx_vsync + 1, 0, 1);
                SetUI_VSync(settings_gfx_vsync);
                SaveLoad.Settings_VSync = settings_gfx_vsync;
                break;
            case SettingsType.FrameLimit:
                // The frame limit can't change while V-sync is on. Otherwise it advances along the
                // fixed ladder up to 240; for example, 144 becomes 240, and a further press plays
                // Error.
                if (settings_gfx_vsync != 0) // (Cannot select when V-sync is enabled)
                {
                    success = false;
                }
                else if (settings_gfx_framelimit == 240) // (Maximum frame limit)
                {
                    success = false;
                }
                else
                {
                    // A value not on the ladder, such as 50, matches no case and is saved
                    // unchanged.
                    switch (settings_gfx_framelimit)
                    {
                        case 0:
                            settings_gfx_framelimit = 30;
                            break;
                        case 30:
                            settings_gfx_framelimit = 60;
                            break;
                        case 60:
                            settings_gfx_framelimit = 75;
                            break;
                        case 75:
                            settings_gfx_framelimit = 90;
                            break;
                        case 90:
                            settings_gfx_framelimit = 100;
                            break;
                        case 100:
                            settings_gfx_framelimit = 120;
                            break;
                        case 120:
                            settings_gfx_framelimit = 144;
                            break;
                        case 144:
                            settings_gfx_framelimit = 240;
                            break;
                    }
                    SetUI_FrameLimit(settings_gfx_framelimit);
                    SaveLoad.Settings_FrameLimit = settings_gfx_framelimit;
                }
                break;
            case SettingsType.ShadowQuality:
                // The top value is the number of enum names minus one, which assumes the enum's
                // values run 0, 1, 2 and so on without gaps. The clamp keeps the top value when
                // the setting is already there.
                int shadowQualityEnumValue_Max = Enum.GetNames(typeof(ShadowQualitySetting)).Length - 1; // We have to subtract by one to stop at max quality (Enum index starts at 0)
                if ((int)settings_gfx_ShadowQuality == shadowQualityEnumValue_Max)
                    success = false;
                settings_gfx_ShadowQuality = (ShadowQualitySetting)Mathf.Clamp((int)settings_gfx_ShadowQuality + 1, 0, shadowQualityEnumValue_Max);
                SetUI_ShadowQuality(settings_gfx_ShadowQuality);
                SaveLoad.Settings_ShadowQuality = settings_gfx_ShadowQuality;
                break;
            case SettingsType.ShadowResolution:
                // Same scheme for Unity's ShadowResolution, whose four names from Low to VeryHigh
                // give a top value of 3.
                int shadowResolutionEnumValue_Max = Enum.GetNames(typeof(ShadowResolution)).Length - 1; // We have to subtract by one to stop at max shadow resolution (Enum index starts at 0)
                if ((int)settings_gfx_ShadowResolution == shadowResolutionEnumValue_Max)
                    success = false;
                settings_gfx_ShadowResolution = (ShadowResolution)Mathf.Clamp((int)settings_gfx_ShadowResolution + 1, 0, shadowResolutionEnumValue_Max);
                SetUI_ShadowResolution(settings_gfx_ShadowResolution);
                SaveLoad.Settings_ShadowResolution = settings_gfx_ShadowResolution;
                break;
            case SettingsType.AmbientOcclusion:
                // Next always turns ambient occlusion on and enables the scene's occlusion
                // effects. The Error sound plays only if it was already on.
                if (settings_gfx_AmbientOcclusion) // (Maximum ambient occlusion)
                {
                    success = false;
                }
                settings_gfx_AmbientOcclusion = true;
                SetUI_AmbientOcclusion(settings_gfx_AmbientOcclusion);
                SaveLoad.Settings_AmbientOcclusion = settings_gfx_AmbientOcclusion;
                break;
            case SettingsType.VolumeMusic:
                // Volume rises by 10 up to 100. For example, 95 + 10 = 105 is clamped to 100, and
                // a press at exactly 100 plays Error.
                if (settings_gfx_VolumeMusic == 100) // (Maximum volume)
                {
                    success = false;
                }
                settings_gfx_VolumeMusic = Mathf.Clamp(settings_gfx_VolumeMusic + 10, 0, 100);
                SetUI_VolumeMusic(settings_gfx_VolumeMusic);
                SaveLoad.Settings_VolumeMusic = settings_gfx_VolumeMusic;
                break;
            case SettingsType.VolumeSound:
                // Sound volume uses the same 10-step scheme and bounds as music.
                if (settings_gfx_VolumeSound == 100) // (Maximum volume)
                {
                    success = false;
                }
                settings_gfx_VolumeSound = Mathf.Clamp(settings_gfx_VolumeSound + 10, 0, 100);
                SetUI_VolumeSound(settings_gfx_VolumeSound);
                SaveLoad.Settings_VolumeSound = settings_gfx_VolumeSound;
                break;
        }

        // Apply settings
        SaveLoad.ApplySettings();

        // Save settings
        SaveLoad.Save(SBMFileType.Settings);

        // Play UI sound
        UIManager.Instance.PlayUISoundEffect(success ? UISoundEffect.Submit : UISoundEffect.Error);
    }

    /// <summary>
    /// Decrement setting of 'type' by one step. Automatically plays UI sound event depending on how successful the activity is.
    /// </summary>
    public void DecrementSetting(SettingsType type)
    {
        // Counterpart of IncrementSetting: each case steps down one notch and reports failure at
        // the bottom. In every case the settings are still applied and saved before the Submit or
        // Error sound plays.
        bool success = true;

        switch (type)
        {
            case SettingsType.Resolution:
                // At index 0 nothing changes. Otherwise the previous entry is shown, stored and
                // applied with the current fullscreen flag.
                if (settings_gfx_resolutionIndex == 0)
                {
                    success = false; // (Minimum resolution)
                }
                else
                {
                    settings_gfx_resolutionIndex = Mathf.Clamp(settings_gfx_resolutionIndex - 1, 0, Screen.resolutions.Length);
                    Resolution resolution = Screen.resolutions[settings_gfx_resolutionIndex];
                    SetUI_Resolution(resolution);
                    SaveLoad.Settings_ScreenWidth = resolution.width;
                    SaveLoad.Settings_ScreenHeight = resolution.height;
                    SaveLoad.Settings_RefreshRate = resolution.refreshRate;
                    Screen.SetResolution(resolution.width, resolution.height, settings_gfx_fullscreen, resolution.refreshRate);
                }
                break;
            case SettingsType.Fullscreen:
                // Prev always turns fullscreen off, with Error if it was already off.
                if (settings_gfx_fullscreen == false) // (Minimum fullscreen)
                {
                    success = false;
                }
                settings_gfx_fullscreen = false;
                SetUI_Fullscreen(settings_gfx_fullscreen);
                SaveLoad.Settings_Fullscreen = settings_gfx_fullscreen;
                break;
            case SettingsType.Antialiasing:
                // Antialiasing steps 8 to 4 to 2 to 0. At 0 it reports failure, and 1 or 3 stay
                // unchanged.
                switch (settings_gfx_antialiasing)
                {
                    case 0:
                        success = false;
                        break;
                    case 1:
                    case 3:
                        break;
                    case 2:
                        settings_gfx_antialiasing = 0;
                        break;
                    case 4:
                        settings_gfx_antialiasing = 2;
                        break;
                    case 8:
                        settings_gfx_antialiasing = 4;
                        break;
                }
                settings_gfx_antialiasing = Mathf.Clamp(settings_gfx_antialiasing, 0, 8);
                SetUI_AntialiasingLevel(settings_gfx_antialiasing);
                SaveLoad.Settings_Antialiasing = settings_gfx_antialiasing;
                break;
            case SettingsType.VSync:
                // From 0 the clamp keeps V-sync off and Error plays. Turning V-sync off lets the
                // frame limit row show its own value again.
                if (settings_gfx_vsync == 0) // (Minimum VSync)
                {
                    success = false;
                }
                settings_gfx_vsync = Mathf.Clamp(settings_gfx_vsync - 1, 0, 1);
                SetUI_VSync(settings_gfx_vsync);
                SaveLoad.Settings_VSync = settings_gfx_vsync;
                break;
            case SettingsType.FrameLimit:
                // Blocked while V-sync is on. Otherwise the ladder goes down, for example from 30
                // to 0, and a press at 0 (shown as Off) plays Error.
                if (settings_gfx_vsync != 0) // (Cannot select when V-sync is enabled)
                {
                    success = false;
                }
                else if(settings_gfx_framelimit == 0) // (Minimum frame limit)
                {
                    success = false;
                }
                else
                {
                    switch (settings_gfx_framelimit)
                    {
                        case 240:
                            settings_gfx_framelimit = 144;
                            break;
                        case 144:
                            settings_gfx_framelimit = 120;
                            break;
                        case 120:
                            settings_gfx_framelimit = 100;
                            break;
                        case 100:
                            settings_gfx_framelimit = 90;
                            break;
                        case 90:
                            settings_gfx_framelimit = 75;
                            break;
                        case 75:
                            settings_gfx_framelimit = 60;
                            break;
                        case 60:
                            settings_gfx_framelimit = 30;
                            break;
                        case 30:
                            settings_gfx_framelimit = 0;
                            break;
                    }
                    SetUI_FrameLimit(settings_gfx_framelimit);
                    SaveLoad.Settings_FrameLimit = settings_gfx_framelimit;
                }
                break;
            case SettingsType.ShadowQuality:
                // Checked against 0 rather than a named member. Subtracting one from 0 gives -1,
                // which the clamp returns to 0.
                if ((int)settings_gfx_ShadowQuality == 0)
                    success = false;
                settings_gfx_ShadowQuality = (ShadowQualitySetting)Mathf.Clamp((int)settings_gfx_ShadowQuality - 1, 0, Enum.GetNames(typeof(ShadowQualitySetting)).Length - 1);
                SetUI_ShadowQuality(settings_gfx_ShadowQuality);
                SaveLoad.Settings_ShadowQuality = settings_gfx_ShadowQuality;
                break;
            case SettingsType.ShadowResolution:
                // Low is value 0 in Unity's ShadowResolution, so it is the bottom step, and the
                // clamp keeps it there.
                if (settings_gfx_ShadowResolution == ShadowResolution.Low)
                    success = false; // (Enum index starts at 0)
                settings_gfx_ShadowResolution = (ShadowResolution)Mathf.Clamp((int)settings_gfx_ShadowResolution - 1, 0, Enum.GetNames(typeof(ShadowResolution)).Length - 1);
                SetUI_ShadowResolution(settings_gfx_ShadowResolution);
                SaveLoad.Settings_ShadowResolution = settings_gfx_ShadowResolution;
                break;
            case SettingsType.AmbientOcclusion:
                // Prev always turns ambient occlusion off, which also disables the scene's
                // occlusion effects through SetUI_AmbientOcclusion.
                if (settings_gfx_AmbientOcclusion == false) // (Minimum ambient occlusion)
                {
                    success = false;
                }
                settings_gfx_AmbientOcclusion = false;
                SetUI_AmbientOcclusion(settings_gfx_AmbientOcclusion);
                SaveLoad.Settings_AmbientOcclusion = settings_gfx_AmbientOcclusion;
                break;
            case SettingsType.VolumeMusic:
                // Volume falls by 10 down to 0. For example, 5 - 10 = -5 is clamped to 0.
                if (settings_gfx_VolumeMusic == 0) // (Minimum volume)
                {
                    success = false;
                }
                settings_gfx_VolumeMusic = Mathf.Clamp(settings_gfx_VolumeMusic - 10, 0, 100);
                SetUI_VolumeMusic(settings_gfx_VolumeMusic);
                SaveLoad.Settings_VolumeMusic = settings_gfx_VolumeMusic;
                break;
            case SettingsType.VolumeSound:
                // Sound volume uses the same 10-step scheme and bounds as music.
                if (settings_gfx_VolumeSound == 0) // (Minimum volume)
                {
                    success = false;
                }
                settings_gfx_VolumeSound = Mathf.Clamp(settings_gfx_VolumeSound - 10, 0, 100);
                SetUI_VolumeSound(settings_gfx_VolumeSound);
                SaveLoad.Settings_VolumeSound = settings_gfx_VolumeSound;
                break;
        }

        // Apply settings
        SaveLoad.ApplySettings();

        // Save settings
        SaveLoad.Save(SBMFileType.Settings);

        // Play UI sound
        UIManager.Instance.PlayUISoundEffect(success ? UISoundEffect.Submit : UISoundEffect.Error);
    }
}
