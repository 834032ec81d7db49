/*
 * Keeps one persistent UI controller alive across scene loads. It owns every menu and game-mode
 * screen, merges menu input from Rewired players 0 to 3 each frame and passes it to the screen
 * currently shown. It also drives screen slides, black fades and scene changes through MEC
 * coroutines. A scene change goes through FadeOutToScene, which fades to black, hides every screen
 * and loads the scene; the sceneLoaded callback then resets time scale, slides in the right screen
 * and fades back in. Input is ignored while the current screen moves or a fade runs, and the pause
 * flag, time scale and PauseAllowed are kept together here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using Rewired;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SBM.UI.Screens;

/// <summary>
/// Direction of motion during a slide: Left means the screen travels leftward, entering from +width
/// or leaving toward -width; Center keeps both ends at the origin, so only Transition_T animates.
/// </summary>
public enum TransitionDirection
{
    Left,
    Right,
    Up,
    Down,
    Center
}

public enum TransitionState
{
    Idle,
    TransitioningIn,
    TransitioningOut
}

public enum TransitionType
{
    In,
    Out
}

public enum NavigationDirection
{
    Up,
    Down,
    Left,
    Right
}

public enum UIScreenType
{
    StartScreen,
    MainMenu,
    Settings,
    Quit,
    StoryWorldSelect,
    /// <summary>
    /// LevelSelect has the same value as StoryWorldSelect, so ScreenFromType maps both to the story
    /// world select screen.
    /// </summary>
    LevelSelect = StoryWorldSelect,
    PartyMode,
    GameMode_Story,
    GameMode_Basketball,
    GameMode_Deathmatch,
    GameMode_CarrotGrab,
}

public enum UISoundEffect
{
    None,
    Submit,
    Cancel,
    Move,
    Invalid,
    /// <summary>
    /// Error has the same value as Invalid, so it plays SE_Invalid.
    /// </summary>
    Error = Invalid,
    SBM_Scream
}

/// <summary>
/// Expects an AudioSource on the same GameObject and all its UIScreen objects as children, inactive
/// ones included, because Awake collects both from there.
/// </summary>
public class UIManager : MonoBehaviour {

    [Header("Screen Transitions")]
    [SerializeField]
    private UIScreen CurrentScreen;
    /// <summary>
    /// Seconds of unscaled time, so slides still run while Time.timeScale is 0.
    /// </summary>
    public float DefaultScreenTransitionDuration = 0.6f;
    /// <summary>
    /// Read on each Menu load: StartScreen slides up from below, any other value appears centered.
    /// It is not reset after use, so it keeps applying to later menu loads until set again.
    /// </summary>
    public UIScreenType ScreenToDisplayOnNextSceneLoad;
    /// <summary>
    /// Handles of the latest slide-in and slide-out; each new BeginTransition of that type
    /// overwrites its handle without stopping the earlier run.
    /// </summary>
    CoroutineHandle ch_screenTransitioningIn;
    CoroutineHandle ch_screenTransitioningOut;

    [Header("Screen Fade")]
    [SerializeField] private float ScreenFadeTime = 0.5f;
    [SerializeField] private Image ScreenFadeImage;
    CoroutineHandle ch_screenFade;
    CoroutineHandle ch_fadingOutToScene;
    /// <summary>
    /// True while a fade coroutine runs, and also while the overlay holds any colour other than
    /// transparent black, so an overlay left dark after a fade-out keeps this true and blocks
    /// pausing until a fade-in ends.
    /// </summary>
    public bool ScreenIsFading
    {
        get
        {
            return ch_screenFade.IsRunning || ScreenFadeImage.color != new Color(0f, 0f, 0f, 0f);
        }
    }
    /// <summary>
    /// True from FadeOutToScene until the asynchronous load reports done.
    /// </summary>
    public bool FadingOutToScene
    {
        get
        {
            return ch_fadingOutToScene.IsRunning;
        }
    }

    [Header("UI Screens - Main Menu")]
    [SerializeField]
    private UIScreen Screen_MainMenu_Start;
    [SerializeField]
    private UIScreen Screen_MainMenu_Main;
    [SerializeField]
    private UIScreen Screen_MainMenu_Quit;
    [SerializeField]
    private UIScreen Screen_MainMenu_Settings;
    [SerializeField]
    private UIScreen Screen_MainMenu_StoryWorldSelect;
    [SerializeField]
    private UIScreen Screen_MainMenu_PartyMode;
    /// <summary>
    /// Filled once in Awake; used to hide every screen and to let each one re-cache scene objects
    /// on every load.
    /// </summary>
    private List<UIScreen> AllScreens;

    /// <summary>
    /// Prevents restarting the main menu theme with its intro once the menu has been loaded before.
    /// </summary>
    private bool menuLoadedOnce;

    [Header("UI Screens - Game modes")]

    [SerializeField] private UIScreen Screen_StoryMode;
    [SerializeField] private UIScreen Screen_Deathmatch;
    [SerializeField] private UIScreen Screen_Basketball;
    [SerializeField] private UIScreen Screen_CarrotGrab;

    [Header("Colors")]

    [SerializeField] private Color[] WorldColors;
    public Color LockedLevelColor;

    [Header("Player Head Icons")]

    [SerializeField] private Texture2D[] PlayerHeadIcons;

    [Header("UI Sound Effects")]

    [SerializeField]
    private AudioClip SE_Submit;
    [SerializeField]
    private AudioClip SE_Cancel;
    [SerializeField]
    private AudioClip SE_Move;
    [SerializeField]
    private AudioClip SE_Invalid;
    [SerializeField]
    private AudioClip SE_SBM_Scream;
    AudioSource audioSource;

    #region Singleton

    private static UIManager _instance;

    /// <summary>
    /// Searches the scene on first access, or again once the cached object has been destroyed,
    /// since Unity's == null is true for destroyed objects.
    /// </summary>
    public static UIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(UIManager)) as UIManager;
            }

            return _instance;
        }
    }

    /// <summary>
    /// Count() includes this object, so a second UIManager, such as the one a Menu scene brings
    /// when the persistent one already exists, destroys itself and only the first survives and
    /// persists.
    /// </summary>
    private void Awake()
    {
        if (FindObjectsOfType<UIManager>().Count() > 1)
        {
            // Destroyed at once, so the duplicate never reaches Start, where it would subscribe to
            // sceneLoaded a second time.
            DestroyImmediate(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        Cursor.visible = false;

        if (!SaveLoad.Loaded)
            SaveLoad.LoadAll();

        audioSource = GetComponent<AudioSource>();
        AllScreens = GetComponentsInChildren<UIScreen>(true).ToList();
        // The start screen is current from the first frame, so Update has a screen to read before
        // any transition finishes.
        CurrentScreen = Screen_MainMenu_Start;
    }

    #endregion

    /// <summary>
    /// Subscribes for later loads and runs the handler once by hand for the scene already open.
    /// OnSceneLoaded reads the active scene rather than its scene argument, so the value passed
    /// here only fills the parameter.
    /// </summary>
    void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        OnSceneLoaded(SceneManager.GetSceneByPath("Menu"), LoadSceneMode.Single);
    }


    /// <summary>
    /// Input from the four players is ORed, so a press by several players in one frame counts once.
    /// For each pressed action the public delegate fires first, then the current screen's handler;
    /// several actions in one frame are handled in the order up, down, left, right, submit, cancel,
    /// pause.
    /// </summary>
    void Update()
    {
        if (CurrentScreen.transitionState != TransitionState.Idle || ch_screenFade.IsRunning)
            return;

        bool accepting_Up = false, accepting_Down = false,
             accepting_Left = false, accepting_Right = false,
             accepting_Submit = false, accepting_Cancel = false,
             accepting_Pause = false;

        for (int i = 0; i < 4; i++)
        {
            var p = ReInput.players.GetPlayer(i);

            if (p.GetButtonDown("Menu_Up")) accepting_Up = true;
            if (p.GetButtonDown("Menu_Down")) accepting_Down = true;
            if (p.GetButtonDown("Menu_Left")) accepting_Left = true;
            if (p.GetButtonDown("Menu_Right")) accepting_Right = true;

            if (p.GetButtonDown("Menu_Submit")) accepting_Submit = true;
            if (p.GetButtonDown("Menu_Cancel")) accepting_Cancel = true;

            if (p.GetButtonDown("Pause")) accepting_Pause = true;
        }

        if (accepting_Up)
        {
            OnNavigationButtonPressed?.Invoke(NavigationDirection.Up);
            CurrentScreen.OnNavigation(NavigationDirection.Up);
        }
        if (accepting_Down)
        {
            OnNavigationButtonPressed?.Invoke(NavigationDirection.Down);
            CurrentScreen.OnNavigation(NavigationDirection.Down);
        }
        if (accepting_Left)
        {
            OnNavigationButtonPressed?.Invoke(NavigationDirection.Left);
            CurrentScreen.OnNavigation(NavigationDirection.Left);
        }
        if (accepting_Right)
        {
            OnNavigationButtonPressed?.Invoke(NavigationDirection.Right);
            CurrentScreen.OnNavigation(NavigationDirection.Right);
        }
        if (accepting_Submit)
        {
            OnSubmitButtonPressed?.Invoke();
            CurrentScreen.OnSubmitButtonPressed();
        }
        if (accepting_Cancel)
        {
            OnBackButtonPressed?.Invoke();
            CurrentScreen.OnBackButtonPressed();
        }

        // Pause toggles only when PauseAllowed; PauseGame and ResumeGame then apply their own
        // checks and may ignore the press.
        if (accepting_Pause && PauseAllowed)
        {
            if (gamePaused)
                ResumeGame();
            else
                PauseGame();
        }
    }

    /// <summary>
    /// Every named value maps to a serialized screen; a value outside the enum returns null.
    /// </summary>
    private UIScreen ScreenFromType(UIScreenType type)
    {
        UIScreen screen = null;
        switch (type)
        {
            case UIScreenType.StartScreen:
                screen = Screen_MainMenu_Start;
                break;

            case UIScreenType.MainMenu:
                screen = Screen_MainMenu_Main;
                break;

            case UIScreenType.Settings:
                screen = Screen_MainMenu_Settings;
                break;

            case UIScreenType.Quit:
                screen = Screen_MainMenu_Quit;
                break;

            case UIScreenType.StoryWorldSelect:
                screen = Screen_MainMenu_StoryWorldSelect;
                break;

            case UIScreenType.PartyMode:
                screen = Screen_MainMenu_PartyMode;
                break;

            case UIScreenType.GameMode_Story:
                screen = Screen_StoryMode;
                break;

            case UIScreenType.GameMode_Deathmatch:
                screen = Screen_Deathmatch;
                break;

            case UIScreenType.GameMode_Basketball:
                screen = Screen_Basketball;
                break;

            case UIScreenType.GameMode_CarrotGrab:
                screen = Screen_CarrotGrab;
                break;

            default:
                break;
        }

        return screen;
    }

    /// <summary>
    /// Runs after every scene load and once from Start. It resets time scale because PrepareFadeOut
    /// may have left it at 0, hides all screens, lets each re-cache objects of the new scene,
    /// slides in the screen for that scene, then fades in from black.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("UIManager: Loaded scene: " + SceneManager.GetActiveScene().name);
        // Saved here so _FadeOutToScene can copy it into PreviousSceneIndex before the next load.
        CurrentSceneIndex = SceneManager.GetActiveScene().buildIndex;

        //Reset timescale
        Time.timeScale = 1f;

        DeactivateAllScreens();
        foreach (var screen in AllScreens)
        {
            screen.CacheSceneObjects();
        }

        // The menu is recognised only by the exact scene name "Menu".
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            //menu scene loaded

            PauseAllowed = false;
            gamePaused = false;

            Time.timeScale = 1;
            Physics.autoSimulation = true;
            Physics.autoSyncTransforms = true;

            // StartScreen enters from -height and moves up; any other screen appears in place.
            if (ScreenToDisplayOnNextSceneLoad == UIScreenType.StartScreen)
            {
                BeginTransition(UIScreenType.StartScreen, TransitionType.In, TransitionDirection.Up);
            }
            else
            {
                BeginTransition(ScreenToDisplayOnNextSceneLoad, TransitionType.In, TransitionDirection.Center);
            }

            // Play the menu theme after the first frame.
            bool playIntro = !menuLoadedOnce;
            Timing.RunCoroutine(_PlayMenuMusicAfterFirstFrame(playIntro));
            menuLoadedOnce = true;
        }
        else
        {
            //game scene loaded

            if (GameManagerStory.Instance != null)
                BeginTransition(UIScreenType.GameMode_Story, TransitionType.In, TransitionDirection.Center);

            if (GameManagerDeathmatch.Instance != null)
                BeginTransition(UIScreenType.GameMode_Deathmatch, TransitionType.In, TransitionDirection.Center);

            if (GameManagerBasketball.Instance != null)
                BeginTransition(UIScreenType.GameMode_Basketball, TransitionType.In, TransitionDirection.Center);

            if (GameManagerCarrotGrab.Instance != null)
                BeginTransition(UIScreenType.GameMode_CarrotGrab, TransitionType.In, TransitionDirection.Center);
        }

        // The overlay starts opaque, so the slide-in begins hidden. Because Update checks
        // ch_screenFade, no menu input is read until this fade-in ends.
        ch_screenFade = Timing.RunCoroutine(_ScreenFade(TransitionType.In));
    }


    #region Screen Transitions

    /// <summary>
    /// Returns at once; the slide runs in a coroutine over DefaultScreenTransitionDuration. An In
    /// and an Out can run together, which is how one screen is swapped for another.
    /// </summary>
    public void BeginTransition(UIScreenType screenType, TransitionType transType, TransitionDirection transDir)
    {
        if (transType == TransitionType.In)
        {
            ch_screenTransitioningIn = Timing.RunCoroutine(_Transition(ScreenFromType(screenType), transType, transDir, DefaultScreenTransitionDuration));
        }

        if (transType == TransitionType.Out)
        {
            ch_screenTransitioningOut = Timing.RunCoroutine(_Transition(ScreenFromType(screenType), transType, transDir, DefaultScreenTransitionDuration));
        }
    }

    /// <summary>
    /// Same as the type-based overload, for callers that already hold the screen, such as
    /// CurrentScreen.
    /// </summary>
    public void BeginTransition(UIScreen screen, TransitionType transType, TransitionDirection transDir)
    {
        if (transType == TransitionType.In)
        {
            ch_screenTransitioningIn = Timing.RunCoroutine(_Transition(screen, transType, transDir, DefaultScreenTransitionDuration));
        }

        if (transType == TransitionType.Out)
        {
            ch_screenTransitioningOut = Timing.RunCoroutine(_Transition(screen, transType, transDir, DefaultScreenTransitionDuration));
        }
    }

    /// <summary>
    /// Moves the screen's anchoredPosition from start to end over duration seconds of unscaled
    /// time, setting Transition_T from 0 to 1 for In and from 1 to 0 for Out. In starts one full
    /// width or height away and ends at the origin; Out starts at the origin and ends offset.
    /// Example: In with Right on an 800-wide screen starts at (-800, 0) and moves right to (0, 0).
    /// </summary>
    IEnumerator<float> _Transition(UIScreen screen, TransitionType transType, TransitionDirection transDir, float duration)
    {
        //VERY IMPORTANT - IF THE SCREEN IS INACTIVE IN THE HIERARCHY, IT WILL NOT TRANSITION.
        //SO, WE NEED TO SET ACTIVE IN HIERARCHY BEFORE TRANSITIONING.
        screen.gameObject.SetActive(true);

        // Size is read after activation, so it reflects the active layout.
        RectTransform rt = screen.GetComponent<RectTransform>();
        float width = rt.rect.width;
        float height = rt.rect.height;

        Vector3 startPosition = Vector3.zero;
        Vector3 endPosition = Vector3.zero;

        if (transType == TransitionType.In)
        {
            switch (transDir)
            {
                case TransitionDirection.Left:
                    startPosition = new Vector3(width, 0f, 0f);
                    break;
                case TransitionDirection.Right:
                    startPosition = new Vector3(-width, 0f, 0f);
                    break;
                case TransitionDirection.Up:
                    startPosition = new Vector3(0f, -height, 0f);
                    break;
                case TransitionDirection.Down:
                    startPosition = new Vector3(0f, height, 0f);
                    break;
                case TransitionDirection.Center:
                    startPosition = Vector3.zero;
                    break;
                default:
                    break;
            }
            screen.transitionState = TransitionState.TransitioningIn;
            screen.OnTransitionInStart();
        }

        if (transType == TransitionType.Out)
        {
            switch (transDir)
            {
                case TransitionDirection.Left:
                    endPosition = new Vector3(-width, 0f, 0f);
                    break;
                case TransitionDirection.Right:
                    endPosition = new Vector3(width, 0f, 0f);
                    break;
                case TransitionDirection.Up:
                    endPosition = new Vector3(0f, height, 0f);
                    break;
                case TransitionDirection.Down:
                    endPosition = new Vector3(0f, -height, 0f);
                    break;
                case TransitionDirection.Center:
                    endPosition = Vector3.zero;
                    break;
                default:
                    break;
            }
            screen.transitionState = TransitionState.TransitioningOut;
            screen.OnTransitionOutStart();
        }

        // Places the screen at its start before the first frame, so an Out always begins from the
        // origin.
        rt.anchoredPosition = startPosition;

        float elapsed = 0.0f;
        // The loop exits only after the step where elapsed reaches duration, and that step has t
        // clamped to 1, so the last written position is always the end point.
        do
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            if (transType == TransitionType.In)
            {
                screen.Transition_T = Mathf.Clamp01(t);
            }
            if (transType == TransitionType.Out)
            {
                screen.Transition_T = Mathf.Clamp01(1f - t);
            }

            rt.anchoredPosition = Mathfx.Hermite(startPosition, endPosition, t);
            yield return Timing.WaitForOneFrame;
        } while (elapsed < duration);

        // CurrentScreen changes only here, so input reaches the new screen only after it has
        // arrived.
        if (transType == TransitionType.In)
        {
            CurrentScreen = screen;
            CurrentScreen.OnTransitionInEnd();
        }
        if (transType == TransitionType.Out)
        {
            screen.OnTransitionOutEnd();
            screen.gameObject.SetActive(false);
        }

        // Idle is set after the end callbacks have run.
        screen.transitionState = TransitionState.Idle;
    }

    IEnumerator<float> _PlayMenuMusicAfterFirstFrame(bool playIntro)
    {
        yield return Timing.WaitForOneFrame;

        AudioManager.Instance.PlayTheme(SongType.MenuTheme, playIntro);
    }

    #endregion


    #region Screen Fade

    /// <summary>
    /// A fade already running is not stopped; the handle then tracks only the new one.
    /// </summary>
    public void FadeScreen(TransitionType transType)
    {
        ch_screenFade = Timing.RunCoroutine(_ScreenFade(transType));
    }

    /// <summary>
    /// In goes from opaque black to transparent and then disables the image. Out goes from
    /// transparent to opaque and leaves the image enabled and black, so the screen stays covered
    /// until a later fade-in. Uses unscaled time, so it works while the game is paused; with
    /// ScreenFadeTime 0.5 at 60 fps it takes about 30 frames.
    /// </summary>
    IEnumerator<float> _ScreenFade(TransitionType transType)
    {
        Color startColor = (transType == TransitionType.In ? new Color(0f, 0f, 0f, 1f) : new Color(0f, 0f, 0f, 0f));
        Color endColor = (transType == TransitionType.In ? new Color(0f, 0f, 0f, 0f) : new Color(0f, 0f, 0f, 1f));

        ScreenFadeImage.color = startColor;
        ScreenFadeImage.enabled = true;

        float elapsed = 0.0f;
        do
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / ScreenFadeTime);
            ScreenFadeImage.color = Mathfx.Hermite(startColor, endColor, t);
            yield return Timing.WaitForOneFrame;
        } while (elapsed < ScreenFadeTime);

        if (transType == TransitionType.In)
        {
            ScreenFadeImage.enabled = false;
        }
    }

    /// <summary>
    /// A pending scene change is killed before the new one starts, so only the latest request
    /// loads.
    /// </summary>
    public void FadeOutToScene(string sceneName, bool fadeOutMusic = false, bool forceExitPause = false, bool hideGUI = false, bool playTransitionImmediately = false, bool pauseGameOnFade = false)
    {
        PrepareFadeOut(forceExitPause, hideGUI, pauseGameOnFade);
        if (fadeOutMusic)
        {
            //fade volume to 0
            AudioManager.Instance.FadeOutMusicVolume();
        }

        Timing.KillCoroutines(ch_fadingOutToScene);
        ch_fadingOutToScene = Timing.RunCoroutine(_FadeOutToScene(sceneName, playTransitionImmediately));
    }

    /// <summary>
    /// Same as the name-based overload, but the target index is used directly.
    /// </summary>
    public void FadeOutToScene(int sceneBuildIndex, bool fadeOutMusic = false, bool forceExitPause = false, bool hideGUI = false, bool playTransitionImmediately = false, bool pauseGameOnFade = false)
    {
        PrepareFadeOut(forceExitPause, hideGUI, pauseGameOnFade);
        Timing.KillCoroutines(ch_fadingOutToScene);
        ch_fadingOutToScene = Timing.RunCoroutine(_FadeOutToScene(sceneBuildIndex, playTransitionImmediately));

        if (fadeOutMusic)
        {
            //fade volume to 0
            AudioManager.Instance.FadeOutMusicVolume();
        }
    }

    /// <summary>
    /// pauseGameOnFade is applied after forceExitPause, so with both set time scale ends at 0.
    /// hideGUI hides every screen immediately instead of after the fade.
    /// </summary>
    void PrepareFadeOut(bool forceExitPause, bool hideGUI, bool pauseGameOnFade)
    {
        if (forceExitPause)
        {
            gamePaused = false;
            Time.timeScale = 1f;
        }
        if (hideGUI)
            DeactivateAllScreens();
        if (pauseGameOnFade)
            Time.timeScale = 0f; // OnSceneLoaded sets it back to 1
    }

    /// <summary>
    /// The target index comes from a build-settings name lookup and is -1 when the name is not
    /// found. With playTransitionImmediately the load starts without fading to black first. Once
    /// loaded, the sceneLoaded subscription runs OnSceneLoaded, which fades back in.
    /// </summary>
    IEnumerator<float> _FadeOutToScene(string sceneName, bool playTransitionImmediately)
    {
        NextSceneIndex = GetSceneBuildIndexFromName(sceneName);

        if (!playTransitionImmediately)
        {
            ch_screenFade = Timing.RunCoroutine(_ScreenFade(TransitionType.Out));
            yield return Timing.WaitUntilDone(ch_screenFade);
        }

        DeactivateAllScreens();

        // Copied just before loading, because OnSceneLoaded overwrites CurrentSceneIndex.
        PreviousSceneIndex = CurrentSceneIndex;
        var sceneLoading = SceneManager.LoadSceneAsync(sceneName);
        yield return Timing.WaitUntilTrue(() => sceneLoading.isDone);

        //OnSceneLoaded() called
    }

    IEnumerator<float> _FadeOutToScene(int sceneBuildIndex, bool playTransitionImmediately)
    {
        NextSceneIndex = sceneBuildIndex;

        if (!playTransitionImmediately)
        {
            ch_screenFade = Timing.RunCoroutine(_ScreenFade(TransitionType.Out));
            yield return Timing.WaitUntilDone(ch_screenFade);
        }

        DeactivateAllScreens();

        PreviousSceneIndex = CurrentSceneIndex;
        var sceneLoading = SceneManager.LoadSceneAsync(sceneBuildIndex);
        yield return Timing.WaitUntilTrue(() => sceneLoading.isDone);

        //OnSceneLoaded() called
    }

    #endregion


    #region UI Sound Effects

    /// <summary>
    /// Pitch is reset to 1 on every call, so a scream's random pitch does not carry over to later
    /// effects. None leaves the clip null.
    /// </summary>
    public void PlayUISoundEffect(UISoundEffect soundEffect)
    {
        AudioClip clip = null;
        audioSource.pitch = 1f;
        switch (soundEffect)
        {
            case UISoundEffect.Submit:
                clip = SE_Submit;
                break;
            case UISoundEffect.Cancel:
                clip = SE_Cancel;
                break;
            case UISoundEffect.Move:
                clip = SE_Move;
                break;
            case UISoundEffect.Invalid:
                clip = SE_Invalid;
                break;
            case UISoundEffect.SBM_Scream:
                clip = SE_SBM_Scream;
                audioSource.pitch = Random.Range(SBMConstants.SBM_Voice_Pitch_Min, SBMConstants.SBM_Voice_Pitch_Max);

                // Only the scream also starts a volume fade on the shared source, so it affects
                // any clip playing on it afterwards.
                audioSource.FadeVolume(audioSource.volume, 0f, 2f);
                break;
            default:
                break;
        }

        audioSource.PlayOneShot(clip);
    }

    /// <summary>
    /// Plays on the same AudioSource, with whatever pitch and volume it currently has.
    /// </summary>
    public void PlayOneShotSoundEffect(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }

    #endregion


    /// <summary>
    /// World numbers are 1-based: world 1 gives WorldColors[0].
    /// </summary>
    public Color GetWorldColor(int worldIndex)
    {
        return WorldColors[worldIndex - 1];
    }

    /// <summary>
    /// In story mode the world comes from LevelManager using the level index. Otherwise the last
    /// character of the active scene name is parsed, so a scene name ending in '3' gives
    /// WorldColors[2].
    /// </summary>
    public Color GetCurrentWorldColor()
    {
        int worldIndex = 1;

        if (GameManagerStory.Instance != null)
        {
            worldIndex = LevelManager.GetStoryLevelWorldIndex(GameManagerStory.Instance.LevelIndex);
        }
        else
        {
            int.TryParse(SceneManager.GetActiveScene().name.Last().ToString(), out worldIndex);
        }

        return WorldColors[worldIndex - 1];
    }

    /// <summary>
    /// Player numbers are 1-based: player 1 gives PlayerHeadIcons[0].
    /// </summary>
    public Texture2D GetHeadIcon(int playerIndex)
    {
        return PlayerHeadIcons[playerIndex - 1];
    }


    #region Scene Names/Indexes

    /// <summary>
    /// CurrentSceneIndex is set on each load, PreviousSceneIndex just before a load, and
    /// NextSceneIndex at the start of a fade-out.
    /// </summary>
    [HideInInspector] public int CurrentSceneIndex;
    [HideInInspector] public int PreviousSceneIndex;
    [HideInInspector] public int NextSceneIndex;

    /// <summary>
    /// Strips the folder and extension from the build-settings path, for example
    /// "Assets/Scenes/Menu.unity" gives "Menu".
    /// </summary>
    string GetSceneNameFromBuildIndex(int buildIndex)
    {
        string scenePath = SceneUtility.GetScenePathByBuildIndex(buildIndex);
        int slash = scenePath.LastIndexOf('/');
        string fileName = scenePath.Substring(slash + 1);
        int dot = fileName.LastIndexOf('.');
        return fileName.Substring(0, dot);
    }

    /// <summary>
    /// Linear search over build settings; returns the first matching index, or -1 when none
    /// matches.
    /// </summary>
    int GetSceneBuildIndexFromName(string sceneName)
    {
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            if (GetSceneNameFromBuildIndex(i) == sceneName)
                return i;
        }
        return -1;
    }

    #endregion


    #region Generic Screen Functionality
    /// <summary>
    /// Deactivates screens directly, without transition callbacks and without changing
    /// CurrentScreen or any transitionState.
    /// </summary>
    void DeactivateAllScreens()
    {
        foreach (var screen in AllScreens)
        {
            screen.gameObject.SetActive(false);
        }
    }
    #endregion


    #region Pause/Play
    private bool gamePaused;

    private bool pauseAllowed = true;
    /// <summary>
    /// Turning pause off also clears the paused flag, but leaves Time.timeScale unchanged.
    /// </summary>
    public bool PauseAllowed
    {
        get { return pauseAllowed; }
        set
        {
            pauseAllowed = value;
            if (!pauseAllowed)
                gamePaused = false;
        }
    }
    public bool GameIsPaused { get { return gamePaused; } }
    /// <summary>
    /// True while any of the four game-mode screens reports it is unpausing; this blocks both pause
    /// and resume.
    /// </summary>
    bool Unpausing { get { return UIScreenStoryMode.Instance.IsUnpausing || UIScreenDeathmatch.Instance.IsUnpausing || UIScreenBasketball.Instance.IsUnpausing || UIScreenCarrotGrab.Instance.IsUnpausing; } }
    /// <summary>
    /// Looks only at the current screen, not at a screen sliding out.
    /// </summary>
    public bool TransitionInProgress { get { return CurrentScreen.transitionState != TransitionState.Idle; } }

    /// <summary>
    /// Refused while fading, sliding, unpausing or when pause is not allowed; otherwise it stops
    /// game time and notifies the screen if it is a game-mode screen.
    /// </summary>
    public void PauseGame()
    {
        if (ScreenIsFading || TransitionInProgress || Unpausing || !pauseAllowed)
            return;

        gamePaused = true;
        Time.timeScale = 0;

        if (CurrentScreen is UIScreenGameMode)
            (CurrentScreen as UIScreenGameMode).OnGamePause();
    }

    /// <summary>
    /// Uses the same checks as PauseGame except PauseAllowed, so a paused game can still be resumed
    /// after pausing has been disallowed.
    /// </summary>
    public void ResumeGame()
    {
        if (ScreenIsFading || TransitionInProgress || Unpausing)
            return;

        gamePaused = false;
        Time.timeScale = 1f;

        if (CurrentScreen is UIScreenGameMode)
            (CurrentScreen as UIScreenGameMode).OnGameResume();
    }
    #endregion


    private Vector2 menuNavInput_prev = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// The three delegates are invoked by Update before the current screen handles the same press;
    /// each is null-checked, so having no subscribers is allowed.
    /// </summary>
    public delegate void Delegate_OnSubmitButtonPressed();
    public Delegate_OnSubmitButtonPressed OnSubmitButtonPressed;

    public delegate void Delegate_OnBackButtonPressed();
    public Delegate_OnBackButtonPressed OnBackButtonPressed;

    public delegate void Delegate_OnNavigationButtonPressed(NavigationDirection navDirection);
    public Delegate_OnNavigationButtonPressed OnNavigationButtonPressed;


    #region RemoteInvitationAccepted

    CoroutineHandle ch_acceptingNetworkInvitation;
    /// <summary>
    /// Restarts the handling coroutine, and CancelWith ties its life to this GameObject.
    /// </summary>
    public void OnNetwork_RemoteInvitationAccepted()
    {
        Timing.KillCoroutines(ch_acceptingNetworkInvitation);
        ch_acceptingNetworkInvitation = Timing.RunCoroutine(_OnNetwork_RemoteInvitationAccepted().CancelWith(gameObject));
    }

    /// <summary>
    /// From a game scene it sets the menu to open on world select, fades to Menu and waits frame by
    /// frame until that scene is active. In the menu it slides the current screen out, centered for
    /// party mode and game-mode screens and leftward otherwise, slides world select in, sets two
    /// players and notifies the world select screen.
    /// </summary>
    IEnumerator<float> _OnNetwork_RemoteInvitationAccepted()
    {
        if (SceneManager.GetActiveScene().name != "Menu")
        {
            ScreenToDisplayOnNextSceneLoad = UIScreenType.StoryWorldSelect;
            FadeOutToScene("Menu", fadeOutMusic: true);

            while (SceneManager.GetActiveScene().name != "Menu")
            {
                yield return Timing.WaitForOneFrame;
            }
        }

        if (CurrentScreen != Screen_MainMenu_StoryWorldSelect)
        {
            if (CurrentScreen == Screen_MainMenu_PartyMode ||
                CurrentScreen == Screen_Deathmatch ||
                CurrentScreen == Screen_Basketball ||
                CurrentScreen == Screen_CarrotGrab)
            {
                BeginTransition(CurrentScreen, TransitionType.Out, TransitionDirection.Center);
            }
            else
            {
                BeginTransition(CurrentScreen, TransitionType.Out, TransitionDirection.Left);
            }
            BeginTransition(UIScreenType.StoryWorldSelect, TransitionType.In, TransitionDirection.Center);
        }

        Player.PlayerCount = 2;

        UIScreenStoryWorldSelect.Instance.OnNetworkRemoteInvitationAccepted();
    }
    #endregion


    #region RemoteUserDisconnect

    CoroutineHandle ch_RemoteUserDisconnect;
    public void OnNetwork_RemoteUserDisconnect()
    {
        Timing.KillCoroutines(ch_RemoteUserDisconnect);
        ch_RemoteUserDisconnect = Timing.RunCoroutine(_OnNetwork_RemoteUserDisconnect().CancelWith(gameObject));
    }

    /// <summary>
    /// Follows the same return-to-world-select path as an accepted invitation, ending with the
    /// disconnect notification.
    /// </summary>
    IEnumerator<float> _OnNetwork_RemoteUserDisconnect()
    {
        if (SceneManager.GetActiveScene().name != "Menu")
        {
            ScreenToDisplayOnNextSceneLoad = UIScreenType.StoryWorldSelect;
            FadeOutToScene("Menu", fadeOutMusic: true);

            while (SceneManager.GetActiveScene().name != "Menu")
            {
                yield return Timing.WaitForOneFrame;
            }
        }

        if (CurrentScreen != Screen_MainMenu_StoryWorldSelect)
        {
            if (CurrentScreen == Screen_MainMenu_PartyMode ||
                CurrentScreen == Screen_Deathmatch ||
                CurrentScreen == Screen_Basketball ||
                CurrentScreen == Screen_CarrotGrab)
            {
                BeginTransition(CurrentScreen, TransitionType.Out, TransitionDirection.Center);
            }
            else
            {
                BeginTransition(CurrentScreen, TransitionType.Out, TransitionDirection.Left);
            }
            BeginTransition(UIScreenType.StoryWorldSelect, TransitionType.In, TransitionDirection.Center);
        }

        Player.PlayerCount = 2;

        UIScreenStoryWorldSelect.Instance.OnNetworkRemoteUserDisconnect();
    }
    #endregion
}
