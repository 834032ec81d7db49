/*
 * Runs the in-game level editor each frame. In Edit mode the mouse places, deletes, moves and
 * rotates blocks on an integer grid at z = 0, and keys switch to Play mode or manage players.
 * Blocks are found by scanning every LevelBlock for a matching Coordinate and are created from
 * BlockPrefabs indexed by LevelBlockType. They learn about placement, rotation, deletion and mode
 * changes through their On... callbacks. SetMode notifies every block and the UI whenever the mode
 * flips.
 */
using SickDev.CommandSystem;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Allows for manipulating blocks in the level into the desired shape.
/// </summary>
public class LevelEditor : MonoBehaviour
{
    [SerializeField] LevelEditorUI UI;
    [SerializeField] LevelBlock[] BlockPrefabs; // In LevelBlockType order
    public LevelBlockType SelectedBlockType;
    public LevelEditorMode Mode;

    // The block picked up with the middle mouse button
    private LevelBlock movingBlock;

    void Start()
    {
        // Syncs the UI with the mode set in the Inspector before any input is handled.
        UI.OnEditorModeChange(Mode);
    }

    void Update()
    {
        // In Play mode only T and R are handled; T here leaves Play mode, while in Edit mode it
        // toggles the toolbox.
        if (Mode == LevelEditorMode.Play)
        {
            if (Input.GetKeyDown(KeyCode.T))
                SetMode(LevelEditorMode.Edit);
            else if (Input.GetKeyDown(KeyCode.R))
                Player.RespawnAll();
            return;
        }

        // Returns right after switching, so this frame's mouse input is not applied to the level
        // that just started.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            SetMode(LevelEditorMode.Play);
            Player.RegeneratePlayers();
            Player.RespawnAll();
            return;
        }
        if (Input.GetKeyDown(KeyCode.T))
            UI.SetToolboxOpen(!UI.ToolboxIsOpen);
        if (Input.GetKeyDown(KeyCode.Y))
        {
            foreach (Player player in FindObjectsOfType<Player>())
                Destroy(player.gameObject);
        }
        // Clicks over the toolbox are ignored, so they do not also edit the level behind it.
        if (UI.MouseIsInToolbox)
            return;

        // The grid cell under the mouse, on the z = 0 plane
        Vector3 mouse = Input.mousePosition;
        // ScreenToWorldPoint takes z as the distance from the camera, so the camera's negated z
        // reaches the z = 0 plane. Example: a point at (3.6, -1.2) rounds to cell (4, -1).
        mouse.z = -Camera.main.transform.position.z;
        Vector3 point = Camera.main.ScreenToWorldPoint(mouse);
        Vector3 cell = new Vector3(Mathf.Round(point.x), Mathf.Round(point.y), 0f);
        LevelBlock block = GetBlock(cell);

        // The else-if chain lets at most one action run per frame, with left click checked first;
        // left click only fills empty cells and right click only deletes existing blocks.
        if (Input.GetMouseButtonDown(0) && block == null)
            PlaceBlock(SelectedBlockType, cell, Quaternion.identity);
        else if (Input.GetMouseButtonDown(1) && block != null)
            DeleteBlock(block);
        else if (Input.GetMouseButtonDown(2))
            movingBlock = block;
        else if (Input.GetMouseButtonUp(2) && movingBlock != null && block == null)
        {
            // The rotation is read before deletion. The block is re-created from its BlockType
            // prefab rather than moved, so it goes through OnDestroyed and OnPlaced like any other
            // edit.
            Quaternion rotation = movingBlock.transform.rotation;
            DeleteBlock(movingBlock);
            PlaceBlock(movingBlock.BlockType, cell, rotation);
        }
        else if (Input.GetKeyDown(KeyCode.R) && block != null)
            block.OnRotated();
    }

    private void SetMode(LevelEditorMode mode)
    {
        Mode = mode;
        foreach (LevelBlock block in FindObjectsOfType<LevelBlock>())
        {
            if (mode == LevelEditorMode.Play)
                block.OnLevelStart();
            else
                block.OnLevelStop();
        }
        UI.OnEditorModeChange(mode);
    }

    private LevelBlock GetBlock(Vector3 cell)
    {
        foreach (LevelBlock block in FindObjectsOfType<LevelBlock>())
        {
            // Unity's Vector3 == is an approximate comparison and cells are whole numbers, so
            // small float drift still matches; the scan costs one pass over all blocks per call.
            if (block.Coordinate == cell)
                return block;
        }
        return null;
    }

    private void PlaceBlock(LevelBlockType blockType, Vector3 cell, Quaternion rotation)
    {
        // The prefab array must be ordered like LevelBlockType, since the enum's integer value is
        // the index.
        LevelBlock block = Instantiate(BlockPrefabs[(int)blockType], cell, rotation);
        block.Coordinate = cell;
        // Example name: "TerrainCorner 4 -1".
        block.name = blockType + " " + Mathf.RoundToInt(cell.x) + " " + Mathf.RoundToInt(cell.y);
        block.OnPlaced();
    }

    /// <summary>
    /// Removes a block; its terrain neighbours show their faces toward the hole and update their top meshes.
    /// </summary>
    private void DeleteBlock(LevelBlock block)
    {
        block.OnDestroyed();
        // DestroyImmediate rather than Destroy, so the object is already gone when the neighbours
        // refresh below.
        DestroyImmediate(block.gameObject);

        LevelBlock_SideType[] sides = { LevelBlock_SideType.Left, LevelBlock_SideType.Right, LevelBlock_SideType.Above, LevelBlock_SideType.Below };
        // facingSides[i] is the neighbour's side that faces the removed block: the block on the
        // left shows its Right face, the one above shows its Below face, and so on.
        LevelBlock_SideType[] facingSides = { LevelBlock_SideType.Right, LevelBlock_SideType.Left, LevelBlock_SideType.Below, LevelBlock_SideType.Above };
        // Only terrain hides its neighbours' faces (a corner never took them away)
        for (int i = 0; i < sides.Length && block is LevelBlockTerrain && !(block is LevelBlockTerrainCorner); i++)
        {
            LevelBlockTerrain neighbour = block.GetAdjacentBlock(sides[i]) as LevelBlockTerrain;
            if (neighbour != null)
                neighbour.SetFace(facingSides[i], true);
        }
        // Every terrain neighbour gets UpdateTopMesh(false), so each refreshes its own top without
        // spreading the update further.
        foreach (LevelBlock neighbour in block.GetAdjacentBlocks())
        {
            if (neighbour is LevelBlockTerrain)
                (neighbour as LevelBlockTerrain).UpdateTopMesh(false);
        }
    }
}
