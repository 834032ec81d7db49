/*
 * Sets the editor's selected block type on click and passes that type to the UI's icon setter.
 */
using UnityEngine;

public class LevelEditorToolboxButton : MonoBehaviour
{
    public LevelBlockType BlockType;

    private void Start()
    {
    }

    private void Update()
    {

    }

    public void OnClick()
    {
        FindObjectOfType<LevelEditor>().SelectedBlockType = BlockType;
        FindObjectOfType<LevelEditorUI>().SetSelectedIcon(BlockType);
    }
}
