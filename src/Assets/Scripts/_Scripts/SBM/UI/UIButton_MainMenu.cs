/*
 * Turns a UIButton into a main-menu button that reuses the base selection progress and Image
 * scaling. In place of color darkening, it fades an Outline in and runs a child background UV
 * scroller while selected. It also scales an inner RawImage the same way as the Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButton_MainMenu : UIButton
{
    #region Menu Button Variables

    [Header("Menu Button")]
    [SerializeField]
    private RawImage Image_InnerGraphics;
    
    // Anim
    private Outline outline;
    private RawImageUVScroll bgScroller;
    
    #endregion

    #region Unity Methods

    private new void Awake()
    {
        // Needed to cache the Image and the initial size that the scale steps read.
        base.Awake();
        outline = GetComponent<Outline>();
        bgScroller = GetComponentInChildren<RawImageUVScroll>();

        // Update skips the base color step, so this white stays unless SetColor changes it.
        this.image.color = Color.white;
    } 

    private void Update()
    {
        UpdateAnim_t();
        UpdateAnim_OnSelected_Scale();

        UpdateAnim_OnSelection_OutlineColor();
        UpdateAnim_OnSelection_BGImageUVScroll();
        UpdateAnim_OnSelected_Scale_InnerGraphics();
    }
    #endregion
    
    #region Animations
    
    private void UpdateAnim_OnSelection_OutlineColor()
    {
        if (outline == null)
        {
            outline = GetComponent<Outline>();
        }

        outline.effectColor = new Color(outline.effectColor.r,
                                        outline.effectColor.g,
                                        outline.effectColor.b,
                                        Mathfx.Hermite(0f, 1f, SelectionAnim_t));
    }

    private void UpdateAnim_OnSelection_BGImageUVScroll()
    {
        this.bgScroller.ScrollEnabled = IsSelected;
    }

    private void UpdateAnim_OnSelected_Scale_InnerGraphics()
    {
        // Sized from the outer Image's initial size, not its own, so it matches the button image's
        // animated size.
        Image_InnerGraphics.rectTransform.sizeDelta = new Vector2(Mathfx.Hermite(ButtonImage_InitialSize.x, 
                ButtonImage_InitialSize.x + selectAnim_SizeMaxExtraPixels,
                SelectionAnim_t),
            Mathfx.Hermite(ButtonImage_InitialSize.y,
                ButtonImage_InitialSize.y + selectAnim_SizeMaxExtraPixels,
                SelectionAnim_t));
    }
    #endregion
}
