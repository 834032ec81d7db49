/*
 * Eases a Graphic's color toward a target color in unscaled time. Awake takes the current color as
 * the target, so nothing changes at first. LerpColor records the start and target and resets the
 * timer, and Update then advances the color each frame until it matches the target. SetColor sets
 * both the color and the target, so Update stays idle.
 */
using UnityEngine;
using UnityEngine.UI;
using MEC;

/// <summary>
/// Colorlerper for a single UI graphic component.
/// </summary>
public class UIColorLerper : MonoBehaviour
{
    #region Private Variables
    private Graphic graphic;
    
    private Color startColor;
    private Color targetColor;
    
    private float lerpElapsed;
    private float lerpDuration;
    #endregion

    #region Unity Events

    private void Awake()
    {
        this.graphic = GetComponent<Graphic>();
        targetColor = graphic.color;
    }

    private void Update()
    {

        if (graphic.color != targetColor)
        {
            lerpElapsed += Time.unscaledDeltaTime;
            // With a lerpTime of 0.25, t is 0.5 after 0.125 seconds and holds at 1 after that.
            float t = Mathf.Clamp01(this.lerpElapsed/this.lerpDuration);
            graphic.color = Mathfx.Hermite(startColor, targetColor, t);
        }
    }
    #endregion

    #region Local Methods

    /// <summary>
    /// Instantly sets the color to the newColor.
    /// </summary>
    public void SetColor(Color newColor)
    {
        this.graphic.color = newColor;
        this.targetColor = newColor;
    }

    public void LerpColor(Color newColor, float lerpTime)
    {
        startColor = graphic.color;
        targetColor = newColor;
        lerpElapsed = 0f;
        lerpDuration = lerpTime;
    }

    #endregion
}
