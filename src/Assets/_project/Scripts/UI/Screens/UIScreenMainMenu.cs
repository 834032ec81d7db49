/*
 * Drives the main menu screen. It picks the story button as the first selection, aims the shared
 * menu camera when the screen slides in, and turns back and submit input into paired UIManager
 * transitions. Each action plays a sound, starts this screen's out-transition and then the next
 * screen's in-transition; the out-direction depends on the destination. Story and co-op story both
 * open the same world-select screen and differ only in the player count they store on Player
 * first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;

public class UIScreenMainMenu : UIScreen
{
    #region Inspector Fields

    [Header("Buttons")]
    [SerializeField] private UIButton Button_Story;
    [SerializeField] private UIButton Button_CoopStory;
    [SerializeField] private UIButton Button_PartyMode;
    [SerializeField] private UIButton Button_Settings;
    [SerializeField] private UIButton Button_Quit;

    #endregion

    #region Camera

    [Header("Camera Anim")]
    public Vector3 CameraTargetPos = new Vector3(-0.6f, 1.47f, 12.02f);

    #endregion

    #region Unity Callbacks

    private void Start()
    {
        // Both the screen's SelectedButton and the button's own IsSelected flag are set so the
        // highlighted button and the one that submit acts on start out in step.
        SelectedButton = Button_Story;
        Button_Story.IsSelected = true;
    }

    #endregion

    #region Generic Virtual Methods

    public override void CacheSceneObjects()
    {
        bool cachingStartScene = SceneManager.GetActiveScene().name == "Menu";
    }

    public override void OnTransitionInStart()
    {
        MenuCamera.Instance.SetTargetPos(CameraTargetPos);
        MenuCamera.Instance.SetLookTarget(MenuCameraTarget.MainMenu);
        MenuCamera.Instance.LookAtEnabled = true;
        // FOV goes to 80 and roll goes back to 0, both over one second. This undoes the random FOV
        // and roll that the start screen applies while it idles, whichever values it last picked.
        MenuCamera.Instance.LerpFOV(80f, 1.0f);
        MenuCamera.Instance.LerpRoll(0.0f, 1.0f);
    }

    public override void OnBackButtonPressed()
    {
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);
        // Back returns to the start screen, with both transitions moving up, the opposite of the
        // start screen's own submit, which moves down.
        UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.Out, TransitionDirection.Up);
        UIManager.Instance.BeginTransition(UIScreenType.StartScreen, TransitionType.In, TransitionDirection.Up);
    }

    public override void OnSubmitButtonPressed()
    {
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);

        // Each branch compares SelectedButton by reference against one inspector button. When
        // SelectedButton matches none of them, for example when it is null, only the submit sound
        // plays.
        if (SelectedButton == Button_Story)
        {
            // PlayerCount is written before the transitions begin, so the world-select screen
            // already sees 1 here or 2 in the co-op branch when it comes in.
            Player.PlayerCount = 1;

            UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.Out, TransitionDirection.Down);
            UIManager.Instance.BeginTransition(UIScreenType.StoryWorldSelect, TransitionType.In, TransitionDirection.Center);
        }
        if (SelectedButton == Button_CoopStory)
        {
            Player.PlayerCount = 2;

            UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.Out, TransitionDirection.Down);
            UIManager.Instance.BeginTransition(UIScreenType.StoryWorldSelect, TransitionType.In, TransitionDirection.Center);
        }
        if (SelectedButton == Button_PartyMode)
        {
            UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.Out, TransitionDirection.Left);
            UIManager.Instance.BeginTransition(UIScreenType.PartyMode, TransitionType.In, TransitionDirection.Center);
        }
        if (SelectedButton == Button_Settings)
        {
            UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.Out, TransitionDirection.Left);
            UIManager.Instance.BeginTransition(UIScreenType.Settings, TransitionType.In, TransitionDirection.Center);
        }
        if (SelectedButton == Button_Quit)
        {
            UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.Out, TransitionDirection.Down);
            UIManager.Instance.BeginTransition(UIScreenType.Quit, TransitionType.In, TransitionDirection.Down);
        }
    }

    #endregion
}
