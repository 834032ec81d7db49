/*
 * Slides a pair of top and bottom RawImage bars between a hidden offset and their anchored origin,
 * either instantly or over time with a MEC coroutine, and forwards color changes to a
 * UIColorLerper on each bar. Awake caches the RectTransforms, lerpers and the four target
 * positions, so it must run before any public method is called. All position changes share the
 * single ch_posLerp handle, and each call kills the running coroutine first, so only one movement
 * is ever in progress. Update stops drawing the bars once both sit at their hidden positions, and
 * otherwise scrolls their texture UVs in unscaled time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using UnityEngine.UI;

public class UIBars : MonoBehaviour
{
    #region Inspector Variables
    /// <summary>
    /// UV offset added per second of unscaled time to both bars' textures, so the scrolling
    /// continues even while Time.timeScale is 0.
    /// </summary>
    [Header("Bar Properties")]
    public Vector2 ScrollSpeed;
    #endregion

    #region Public Variables

    /// <summary>
    /// Reads the cached top RectTransform, so it only works after Awake has run.
    /// </summary>
    public float width { get { return rt_top.rect.width; } }
    
    #endregion
    
    #region Private Variables
    
    // Bar images.
    [SerializeField] private RawImage UIBar_Top;
    [SerializeField] private RawImage UIBar_Bottom;
    private UIColorLerper ColorLerp_Top;
    private UIColorLerper ColorLerp_Bottom;
    
    // Position Lerper coroutine.
    private CoroutineHandle ch_posLerp;
    
    // Reference to cached Rect Transform components.
    private RectTransform rt_top;
    private RectTransform rt_bottom;
    
    // UV Scroll toggle.
    private bool scrollUVs = false;

    // Cache of two possible Bar Visible States' positions.
    private Vector2 shownPos_top;
    private Vector2 shownPos_bottom;
    private Vector2 hiddenPos_top;
    private Vector2 hiddenPos_bottom;

    // Current Bar State.
    private BarState currentBarState;
    #endregion

    #region Public Types

    public enum BarState
    {
        Hidden,
        Shown,
    }
    #endregion

    #region Unity Events

    private void Awake()
    {
        rt_top = UIBar_Top.GetComponent<RectTransform>();
        rt_bottom = UIBar_Bottom.GetComponent<RectTransform>();
        
        ColorLerp_Top = UIBar_Top.GetComponent<UIColorLerper>();
        ColorLerp_Bottom = UIBar_Bottom.GetComponent<UIColorLerper>();
        
        // Set up the two bar states.
        hiddenPos_top = new Vector2(0, UIBar_Top.rectTransform.rect.height);
        // Each bar is hidden by offsetting it by its own height, the top bar upward and the bottom
        // bar downward; a bar 40 units tall hides at (0, 40) or (0, -40), while both are shown at
        // the origin.
        hiddenPos_bottom = new Vector2(0, -UIBar_Bottom.rectTransform.rect.height);
        shownPos_top = Vector2.zero;
        shownPos_bottom = Vector2.zero;
    }

    private void Update()
    {
        // Both bars must be at their hidden positions; while either one is shown or still moving,
        // the bars stay visible.
        bool reached_hidden_position = UIBar_Top.rectTransform.anchoredPosition == hiddenPos_top &&
                       UIBar_Bottom.rectTransform.anchoredPosition == hiddenPos_bottom;
        
        // If not reached yet, make sure to animate.
        UIBar_Top.enabled = !reached_hidden_position;
        // Only the RawImages are toggled, not this component, so Update keeps running and turns
        // the images back on as soon as either bar leaves its hidden position.
        UIBar_Bottom.enabled = !reached_hidden_position;
        
        // If reached, disable UV scroll for performance reasons.
        if (!reached_hidden_position)
        {
            // Only the UV offset changes while width and height stay the same; with ScrollSpeed.x
            // at 0.5 the offset grows by 0.5 per second, moving the texture one full repeat every
            // 2 seconds.
            UIBar_Top.uvRect = new Rect(UIBar_Top.uvRect.x + ScrollSpeed.x * Time.unscaledDeltaTime,
                                        UIBar_Top.uvRect.y + ScrollSpeed.y * Time.unscaledDeltaTime,
                                        UIBar_Top.uvRect.width, 
                                        UIBar_Top.uvRect.height);
            
            UIBar_Bottom.uvRect = new Rect(UIBar_Bottom.uvRect.x + ScrollSpeed.x * Time.unscaledDeltaTime,
                                            UIBar_Bottom.uvRect.y + ScrollSpeed.y * Time.unscaledDeltaTime,
                                            UIBar_Bottom.uvRect.width,
                                            UIBar_Bottom.uvRect.height);
        }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Both bars receive the same color and snap to it at once.
    /// </summary>
    public void SetColors(Color newColor)
    {
        ColorLerp_Top.SetColor(newColor);
        ColorLerp_Bottom.SetColor(newColor);
    }
    
    /// <summary>
    /// Both bars begin the same timed fade toward newColor, each timed by its own lerper.
    /// </summary>
    public void LerpColors(Color newColor, float lerpDuration)
    {
        ColorLerp_Top.LerpColor(newColor, lerpDuration);
        ColorLerp_Bottom.LerpColor(newColor, lerpDuration);
    }

    /// <summary>
    /// Snaps both bars to the chosen state. Killing the coroutine first keeps a running lerp from
    /// moving the bars again on the next frame, and currentBarState changes right away.
    /// </summary>
    public void SetBarState(BarState barState)
    {
        // Stop any running lerp coroutines.
        Timing.KillCoroutines(ch_posLerp);
        
        // Instantly move both bars to their target positions.
        switch (barState)
        {
            case BarState.Hidden:
                this.UIBar_Top.rectTransform.anchoredPosition = hiddenPos_top;
                this.UIBar_Bottom.rectTransform.anchoredPosition = hiddenPos_bottom;
                break;
            
            case BarState.Shown:
                this.UIBar_Top.rectTransform.anchoredPosition = shownPos_top;
                this.UIBar_Bottom.rectTransform.anchoredPosition = shownPos_bottom;
                break;
        }
        
        currentBarState = barState;
    }

    /// <summary>
    /// While a lerp is running, this still returns the old state, because _LerpPosition only writes
    /// the new state after its final frame.
    /// </summary>
    public BarState GetBarState()
    {
        return currentBarState;
    }

    /// <summary>
    /// Replaces any running movement, so two coroutines never write the bar positions at once.
    /// </summary>
    public void LerpPosition(UIBars.BarState newBarState, float duration)
    {
        Timing.KillCoroutines(ch_posLerp);
        ch_posLerp = Timing.RunCoroutine(_LerpPosition(newBarState, duration));
    }

    /// <summary>
    /// During the delay the bars stay where they are and GetBarState still reports the old state.
    /// </summary>
    public void LerpPosition(UIBars.BarState newBarState, float duration, float startAfterDelay)
    {
        Timing.KillCoroutines(ch_posLerp);
        ch_posLerp = Timing.RunCoroutine(_LerpPosition(newBarState, duration).Delay(startAfterDelay));
    }
    #endregion

    #region Local Methods

    /// <summary>
    /// Always moves from the opposite state's position rather than the current one, so interrupting
    /// a half-finished lerp makes the bars jump to that start. Time is unscaled. With a duration of
    /// 0.5 at 60 fps, t rises by about 0.033 per frame and reaches 1 after about 30 frames.
    /// </summary>
    IEnumerator<float> _LerpPosition(UIBars.BarState newBarState, float duration)
    {
        var elapsed = 0f;
        var t = 0f;

        do
        {
            elapsed += Time.unscaledDeltaTime;
            // A duration of 0 makes the ratio infinite once elapsed is positive; that clamps to 1,
            // so the loop ends after one step.
            t = Mathf.Clamp01(elapsed / duration); // t goes between 0 and 1.

            switch (newBarState)
            {
                case BarState.Hidden:
                    this.UIBar_Top.rectTransform.anchoredPosition = Mathfx.Hermite(this.shownPos_top, this.hiddenPos_top, t);
                    this.UIBar_Bottom.rectTransform.anchoredPosition = Mathfx.Hermite(this.shownPos_bottom, this.hiddenPos_bottom, t);
                    break;
                
                case BarState.Shown:
                    this.UIBar_Top.rectTransform.anchoredPosition = Mathfx.Hermite(this.hiddenPos_top, this.shownPos_top, t);
                    this.UIBar_Bottom.rectTransform.anchoredPosition = Mathfx.Hermite(this.hiddenPos_bottom, this.shownPos_bottom, t);
                    break;
            }

            yield return Timing.WaitForOneFrame;
        }
        while (t < 1f);

        // Runs only after the frame where t reached 1 has been yielded.
        currentBarState = newBarState;
    }
    #endregion
}
