/*
 * Runs the title screen and animates the shared menu camera behind it. The camera is placed at a
 * start position and is moved toward a closer target when the screen transitions in. While the
 * screen is idle, the camera's X follows a looping curve, and at a fixed interval it picks a
 * random FOV and roll. Submit is ignored until the screen is idle and one second has passed since
 * the transition in began; it then hands off to the main menu. OnTransitionInStart resets the
 * timers, so each return restarts the sweep and the delay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public class UIScreenMenuStart : UIScreen
{
    #region Inspector Fields

    [Header("UI Components")]
    [SerializeField] private Text Text_GameVersion;

    #endregion

    #region Camera Animation

    [Header("Camera Movement")]
    [SerializeField] private Vector3 CameraStartPos = new Vector3(0f, 1f, -8.0f);
    [SerializeField] private Vector3 CameraTargetPos = new Vector3(0f, 1f, -1.4f);

    [SerializeField] private float MinFOV = 25.0f;
    [SerializeField] private float MaxFOV = 45.0f;
    /// <summary>
    /// Seconds of idle time between each random FOV and roll pick in Update.
    /// </summary>
    [SerializeField] private float FovChangeDelay = 1.714286f;
    [SerializeField] private float FovChangeDuration = 0.3f;

    /// <summary>
    /// Roll picks fall between 340 and 380, a range that spans 360, so they land on either side of
    /// that value.
    /// </summary>
    [SerializeField] private float MinRoll = 340f;
    [SerializeField] private float MaxRoll = 380f;
    [SerializeField] private float RollChangeDuration = 0.3f;

    /// <summary>
    /// Maps elapsed idle time to camera X; the curve's Duration() is the loop length of the sweep.
    /// </summary>
    [SerializeField] private AnimationCurve PostIntro_TimeVsXPosSweep;
    private float elapsed_fovChange = 0.0f;
    private float elapsed_XPosSweep = 0.0f;

    private float elapsed_intro = 0.0f;

    private float transition_lerpT = 0f;

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// Submit is rejected until timeSinceTransitionIn reaches this many seconds.
    /// </summary>
    private const float inputEnabledAfterTime = 1f;
    private float timeSinceTransitionIn;

    private void Start()
    {
        Text_GameVersion.text = ("Early Access V" + Application.version);

        // Setting the position here means the first transition-in moves the camera from
        // CameraStartPos toward CameraTargetPos.
        MenuCamera.Instance.transform.position = CameraStartPos;
    }

    private void Update()
    {
        // Counts only up to the one-second threshold and then stops growing; OnTransitionInStart
        // sets it back to zero.
        if (timeSinceTransitionIn < inputEnabledAfterTime)
        {
            timeSinceTransitionIn += Time.deltaTime;
        }
        if (transitionState == TransitionState.Idle)
        {
            elapsed_XPosSweep += Time.deltaTime;
            if (elapsed_XPosSweep >= PostIntro_TimeVsXPosSweep.Duration())
            {
                // Subtracting the duration keeps the overshoot: with a duration of 4 and an
                // elapsed time of 4.02, the sweep resumes at 0.02 instead of jumping back to 0.
                elapsed_XPosSweep -= PostIntro_TimeVsXPosSweep.Duration();
            }
            // Only X comes from the curve; Y and Z are carried over from the camera's current
            // position.
            MenuCamera.Instance.transform.position = new Vector3(
                PostIntro_TimeVsXPosSweep.Evaluate(elapsed_XPosSweep),
                MenuCamera.Instance.transform.position.y,
                MenuCamera.Instance.transform.position.z);

            elapsed_fovChange += Time.deltaTime;
            if (elapsed_fovChange >= FovChangeDelay)
            {
                // Unlike the sweep, this timer resets to zero, so any overshoot past the delay is
                // dropped.
                elapsed_fovChange = 0f;
                MenuCamera.Instance.LerpFOV(Random.Range(MinFOV, MaxFOV), FovChangeDuration);
                MenuCamera.Instance.LerpRoll(Random.Range(MinRoll, MaxRoll), RollChangeDuration);
            }
        }
    }

    #endregion

    #region Generic Virtual Methods

    public override void CacheSceneObjects()
    {
        bool cachingStartScene = SceneManager.GetActiveScene().name == "Menu";
    }

    public override void OnTransitionInStart()
    {
        timeSinceTransitionIn = 0f;
        MenuCamera.Instance.SetTargetPos(CameraTargetPos);
        // Look-at stays off while the camera moves in; OnTransitionInEnd turns it back on and aims
        // it at the Start target.
        MenuCamera.Instance.LookAtEnabled = false;
        // Starts the screen at the widest FOV; random picks in Update begin only after
        // FovChangeDelay seconds of idle time.
        MenuCamera.Instance.LerpFOV(MaxFOV, FovChangeDuration);
        elapsed_fovChange = 0f;
        elapsed_XPosSweep = 0f;
        elapsed_intro = 0f;
        transition_lerpT = 0f;
    }

    public override void OnTransitionInEnd()
    {
        MenuCamera.Instance.SetLookTarget(MenuCameraTarget.Start);
        MenuCamera.Instance.LookAtEnabled = true;
    }

    public override void OnSubmitButtonPressed()
    {
        // Both guards must pass: the screen must be idle and the one-second input delay must have
        // elapsed.
        if (transitionState != TransitionState.Idle)
        {
            return;
        }
        if (timeSinceTransitionIn < inputEnabledAfterTime)
        {
            return;
        }
        
        UIManager.Instance.PlayUISoundEffect(UISoundEffect.Submit);
        UIManager.Instance.BeginTransition(UIScreenType.StartScreen, TransitionType.Out, TransitionDirection.Down);
        UIManager.Instance.BeginTransition(UIScreenType.MainMenu, TransitionType.In, TransitionDirection.Down);
    }

    #endregion
}
