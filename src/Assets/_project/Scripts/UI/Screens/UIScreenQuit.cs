/*
 * Confirms quitting. The dialog opens with No selected. No or back returns to the main menu. Yes
 * plays sounds, fades the music, animates the panel out, fades the screen and sets quitting;
 * Update then counts three seconds of unscaled time and calls Application.Quit. Once quitting is
 * set, submit and back are ignored.
 */
using UnityEngine;

public class UIScreenQuit : UIScreen
{
    #region Inspector Fields

    [Header("Buttons")]
    [SerializeField] private UIRectLerper Panel_Quit;
    [SerializeField] private UIButton Button_No;
    [SerializeField] private UIButton Button_Yes;

    #endregion

    #region Quit Sequence

    private bool quitting = false;
    private const float quitTime = 3.0f;
    private float elapsed_quitTimer = 0.0f;
    /// <summary>
    /// Set after Application.Quit is called, so the timer and the quit call do not run again on
    /// later frames; in the editor Application.Quit does not end play.
    /// </summary>
    private bool quitPending = false;

    #endregion

    #region Unity Callbacks

    private void Update()
    {
        if(quitting && !quitPending)
        {
            // Unscaled time keeps the three-second countdown running even when Time.timeScale is
            // zero.
            elapsed_quitTimer += Time.unscaledDeltaTime;
            if(elapsed_quitTimer >= quitTime)
            {
                Debug.Log("Quitting application at " + Time.realtimeSinceStartup);
                Application.Quit();
                quitPending = true;
            }
        }
    }

    #endregion

    #region Generic Virtual Methods

    public override void OnSubmitButtonPressed()
    {
        if(quitting)
        {
            return;
        }

        UIButton selectedButton = SelectedButton;

        if(selectedButton == Button_No)
        {
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);
            UIManager.Instance.BeginTransition(UIScreenType.Quit, TransitionType.Out, TransitionDirection.Up);
            UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.In, TransitionDirection.Up);
        }
        if(selectedButton == Button_Yes)
        {
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
            UIManager.Instance.PlayUISoundEffect(UISoundEffect.SBM_Scream);
            AudioManager.Instance.FadeOutMusicVolume();

            Panel_Quit.DoLerp(LerpType.Out);

            // Clearing the selection leaves neither button selected while the panel animates out.
            SelectedButton = null;

            UIManager.Instance.FadeScreen(TransitionType.Out);
            quitting = true;
        }
    }

    public override void OnBackButtonPressed()
    {
        if(quitting)
        {
            return;
        }
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Cancel);

        UIManager.Instance.BeginTransition(UIScreenType.Quit, TransitionType.Out, TransitionDirection.Up);
        UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.In, TransitionDirection.Up);
    }

    public override void OnTransitionInStart()
    {
        Panel_Quit.SetHidden(false);
        // Every time the dialog opens, No is the default selection, so a quick submit does not
        // quit.
        SelectedButton = Button_No;
    }

    public override void OnTransitionInEnd()
    {
        // The screen marks itself idle as soon as its in-transition ends.
        transitionState = TransitionState.Idle;
    }

    #endregion
}
