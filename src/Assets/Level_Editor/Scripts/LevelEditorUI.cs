/*
 * Slides the toolbox panel along x between 0 and its own width, and swaps the instruction text to
 * match the editor mode. Other code calls SetToolboxOpen, OnEditorModeChange and the mouse enter
 * and exit handlers. Update then moves the panel a step each frame toward the target that
 * ToolboxIsOpen picks. MouseIsInToolbox is public state set only by the two mouse handlers.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class LevelEditorUI : MonoBehaviour
{
    /// <summary>
    /// Slide speed in anchored-position units per second; Update multiplies it by Time.deltaTime so
    /// the motion does not depend on frame rate.
    /// </summary>
    [SerializeField] float ToolboxTransitionSpeed = 100f;

    [SerializeField] Text InstructionsText;

    [Header("Toolbox")]
    [SerializeField] RectTransform ToolboxPanel;
    [SerializeField] GameObject ToolboxButtonsPanel;
    public bool ToolboxIsOpen = false;
    public bool MouseIsInToolbox = false;

	// Use this for initialization
	void Start ()
    {
        // Starts the panel offset by its full width, which is the closed target and matches
        // ToolboxIsOpen's false default.
        ToolboxPanel.anchoredPosition = new Vector2(ToolboxPanel.sizeDelta.x, 0f);
    }
	
	// Update is called once per frame
	void Update ()
    {
        if(ToolboxIsOpen)
        {
            if(ToolboxPanel.anchoredPosition.x > 0f)
            {
                ToolboxPanel.anchoredPosition -= new Vector2(ToolboxTransitionSpeed*Time.deltaTime,0f);
                // Clamps an overshooting step to 0, so the panel stops there: at x=3 with a 5-unit
                // step it lands on 0, not -2.
                if(ToolboxPanel.anchoredPosition.x < 0f)
                    ToolboxPanel.anchoredPosition = new Vector2(0f, 0f);
            }
        }
        else
        {
            // Closing moves toward x equal to the panel width and is clamped the same way, so the
            // panel settles exactly at that width.
            if(ToolboxPanel.anchoredPosition.x < (ToolboxPanel.sizeDelta.x))
            {
                ToolboxPanel.anchoredPosition += new Vector2(ToolboxTransitionSpeed * Time.deltaTime, 0f);
                if (ToolboxPanel.anchoredPosition.x > (ToolboxPanel.sizeDelta.x))
                    ToolboxPanel.anchoredPosition = new Vector2((ToolboxPanel.sizeDelta.x), 0f);
            }
        }
    }

    /// <summary>
    /// Toggles the toolbox.
    /// </summary>
    public void SetToolboxOpen(bool openToolbox)
    {
        ToolboxIsOpen = openToolbox;
    }

    public void OnEditorModeChange(LevelEditorMode newMode)
    {
        if(newMode == LevelEditorMode.Edit)
        {
            // A mode other than Edit or Play leaves the text as it was.
            InstructionsText.text = "Tab - Test level\n" +
                                    "T - Toolbox\n" +
                                    "Y - Clear players\n" +
                                    "Left-click - Place block\n" +
                                    "Right-click Delete block\n" +
                                    "Middle-Click - Move block\n" +
                                    "R - Rotate block";
        }
        else if(newMode == LevelEditorMode.Play)
        {
            InstructionsText.text = "T - Return to level editor\n" +
                                    "R - Respawn players";
        }
    }

    public void OnMouseEnterToolbox()
    {
        MouseIsInToolbox = true;
    }

    public void OnMouseExitToolbox()
    {
        MouseIsInToolbox = false;
    }

    public void SetSelectedIcon(LevelBlockType blockType)
    {
        return;
    }
}
