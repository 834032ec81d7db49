/*
 * Shows a 3, 2, 1, Go! countdown on this object's Text, scaled each frame by CountdownScaleVsTime.
 * The object hides itself in Awake. BeginCountdown shows it and restarts the clock. Update hides
 * it again once elapsed time reaches the curve's Duration(), which also clears IsCountingDown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICountdown : MonoBehaviour
{
    #region Inspector Variables

    [Header("Countdown")]
    [SerializeField] private AnimationCurve CountdownScaleVsTime;
    #endregion

    #region Private Variables
    private Text Text_Countdown;

    private float countdownElapsed = 0f;
    private bool countingDown;
    #endregion

    #region Properties
    
    public bool IsCountingDown { get => countingDown; }
    #endregion

    #region Unity Events

    private void Awake()
    {
        Text_Countdown = GetComponent<Text>();
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (countingDown)
        {
            // Scaled time, so the countdown stalls while Time.timeScale is zero.
            countdownElapsed += Time.deltaTime;
            
            // Get the scale value for the countdown progress elapsed and set the countdown text object to that scale
            float countdownScale = CountdownScaleVsTime.Evaluate(this.countdownElapsed);
            gameObject.transform.localScale = new Vector3(countdownScale, countdownScale, 1f);
            
            // Set text accordingly
            if (countdownElapsed < 1f)
            {
                // Each digit gets one second: 1.5 s elapsed shows "2", and "Go!" stays from 3 s
                // until the curve ends.
                Text_Countdown.text = "3";
            }
            else if (countdownElapsed < 2f)
            {
                Text_Countdown.text = "2";
            }
            else if (countdownElapsed < 3f)
            {
                Text_Countdown.text = "1";
            }
            else
            {
                Text_Countdown.text = "Go!";
            }
            
            // If done counting down, stop countdown
            if (countdownElapsed >= CountdownScaleVsTime.Duration())
            {
                // If Duration() is 3 s or less, this runs on the same frame that first sets "Go!",
                // so that text is never drawn.
                this.countingDown = false;
                this.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    #region Local Methods

    public void BeginCountdown()
    {
        this.countingDown = true;
        gameObject.SetActive(true);
        this.countdownElapsed = 0f;
    }

    #endregion
    
}
