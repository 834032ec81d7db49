/*
 * Drives a UI button's selection feedback. Each frame, Update moves a shared 0-to-1 progress value
 * toward 1 while selected and toward 0 otherwise. It then grows the Image by up to 10 pixels and
 * darkens its color by that progress. Awake caches the Image, its starting size and the child
 * scale animators, and the IsSelected setter passes the flag on to those animators. Subclasses
 * reuse the progress and scale steps through the protected members.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButton : MonoBehaviour
{
    #region Navigation References
    
    // Navigation affects UI Button debouncer mechanisms. When setting buttons as interactable False, disable Navigation
    // Within all UIButton navigation mechanisms, access NavigationEnabled instead to remain consistent.
    
    public UIButton Button_Left;
    public UIButton Button_Right;
    public UIButton Button_Up;
    public UIButton Button_Down;
    [Header("Navigation")]
    public bool IsSelectable = true;
    public bool NavigationEnabled = true;
    #endregion
    
    #region Protected Variables
    protected Image image;

    // Cached Initial Image Size.
    protected Vector2 ButtonImage_InitialSize;
    
    
    // Anim Variables (On Selection)
    private const float selectAnim_Duration = 0.1f;
    protected const float selectAnim_SizeMaxExtraPixels = 10f;
    protected float SelectedAnimElapsed = 0f;
    protected float SelectionAnim_t = 0f;

    #endregion
    
    #region Private Variables
    private UI_SBMTheme_ScaleAnimator[] scaleAnimators;

    private Color defaultColor = SBMConstants.SBM_Theme_Blue;
    
    private const float ColorChangeFactor_OnSelect = 0.1f;
    private bool isSelected = false;
    #endregion

    #region Properties

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;

            // The setter can run before Awake has filled the array, so the animators are fetched
            // on demand.
            if (scaleAnimators == null)
            {
                scaleAnimators = GetComponentsInChildren<UI_SBMTheme_ScaleAnimator>();
            }

            foreach (UI_SBMTheme_ScaleAnimator anim in this.scaleAnimators)
            {
                anim.DoScaleAnim = IsSelected;
            }
        }
    }

    public Text Text { get => GetComponentInChildren<Text>(); }

    #endregion

    #region Unity Events

    protected void Awake() {
        image = GetComponent<Image>();
        scaleAnimators = GetComponentsInChildren<UI_SBMTheme_ScaleAnimator>();

        if (image != null)
        {
            ButtonImage_InitialSize = this.image.rectTransform.sizeDelta;
        }
    }

    protected void Update()
    {
        UpdateAnim_t();
        UpdateAnim_OnSelected_Scale();
        UpdateAnim_OnSelected_Color();
    }

    private void OnEnable()
    {
        // Resets progress so a re-enabled button starts from the unselected look; SelectionAnim_t
        // catches up on the next Update.
        this.SelectedAnimElapsed = 0f;
    }
    #endregion
    
    #region Local Methods

    protected void UpdateAnim_t()
    {
        // Unscaled time keeps this running while Time.timeScale is zero. Example: 0.05 s selected
        // gives t 0.5; a 0.02 s frame after deselection drops it to 0.03 and t 0.3.
        this.SelectedAnimElapsed += (isSelected ? 1f : -1f) * Time.unscaledDeltaTime;
        this.SelectedAnimElapsed = Mathf.Clamp(this.SelectedAnimElapsed, 0f, selectAnim_Duration);
        SelectionAnim_t = Mathf.Clamp01(SelectedAnimElapsed / selectAnim_Duration);
    }
    
    protected void UpdateAnim_OnSelected_Scale()
    {
        if (image == null) { return; }

        // A 100x40 image reaches 110x50 at t 1, interpolated by Mathfx.Hermite.
        image.rectTransform.sizeDelta = new Vector2(Mathfx.Hermite(ButtonImage_InitialSize.x,
                                                                    ButtonImage_InitialSize.x + selectAnim_SizeMaxExtraPixels,
                                                                    SelectionAnim_t),
                                                    Mathfx.Hermite(ButtonImage_InitialSize.y,
                                                                    ButtonImage_InitialSize.y + selectAnim_SizeMaxExtraPixels,
                                                                    SelectionAnim_t));
    }

    protected void UpdateAnim_OnSelected_Color()
    {
        if (image == null) { return; }
        
        // Every channel, alpha included, drops by 0.1 and is clamped to 0..1: (0.2, 0.4, 0.8, 1)
        // gives (0.1, 0.3, 0.7, 0.9).
        var altColor = new Color(Mathf.Clamp01(defaultColor.r - ColorChangeFactor_OnSelect),
                                    Mathf.Clamp01(defaultColor.g - ColorChangeFactor_OnSelect),
                                    Mathf.Clamp01(defaultColor.b - ColorChangeFactor_OnSelect),
                                    Mathf.Clamp01(defaultColor.a - ColorChangeFactor_OnSelect));

        if (this.IsSelectable)
        {
            this.image.color = Mathfx.Hermite(defaultColor, altColor, SelectionAnim_t);
        }
        else
        {
            // Ignores both defaultColor and selection progress.
            this.image.color = SBMConstants.SBM_Theme_Blue_NonSelectable;
        }
    }

    // Sets the color of the button, and saves the color as the new default.
    public void SetColor(Color c)
    {
        if (image == null)
        {
            image = GetComponent<Image>();
        }

        this.image.color = c;
        // Update's color step blends from this value, so without saving it the next frame would
        // bring back the old color.
        this.defaultColor = c;
    }
    #endregion
}
